/*
 * Loads an embedded XAML scene and looks up transforms by name for the whole scene and for six
 * named parts. Each part gets its element plus a rotate, scale and translate transform. These are
 * kept in public fields so other code can pose the parts by changing them. Hit testing is switched
 * off for the scene. localToGlobal maps a point into outer coordinates using the scene's scale and
 * position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System;

namespace LineRiderSL
{
    public class World:LineObject
    {
        /// <summary>
        /// Scene-wide transforms, found with `as`, so a field stays null if the name is missing or
        /// of another type. localToGlobal reads world_scale, so that element must exist.
        /// </summary>
        public RotateTransform  world_rotation=null;
        public ScaleTransform   world_scale=null;
        public TranslateTransform world_translation=null;

        /// <summary>
        /// Each part below has an element and its three transforms, all filled in by the
        /// constructor.
        /// </summary>
        public FrameworkElement noga1=null;
        public RotateTransform  noga1_rotation=null;
        public ScaleTransform   noga1_scale=null;
        public TranslateTransform noga1_translation=null;

        public FrameworkElement noga2=null;
        public RotateTransform  noga2_rotation=null;
        public ScaleTransform   noga2_scale=null;
        public TranslateTransform noga2_translation=null;

        public FrameworkElement garvaro1=null;
        public RotateTransform  garvaro1_rotation=null;
        public ScaleTransform   garvaro1_scale=null;
        public TranslateTransform garvaro1_translation=null;

        public FrameworkElement garvaro2=null;
        public RotateTransform  garvaro2_rotation=null;
        public ScaleTransform   garvaro2_scale=null;
        public TranslateTransform garvaro2_translation=null;

        public FrameworkElement sankac=null;
        public RotateTransform  sankac_rotation=null;
        public ScaleTransform   sankac_scale=null;
        public TranslateTransform sankac_translation=null;

        public FrameworkElement sanke=null;
        public RotateTransform  sanke_rotation=null;
        public ScaleTransform   sanke_scale=null;
        public TranslateTransform sanke_translation=null;


        public World()
        {
            System.Type type = this.GetType();
            Stream stream = type.Assembly.GetManifestResourceStream(
              "linerider.Silverlight.Main.LineRiderSL.Assets.World.xaml");
            string xaml = new StreamReader(stream).ReadToEnd();
            stream.Close();

            root = InitializeFromXaml(xaml);

            world_rotation=root.FindName("rotateTransform_world") as RotateTransform;
            world_scale=root.FindName("scaleTransform_world") as ScaleTransform;
            world_translation=root.FindName("translateTransform_world") as TranslateTransform;

            // Each part must exist in the XAML. A missing name leaves null here, and the FindName
            // call on the next line then throws.
            noga1 = (FrameworkElement)root.FindName("noga1");
            // Part transforms are looked up through the part element with `as`, so a missing one
            // leaves its field null.
            noga1_rotation=noga1.FindName("rotateTransform_noga1") as RotateTransform;
            noga1_scale=noga1.FindName("scaleTransform_noga1") as ScaleTransform;
            noga1_translation=noga1.FindName("translateTransform_noga1") as TranslateTransform;

            noga2 = (FrameworkElement)root.FindName("noga2");
            noga2_rotation=noga2.FindName("rotateTransform_noga2") as RotateTransform;
            noga2_scale=noga2.FindName("scaleTransform_noga2") as ScaleTransform;
            noga2_translation=noga2.FindName("translateTransform_noga2") as TranslateTransform;

            garvaro1 = (FrameworkElement)root.FindName("garvaro1");
            garvaro1_rotation=garvaro1.FindName("rotateTransform_garvaro1") as RotateTransform;
            garvaro1_scale=garvaro1.FindName("scaleTransform_garvaro1") as ScaleTransform;
            garvaro1_translation=garvaro1.FindName("translateTransform_garvaro1") as TranslateTransform;

            garvaro2 = (FrameworkElement)root.FindName("garvaro2");
            garvaro2_rotation=garvaro2.FindName("rotateTransform_garvaro2") as RotateTransform;
            garvaro2_scale=garvaro2.FindName("scaleTransform_garvaro2") as ScaleTransform;
            garvaro2_translation=garvaro2.FindName("translateTransform_garvaro2") as TranslateTransform;

            sankac = (FrameworkElement)root.FindName("sankac");
            sankac_rotation=sankac.FindName("rotateTransform_sankac") as RotateTransform;
            sankac_scale=sankac.FindName("scaleTransform_sankac") as ScaleTransform;
            sankac_translation=sankac.FindName("translateTransform_sankac") as TranslateTransform;

            sanke = (FrameworkElement)root.FindName("sanke");
            sanke_rotation=sanke.FindName("rotateTransform_sanke") as RotateTransform;
            sanke_scale=sanke.FindName("scaleTransform_sanke") as ScaleTransform;
            sanke_translation=sanke.FindName("translateTransform_sanke") as TranslateTransform;

			// Keeps the scene from receiving mouse hits.
			root.IsHitTestVisible = false;
		}

        /// <summary>
        /// Only world_scale and position are used; the rotate and translate transforms play no
        /// part. For example, (10, 5) with scale 2 and position (100, 50) becomes (120, 60).
        /// </summary>
        public void localToGlobal(ref Point point1)
        {
            // The result is built in a new point and then assigned back, replacing the caller's
            // variable through ref.
            Point point = new Point();
            point.x = point1.x*world_scale.ScaleX+position.X;
            point.y = point1.y*world_scale.ScaleY+position.Y;
            point1=point;
        }
    }
}
