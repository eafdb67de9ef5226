/*
 * Holds a Track reference and shows its name as the text of the list entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class uc_PersistedTrack : UserControl
    {
        public Track trackInfo;
        public uc_PersistedTrack()
        {
            InitializeComponent();
        }

        public void initValues(Track track)
        {
            trackInfo = track;
            // Carriage returns and line feeds are stripped so a multi-line name shows on a single
            // line; a null Name throws here.
            txtTrackName.Text = track.Name.Replace("\n", "").Replace("\r", "");
        }
    }
}
