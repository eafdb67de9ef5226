/*
 * Builds a display object by reading an embedded XAML resource into a string and passing it to
 * InitializeFromXaml, whose result becomes root; the resource name must match exactly.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace LineRiderSL
{
    public class GameBack:LineObject
    {
        public GameBack()
        {
            System.Type type = this.GetType();
            Stream stream = type.Assembly.GetManifestResourceStream(
              "linerider.Silverlight.Main.LineRiderSL.Assets.GameBack.xaml");
            string xaml = new StreamReader(stream).ReadToEnd();
            stream.Close();

            root = InitializeFromXaml(xaml);
        }
    }
}
