/*
 * Builds an empty line object from an embedded XAML resource and gives it an id taken from the
 * shared Globals counter. It then bumps that counter, so the next instance gets the next number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PelvoMex;
using System.IO;

namespace LineRiderSL
{
    public class Empty : LineObject
    {
        public Int32 UID = 0;

        public Empty()
        {
            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("linerider.Silverlight.Main.LineRiderSL.Assets.Empty.xaml"));
            root = InitializeFromXaml(sr.ReadToEnd());
            sr.Close();

            UID = Globals.Get().UID;
            Globals.Get().UID++;
        }
    }
}
