/*
 * Provides the draggable start marker. The constructor builds it from embedded XAML and wires its
 * mouse handlers, and the enter and leave handlers set bMouseOver. Tick reads that flag each frame
 * and shows the arrows if D is held, or the help overlay otherwise. Pressing with D held starts a
 * drag, and with Shift also held it moves the marker near the start of the first remaining line
 * instead. The release ends the drag and marks the movie invalid if the position moved.
 * parentScreen is used without null checks, so it must be assigned before the marker is hovered.
 */
using System;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using PelvoMex;

namespace LineRiderSL
{
  public class StartPoint : LineObject
  {
    #region VARIABLES PUBLICAS

    // Screen Game
    public Screen_Game  parentScreen;

    // Drag/Drop
    public Vector   preDragPos;

    #endregion

    #region VARIABLES LOCALES

    // Objetos
    public FrameworkElement  startPoint            = null;
    public RotateTransform   startPoint_rotation     = null;
    public ScaleTransform    startPoint_scale      = null;
    public TranslateTransform  startPoint_translation  = null;
    public FrameworkElement  startPoint_Help       = null;
    public FrameworkElement  startPoint_Arrows       = null;

    // Variables
    public bool   bMouseOver    = false;
    public int    UID         = 41;

    #endregion

    public StartPoint() : base()
    {
// GetManifestResourceStream returns null for an unknown resource name, and the StreamReader would
// then throw here.
System.IO.Stream stream = this.GetType().Assembly.GetManifestResourceStream("linerider.Silverlight.Main.LineRiderSL.Assets.StartPoint.xaml");
      root = InitializeFromXaml( (new System.IO.StreamReader(stream)).ReadToEnd() );
      stream.Close();

      // Object
      startPoint = (FrameworkElement)root.FindName("StartPoint");

      // Trasnforms
      startPoint_rotation   = root.FindName("rotateTransform_startPoint") as RotateTransform;
      startPoint_scale    = root.FindName("scaleTransform_startPoint") as ScaleTransform;
      startPoint_translation= root.FindName("translateTransform_startPoint") as TranslateTransform;

      startPoint_Help     = (FrameworkElement)root.FindName("StartPoint_Help");
      startPoint_Arrows     = (FrameworkElement)root.FindName("StartPoint_Arrows");
      // Both overlays start hidden and ignore hit tests, so they don't take mouse events away from
      // the marker.
      startPoint_Help.Visibility  = Visibility.Collapsed;
      startPoint_Help.IsHitTestVisible  = false;
      startPoint_Arrows.Visibility  = Visibility.Collapsed;
      startPoint_Arrows.IsHitTestVisible  = false;

      // DRAG
      startPoint.MouseEnter   += new MouseEventHandler(StartPointMouseEnter);
      startPoint.MouseLeave   += new MouseEventHandler(StartPointMouseLeave);
      startPoint.MouseLeftButtonDown+= new MouseButtonEventHandler(StartPointMouseLeftButtonDown);
      startPoint.MouseLeftButtonUp+= new MouseButtonEventHandler(StartPointMouseLeftButtonUp);
    }

    public override void Tick(TimeSpan deltaTime)
    {
      base.Tick(deltaTime);

      // Both overlays are reset every frame, so at most one shows, and none once the pointer has
      // left.
      startPoint_Help.Visibility  = Visibility.Collapsed;
      startPoint_Arrows.Visibility = Visibility.Collapsed;

      if( bMouseOver )
      {
        parentScreen.pointToStartPoint();
        if( Input.Get().KeyPressed(Key.D)==true )
        {
          startPoint_Arrows.Visibility = Visibility.Visible;
        }
        else
        {
          startPoint_Help.Visibility = Visibility.Visible;
        }
      }
    }

    private void StartPointMouseEnter(Object sender, MouseEventArgs e)
    {
      // Hover is ignored while drawing, which keeps the drawing cursor in place.
      if(Globals.Get().drawing == false)
      {
        parentRoot.Cursor = Cursors.Hand;
        parentScreen.cursor.Visibility = Visibility.Collapsed;

        bMouseOver = true;
      }
    }

    private void StartPointMouseLeave(Object sender, EventArgs e)
    {
      // Leaving with the left button held keeps the hover state, so the hand cursor stays while a
      // drag carries the pointer off the marker.
      if(bMouseOver==true && Input.Get().MouseLPressed()==false)
      {
        parentRoot.Cursor = Cursors.None;
        parentScreen.cursor.Visibility = Visibility.Visible;

        bMouseOver = false;
      }
    }

    private void StartPointMouseLeftButtonDown(Object sender, MouseEventArgs e)
    {
      // Without D held, a click on the marker does nothing. The release compares against this
      // press's position.
      preDragPos  = Position;
      if(Input.Get().KeyPressed(Key.D)==true)
      {
        if( Input.Get().KeyPressed(Key.Shift)==true )
        {
          FloorBase line = getFirstLine();
          if(line!=null)
          {
            // Places the marker at the first line's start point, with y offset by 50 times
            // SCALEDOWN.
            Position = new Vector(line.x1, line.y1 - (50*Globals.Get().SCALEDOWN));
            parentScreen.pointToStartPoint();
          }
        }
        else
        {
          startDrag( parentScreen.tla.tla_scale.ScaleX );
        }
      }
    }

    private void StartPointMouseLeftButtonUp(Object sender, MouseEventArgs e)
    {
      stopDrag();
      // Any move, whether dragged or jumped with Shift, invalidates the movie. A click without D
      // leaves Position unchanged, so nothing is invalidated.
      if(preDragPos != Position)
        Globals.Get().SetValidMovie(false);
    }

    // OBTENEMOS LA PRIMERA LINEA QUE APARECE EN EL UNDOLIST
    private FloorBase getFirstLine()
    {
      int i = 0;
      FloorBase line = null;
      // This walks undoList from its oldest entry and skips names of erased lines. It
      // returns null when there are no lines.
      while(line==null && Globals.Get().Lines>0)
      {
        // undoList stores ids, and the lines dictionary key is "line" plus the id.
        string line_name = "line"+Globals.Get().undoList[i];
        if(Globals.Get().lines.ContainsKey(line_name)) line = Globals.Get().lines[line_name];
        i++;
      }
      return line;
    }
  }
}
