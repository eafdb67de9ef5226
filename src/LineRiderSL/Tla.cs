/*
 * Loads the layer's visual tree from an embedded XAML resource, puts a StartPoint's visuals first
 * among its children, and keeps each named part's rotate, scale and translate transforms in fields
 * so other code can move them directly. The tla scale and position are used in both directions.
 * localToGlobal maps track coordinates to the screen, and mouseX and mouseY map the mouse back
 * into track coordinates. Tick passes the frame time to the start point after the base update.
 */
using System;
using PelvoMex;

namespace LineRiderSL
{
    /// <summary>
    /// Track layer built from an embedded XAML resource: the lines, the start point, the flag and a
    /// still copy of the rider; the named parts and their transforms are looked up once in the constructor.
    /// </summary>
    public class Tla : LineObject
    {
        public Screen_Game parentScreen;
        public StartPoint startPoint;

        public System.Windows.Controls.TextBlock tb;
        public System.Windows.Media.RotateTransform tla_rotation = null;
        public System.Windows.Media.ScaleTransform tla_scale = null;
        public System.Windows.Media.TranslateTransform tla_translation = null;
        public System.Windows.FrameworkElement noga1 = null;
        public System.Windows.Media.RotateTransform noga1_rotation = null;
        public System.Windows.Media.ScaleTransform noga1_scale = null;
        public System.Windows.Media.TranslateTransform noga1_translation = null;
        public System.Windows.FrameworkElement noga2 = null;
        public System.Windows.Media.RotateTransform noga2_rotation = null;
        public System.Windows.Media.ScaleTransform noga2_scale = null;
        public System.Windows.Media.TranslateTransform noga2_translation = null;
        public System.Windows.FrameworkElement garvaro1 = null;
        public System.Windows.Media.RotateTransform garvaro1_rotation = null;
        public System.Windows.Media.ScaleTransform garvaro1_scale = null;
        public System.Windows.Media.TranslateTransform garvaro1_translation = null;
        public System.Windows.FrameworkElement garvaro2 = null;
        public System.Windows.Media.RotateTransform garvaro2_rotation = null;
        public System.Windows.Media.ScaleTransform garvaro2_scale = null;
        public System.Windows.Media.TranslateTransform garvaro2_translation = null;
        public System.Windows.FrameworkElement sankac = null;
        public System.Windows.Media.RotateTransform sankac_rotation = null;
        public System.Windows.Media.ScaleTransform sankac_scale = null;
        public System.Windows.Media.TranslateTransform sankac_translation = null;
        public System.Windows.FrameworkElement sanke = null;
        public System.Windows.Media.RotateTransform sanke_rotation = null;
        public System.Windows.Media.ScaleTransform sanke_scale = null;
        public System.Windows.Media.TranslateTransform sanke_translation = null;
        public System.Windows.FrameworkElement flag = null;
        public System.Windows.Media.RotateTransform flag_rotation = null;
        public System.Windows.Media.ScaleTransform flag_scale = null;
        public System.Windows.Media.TranslateTransform flag_translation = null;

        public System.Windows.FrameworkElement dummy = null;

        public Tla()
            : base()
        {
            // The resource name must match exactly; if it is not found the stream is null and the
            // StreamReader constructor throws.
            System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream("linerider.Silverlight.Main.LineRiderSL.Assets.tla.xaml");
            root = InitializeFromXaml(new System.IO.StreamReader(stream).ReadToEnd());
            stream.Close();

            startPoint = new StartPoint();
            // Index 0 makes the start point the first canvas child, so it draws behind the rest;
            // setting the flag stops this root from being inserted again. The cast requires root
            // to be a Canvas.
            if (startPoint.root != null && !startPoint.bHasBeenInitialized)
            {
                ((System.Windows.Controls.Canvas)root).Children.Insert(0, startPoint.root);
                startPoint.bHasBeenInitialized = true;
            }
            startPoint.Init();

            // "as" yields null for a missing or differently typed name, so a missing transform
            // fails only when first used, while a missing part fails here at the next FindName on
            // it.
            tla_rotation = root.FindName("rotateTransform_tla") as System.Windows.Media.RotateTransform;
            tla_scale = root.FindName("scaleTransform_tla") as System.Windows.Media.ScaleTransform;
            tla_translation = root.FindName("translateTransform_tla") as System.Windows.Media.TranslateTransform;

            noga1 = root.FindName("noga1") as System.Windows.FrameworkElement;
            noga1_rotation = noga1.FindName("rotateTransform_noga1") as System.Windows.Media.RotateTransform;
            noga1_scale = noga1.FindName("scaleTransform_noga1") as System.Windows.Media.ScaleTransform;
            noga1_translation = noga1.FindName("translateTransform_noga1") as System.Windows.Media.TranslateTransform;

            noga2 = root.FindName("noga2") as System.Windows.FrameworkElement;
            noga2_rotation = noga2.FindName("rotateTransform_noga2") as System.Windows.Media.RotateTransform;
            noga2_scale = noga2.FindName("scaleTransform_noga2") as System.Windows.Media.ScaleTransform;
            noga2_translation = noga2.FindName("translateTransform_noga2") as System.Windows.Media.TranslateTransform;

            garvaro1 = root.FindName("garvaro1") as System.Windows.FrameworkElement;
            garvaro1_rotation = garvaro1.FindName("rotateTransform_garvaro1") as System.Windows.Media.RotateTransform;
            garvaro1_scale = garvaro1.FindName("scaleTransform_garvaro1") as System.Windows.Media.ScaleTransform;
            garvaro1_translation = garvaro1.FindName("translateTransform_garvaro1") as System.Windows.Media.TranslateTransform;

            garvaro2 = root.FindName("garvaro2") as System.Windows.FrameworkElement;
            garvaro2_rotation = garvaro2.FindName("rotateTransform_garvaro2") as System.Windows.Media.RotateTransform;
            garvaro2_scale = garvaro2.FindName("scaleTransform_garvaro2") as System.Windows.Media.ScaleTransform;
            garvaro2_translation = garvaro2.FindName("translateTransform_garvaro2") as System.Windows.Media.TranslateTransform;

            sankac = root.FindName("sankac") as System.Windows.FrameworkElement;
            sankac_rotation = sankac.FindName("rotateTransform_sankac") as System.Windows.Media.RotateTransform;
            sankac_scale = sankac.FindName("scaleTransform_sankac") as System.Windows.Media.ScaleTransform;
            sankac_translation = sankac.FindName("translateTransform_sankac") as System.Windows.Media.TranslateTransform;

            sanke = root.FindName("sanke") as System.Windows.FrameworkElement;
            sanke_rotation = sanke.FindName("rotateTransform_sanke") as System.Windows.Media.RotateTransform;
            sanke_scale = sanke.FindName("scaleTransform_sanke") as System.Windows.Media.ScaleTransform;
            sanke_translation = sanke.FindName("translateTransform_sanke") as System.Windows.Media.TranslateTransform;

            flag = root.FindName("flag") as System.Windows.FrameworkElement;
            flag_rotation = sanke.FindName("rotateTransform_flag") as System.Windows.Media.RotateTransform;
            flag_scale = sanke.FindName("scaleTransform_flag") as System.Windows.Media.ScaleTransform;
            flag_translation = sanke.FindName("translateTransform_flag") as System.Windows.Media.TranslateTransform;

            // Collapsed and not hit-testable, so it takes no space and does not catch mouse input
            // meant for elements beneath it.
            dummy = root.FindName("dummy") as System.Windows.FrameworkElement;
            dummy.Visibility = System.Windows.Visibility.Collapsed;
            dummy.IsHitTestVisible = false;

            #region debugFlag
            flag.Visibility = System.Windows.Visibility.Collapsed;
            flag.IsHitTestVisible = false;
            #endregion debugFlag
            // The start point stays in the tree but is hidden.
            startPoint.root.Visibility = System.Windows.Visibility.Collapsed;
        }

        public override void Tick(TimeSpan deltaTime)
        {
            // Base update runs first, then the start point advances with the same time step.
            base.Tick(deltaTime);

            startPoint.Tick( deltaTime);

        }

        /// <summary>
        /// Converts a point from track space to screen space using only the tla scale and the
        /// position, without rotation. It replaces point1 with a new object, so other holders of
        /// the old Point see no change.
        /// </summary>
        public void localToGlobal(ref Point point1)
        {
            Point tmp = new Point();
            // E.g. scale 2, position (100, 50) and point (10, 5) give (120, 60).
            tmp.x = point1.x * tla_scale.ScaleX + position.X;
            tmp.y = point1.y * tla_scale.ScaleY + position.Y;
            point1 = tmp;
        }

        public double mouseX()
        {
            // Reverses localToGlobal after adding a fixed 16 (24 in mouseY), e.g. mouse x 120,
            // position 100 and scale 2 give (120 - 100 + 16) / 2 = 18; a scale of 0 gives
            // infinity.
            return ((Input.Get().MouseGetPosX() - position.X + 16) * (1 / tla_scale.ScaleX));
        }
        public double mouseY()
        {
            return ((Input.Get().MouseGetPosY() - position.Y + 24) * (1 / tla_scale.ScaleY));
        }
    }
}
