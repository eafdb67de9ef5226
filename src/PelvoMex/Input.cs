/*
 * Tracks keyboard and left-mouse state for a pair of UI elements and turns their events into
 * per-frame queries. Attach clears the state and subscribes the handlers. Those handlers record
 * held keys, first-press and release edges, and the pointer position in the arrays and fields.
 * Callers then poll KeyPressed, KeyPressedNew, MouseLPressedNew and the like. Tick must run once
 * per frame after those reads, because it clears the edge flags and saves the pointer position for
 * the delta methods. Clear runs on attach, detach and focus loss, so no key stays held down.
 */
using System.Windows;
using System.Windows.Input;

namespace PelvoMex
{
    public class Input
    {
        #region Properties

        /// <summary>
        /// Indexed by the numeric value of a Key; true while the key is held, from its KeyDown
        /// until its KeyUp or a Clear.
        /// </summary>
        private bool[] bIsPressed        = new bool[255];
        /// <summary>
        /// True only in the frame in which a key went from up to down; Tick resets it.
        /// </summary>
        private bool[] bIsPressedNew     = new bool[255];
        /// <summary>
        /// Set by every KeyDown, auto-repeat ones included, so it is true in any frame that
        /// received a KeyDown for the key.
        /// </summary>
        private bool[] bIsPressedRepeat  = new bool[255];
        /// <summary>
        /// True in the frame in which a KeyUp arrived for the key.
        /// </summary>
        private bool[] bIsUpNew          = new bool[255];
        private bool   bIsMouseDownL;
        /// <summary>
        /// Left-button edge flag, set when the button goes down while it was up and cleared by
        /// Tick; no release edge is kept.
        /// </summary>
        private bool   bIsMouseDownLNew;
        private Vector mousePos          = new Vector(0,0);
        /// <summary>
        /// Pointer position as of the last Tick, subtracted by MouseGetPosDX and MouseGetPosDY.
        /// </summary>
        private Vector mousePosPrev      = new Vector(0,0);

        /// <summary>
        /// Mouse and focus events come from this element, and pointer positions are measured
        /// against it; key events come from targetCanvasKey.
        /// </summary>
        FrameworkElement targetCanvas    = null;
        FrameworkElement targetCanvasKey = null;

        #endregion

        #region Constructor

        // singleton
        private static Input inputInstance = new Input();
        /// <summary>
        /// Returns the shared static instance, which is created when the type initializes.
        /// </summary>
        public static Input Get() 
        { 
            return inputInstance; 
        }

        #endregion

        #region Methods

        public void Init()
        {
            Clear();
        }

        /// <summary>
        /// Ends a frame: held state is kept but edges are forgotten, so flags set by events since
        /// the previous Tick stay readable until this runs. Example: press A and KeyPressedNew(A)
        /// is true; after one Tick it is false while KeyPressed(A) stays true.
        /// </summary>
        public void Tick()
        {
            mousePosPrev.X  = mousePos.X;
            mousePosPrev.Y  = mousePos.Y;

            for (int index = 0; index < 255; index++)
            {                
                bIsPressedNew   [index] = false;
                bIsPressedRepeat[index] = false;
                bIsUpNew        [index] = false;
            }

            bIsMouseDownLNew    = false;
        }

        /// <summary>
        /// Resets held and edge flags for every key and for the left button; the stored pointer
        /// positions are left unchanged.
        /// </summary>
        public void Clear()
        {
            for (int index = 0; index < 255; index++)
            {                
                bIsPressed          [index] = false;
                bIsPressedNew       [index] = false;
                bIsPressedRepeat    [index] = false;
                bIsUpNew            [index] = false;
            }

            bIsMouseDownL       = false;
            bIsMouseDownLNew    = false;
        }

        /// <summary>
        /// Keyboard handlers go on targetKey and all others on target, so both arguments must be
        /// non-null.
        /// </summary>
        public void Attach( FrameworkElement target, FrameworkElement targetKey )
        {
            Clear();

            targetCanvas    = target;
            targetCanvasKey = targetKey;

            // event setup
            targetCanvasKey.KeyDown                 += new KeyEventHandler(target_KeyDown);
            targetCanvasKey.KeyUp                   += new KeyEventHandler(target_KeyUp);
            targetCanvas.LostFocus                  += new RoutedEventHandler(target_LostFocus);
            targetCanvas.MouseLeftButtonDown        += new MouseButtonEventHandler(target_MouseDown);
            targetCanvas.MouseLeftButtonUp          += new MouseButtonEventHandler(target_MouseUp);
            targetCanvas.MouseMove                  += new MouseEventHandler(target_MouseMove);
        }

        /// <summary>
        /// Removes all six handlers from the single element passed in, then clears the state.
        /// </summary>
        public void Detach( FrameworkElement target )
        {
            target.KeyDown                  -= new KeyEventHandler(target_KeyDown);
            target.KeyUp                    -= new KeyEventHandler(target_KeyUp);
            target.LostFocus                -= new RoutedEventHandler(target_LostFocus);
            target.MouseLeftButtonDown      -= new MouseButtonEventHandler(target_MouseDown);
            target.MouseLeftButtonUp        -= new MouseButtonEventHandler(target_MouseUp);
            target.MouseMove                -= new MouseEventHandler(target_MouseMove);         

            Clear();
        }

        #endregion

        #region Events

        private void target_KeyDown(object sender, KeyEventArgs e)    
        {  
            // A Key value of 255 or more would index past the arrays; the empty catch drops such
            // events.
            try
            {
                // Only the up-to-down transition counts as new; auto-repeat KeyDowns for an
                // already held key skip this step.
                if (!bIsPressed[(int)e.Key])
                {
                    bIsPressedNew[(int)e.Key] = true;
                }
                
                bIsPressed      [(int)e.Key] = true;
                bIsPressedRepeat[(int)e.Key] = true;
            }
            catch
            {
            }
        }

        private void target_KeyUp(object sender, KeyEventArgs e)    
        { 
            try
            {
                bIsPressed      [(int)e.Key] = false;
                bIsPressedRepeat[(int)e.Key] = false;

                bIsUpNew        [(int)e.Key] = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// A key released while focus is elsewhere never sends its KeyUp here, so all state is
        /// reset to avoid keys stuck down.
        /// </summary>
        private void target_LostFocus(object sender, System.EventArgs e)   
        {
            Clear();
        }

        private void target_MouseDown(object sender, MouseEventArgs e)    
        {
            if (!bIsMouseDownL)
            { 
                bIsMouseDownLNew = true;
            }

            bIsMouseDownL = true;
        }

        private void target_MouseUp(object sender, MouseEventArgs e)    
        {
            bIsMouseDownL       = false;
        }

        private void target_MouseMove(object sender, MouseEventArgs e)    
        {    
            // The position is taken relative to targetCanvas, not to the element that raised the
            // event.
            mousePos.X = e.GetPosition(targetCanvas).X;
            mousePos.Y = e.GetPosition(targetCanvas).Y;
        }

        #region Public

        public bool KeyPressed      (Key k) 
        { 
            int ki = (int)k;

            // Only Key values 0 through 82 are answered; any other key reads as false even when
            // its array slot is set.
            if (ki >= 0 && ki <= 82)
            {
                return bIsPressed[ki]; 
            }

            return false;
        }

        public bool KeyPressedNew   (Key k) 
        { 
            int ki = (int)k;

            // Uses the same 0 to 82 range as KeyPressed.
            if (ki >= 0 && ki <= 82)
            {
                return bIsPressedNew[ki]  ; 
            }

            return false;
        }        

        public bool KeyPressedRepeat(Key k) 
        { 
            int ki = (int)k;

            if (ki >= 0 && ki <= 82)
            {
                return bIsPressedRepeat[ki]  ; 
            }

            return false;
        }
        
        public bool KeyUpNew        (Key k) 
        {
            int ki = (int)k;

            if (ki >= 0 && ki <= 82)
            {
                return bIsUpNew[ki]; 
            }

            return false;
        }

        public bool MouseLPressed   ()      
        { 
            return bIsMouseDownL    ; 
        }

        /// <summary>
        /// True only between a fresh left press and the next Tick.
        /// </summary>
        public bool MouseLPressedNew()      
        { 
            return bIsMouseDownLNew ; 
        }

        public Vector MouseGetPos   ()      
        { 
            return mousePos; 
        }

        public double MouseGetPosX  ()      
        { 
            return mousePos.X; 
        }

        public double MouseGetPosY  ()      
        { 
            return mousePos.Y; 
        }

        /// <summary>
        /// Movement since the position stored by the last Tick; before the first Tick it counts from (0,0).
        /// </summary>
        public double MouseGetPosDX ()      
        { 
            return mousePos.X - mousePosPrev.X; 
        }

        public double MouseGetPosDY ()      
        { 
            // Vertical counterpart of MouseGetPosDX.
            return mousePos.Y - mousePosPrev.Y; 
        }

        #endregion

        #endregion
    }
}
