/*
 * Creates a sprite whose visual tree comes from the embedded garvaro XAML resource: the whole
 * stream is read to a string, parsed into root, and then the reader is closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PelvoMex;
using System.IO;

namespace LineRiderSL
{
    public class Garvaro : Sprite
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Garvaro"/> class.
        /// </summary>
        public Garvaro()
            : base()
        {

            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("linerider.Silverlight.Main.LineRiderSL.Assets.garvaro.xaml"));

            root = InitializeFromXaml(sr.ReadToEnd());
            sr.Close();
        }
    }
}
