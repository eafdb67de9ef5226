/*
 * A popup for saving, loading, deleting and importing tracks, all carried out by the host through
 * "clicked" callbacks. A save first plays sbHideSave, and its Completed handler sends saveTrack
 * with the name box text. The host may then call updateWithSpaceError, whose button grows the
 * isolated storage quota and sends saveTrack again. The import panel slides in, lists track names
 * got from the page's script, and butImport turns the selected entry into an LRTrackData. Once
 * isSaving is set, OK, Load, Delete and the list toggle return at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using linerider.Silverlight.Common;
using System.Windows.Browser;
using System.IO.IsolatedStorage;


namespace linerider.Silverlight.Main
{
    public partial class pop_SaveTrack : UserControl, IPopup
    {
        public event CallbackDelegate hostContainerCallback;

        bool showingFlashList=false;
        /// <summary>
        /// Bytes named by the host's space error. IncreaseQuota adds this to the current quota, not
        /// to the used space.
        /// </summary>
        long sizeToIncreaseTo = 0;
        /// <summary>
        /// Set when a save starts and checked by most buttons, which ignore clicks while it is
        /// true.
        /// </summary>
        bool isSaving = false;

        /// <summary>
        /// Called by the host after a save ran short of space. It shows the message, keeps the
        /// needed byte count and reveals the button that asks for more storage.
        /// </summary>
        public void updateWithSpaceError(string error, long sizetoincreaseto)
        {
            txtSavingMessage.Text = error;
            sizeToIncreaseTo = sizetoincreaseto;
            btnRequestMoreStorage.Visibility = Visibility.Visible;
        }

        public pop_SaveTrack()
        {
            InitializeComponent();
        }

        private void butOK_Click(object sender, RoutedEventArgs e)
        {
            if (isSaving) return;
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));


            }
        }

        private void butLoad_Click(object sender, RoutedEventArgs e)
        {
            if (isSaving) return;
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "loadTrackFromPersist", null));
            }
        }

        /// <summary>
        /// Saving is deferred until the hide animation ends, so the track name is read from
        /// txtTrackName at that moment, not at click time.
        /// </summary>
        private void butSave_Click(object sender, RoutedEventArgs e)
        {
            
            isSaving = true;
            // Stop before Begin restarts the storyboard from its start even if an earlier run is
            // still playing.
            sbHideSave.Stop();
            sbHideSave.Begin();
        }

        /// <summary>
        /// Wires the storyboard and list handlers and empties the list. The list is only filled
        /// when the import panel has slid in.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            btnReturn.Click += new RoutedEventHandler(btnReturn_Click);
            sbHideSave.Completed += new EventHandler(sbHideSave_Completed);
            sbSlideImportsIn.Completed += new EventHandler(sbSlideImportsIn_Completed);
            lbOldTracks.SelectionChanged+=new SelectionChangedEventHandler(lbOldTracks_SelectionChanged);

            lbOldTracks.Items.Clear();
        }

        

        void lbOldTracks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }

        /// <summary>
        /// Runs after the import panel slides in. It asks the page's script for the track names and
        /// shows each as a ListBoxItem. Any failure in the call or the conversion is swallowed
        /// before Clear runs, so the old list stays.
        /// </summary>
        void sbSlideImportsIn_Completed(object sender, EventArgs e)
        {
            try
            {
                ScriptObject so2 = (ScriptObject)HtmlPage.Window.Invoke("SLtoFL_GetTrackList");
                var jsresult = so2.ConvertTo<List<string>>();
                lbOldTracks.Items.Clear();
                foreach (var arr in jsresult)
                {
                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = arr;
                    lbOldTracks.Items.Add(lbi);

                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Second half of butSave_Click: the host gets the name that is in the text box when the
        /// animation ends.
        /// </summary>
        void sbHideSave_Completed(object sender, EventArgs e)
        {
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "saveTrack", txtTrackName.Text));
            }
        }

        void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            sbSlideImportsOut.Stop();
            sbSlideImportsOut.Begin();
        }

        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }

        /// <summary>
        /// Clears the import message and flips showingFlashList. In both cases it restarts the same
        /// slide-in storyboard, so the track list is fetched again each time.
        /// </summary>
        private void btnScroll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isSaving) return;
            txtImportFeedBack.Text = "";
            if (showingFlashList)
            {
                showingFlashList = false;
            }
            else
            {
                showingFlashList = true;
            }
            
            sbSlideImportsIn.Stop();
            sbSlideImportsIn.Begin();
        }

        /// <summary>
        /// Only when the quota is granted does it hide the button and repeat the save with the
        /// current name. On refusal the error and the button stay on screen.
        /// </summary>
        private void btnRequestMoreStorage_Click(object sender, RoutedEventArgs e)
        {
            if (IncreaseQuota(sizeToIncreaseTo))
            {
                this.txtSavingMessage.Text = "please wait as we attempt to save track again..";
                btnRequestMoreStorage.Visibility = Visibility.Collapsed;

                if (this.hostContainerCallback != null)
                {
                    this.hostContainerCallback(new CallbackEventArgs("clicked", "saveTrack", txtTrackName.Text));
                }
            }
        }

        /// <summary>
        /// Returns true if FileByteSize already fits in the free space, or if the user grants a
        /// quota raised by that amount. For example, with a quota of 1,048,576, free space of
        /// 100,000 and a need of 300,000, it asks for 1,348,576. Silverlight shows the quota prompt
        /// only from a user-started event, such as this button click.
        /// </summary>
        private bool IncreaseQuota(long FileByteSize)
        {
            bool bFlag = false;
            IsolatedStorageFile appStore = IsolatedStorageFile.GetUserStoreForApplication();
            // The using block disposes the store once the quota check is done.
            using (appStore)
            {
                if (appStore.AvailableFreeSpace < FileByteSize)
                {
                    if (!appStore.IncreaseQuotaTo(appStore.Quota + FileByteSize))
                    {
                        // Could not increase quota. 
                        bFlag = false;
                    }
                    else
                    {
                        // Request granted. 
                        bFlag = true;
                    }
                }
                else
                {
                    // Request granted. 
                    bFlag = true;
                }
            }
            return bFlag;
        }
        
        

        #region ImportOldTracks

        /// <summary>
        /// Any fault in the lookup or the parsing ends in the catch, which shows a feedback
        /// message. The host receives the track only after every line has been read.
        /// </summary>
        private void butImport_Click(object sender, RoutedEventArgs e)
        {

            txtImportFeedBack.Text = "";

            try
            {

                // With no selection, SelectedIndex is -1 and the indexer throws. Content that is
                // not a string gives null, and the Length check then throws. Both cases reach the
                // catch, while an empty name returns silently.
                string trackName = ((ListBoxItem)lbOldTracks.Items[lbOldTracks.SelectedIndex]).Content as string;

                if (trackName.Length == 0) return;

                    LineRiderSL.LRTrackData track;


                    ScriptObject so2;
                    // The returned script object must carry label, level, startLine, version and
                    // data. A missing or wrongly typed property makes a cast or conversion throw.
                    so2 = (ScriptObject)HtmlPage.Window.Invoke("SLtoFL_GetTrackListData", trackName);
                    var jsresult = so2.ConvertTo<object>();
                    String title = (String)(so2.GetProperty("label"));
                    double totLines = (double)(so2.GetProperty("level"));

                    var startline = ((ScriptObject)(so2.GetProperty("startLine"))).ConvertTo<List<double>>();

                    String version = (String)(so2.GetProperty("version"));

                    track = new LineRiderSL.LRTrackData();

                    int x = 0;
                    bool jsHasData = true;

                    // Reads data[0], data[1] and so on until GetProperty returns null for the
                    // index. The loop body always runs once, so an empty data array adds no lines.
                    // Each entry is read by position: x1, y1, x2, y2, lim, inv, prevLine,
                    // nextLine, name, type.
                    do
                    {
                        ScriptObject ObjScripLines;
                        ObjScripLines = (ScriptObject)((ScriptObject)(so2.GetProperty("data"))).GetProperty(x);
                        if (ObjScripLines == null) jsHasData = false;
                        else
                        {

                            LineRiderSL.LRTrackLineData NewLineData = new LineRiderSL.LRTrackLineData();
                            NewLineData.x1 = Convert.ToDouble(ObjScripLines.GetProperty(0));
                            NewLineData.y1 = Convert.ToDouble(ObjScripLines.GetProperty(1));
                            NewLineData.x2 = Convert.ToDouble(ObjScripLines.GetProperty(2));
                            NewLineData.y2 = Convert.ToDouble(ObjScripLines.GetProperty(3));
                            NewLineData.lim = Convert.ToInt32(ObjScripLines.GetProperty(4));
                            NewLineData.inv = Convert.ToBoolean(ObjScripLines.GetProperty(5));
                            NewLineData.prevLine = Convert.ToString(ObjScripLines.GetProperty(6));
                            NewLineData.nextLine = Convert.ToString(ObjScripLines.GetProperty(7));
                            NewLineData.name = Convert.ToString(ObjScripLines.GetProperty(8));
                            NewLineData.type = Convert.ToInt32(ObjScripLines.GetProperty(9));
                            track.data.Add(NewLineData);
                        }
                        x++;

                    } while (jsHasData);

                    // startLine must hold at least two numbers, x then y, or the index throws into
                    // the catch.
                    track.startPointX = startline[0];
                    track.startPointY = startline[1];
                    track.title = title;
                    // level arrives as a script number (double) and is rounded to an int here.
                    track.totLines = Convert.ToInt32(totLines);
                    // The version is parsed with the decimal point, whatever the culture, and
                    // rounded to the nearest int, so "6.2" becomes 6.
                    track.version = Convert.ToInt32(Convert.ToDouble(version, System.Globalization.CultureInfo.InvariantCulture));

                    if (this.hostContainerCallback != null)
                    {
                        this.hostContainerCallback(new CallbackEventArgs("clicked", "loadTrackFromFlash", track));
                    }
                    

            }
            catch (Exception)
            {
                txtImportFeedBack.Text = "Sorry unable to import your track!";


            }
      
        }

        #endregion

        /// <summary>
        /// Only shows the confirmation overlay and its animation. The delete itself waits for the
        /// yes button.
        /// </summary>
        private void butDelete_Click(object sender, RoutedEventArgs e)
        {
            if (isSaving) return;
            canVerifyDeletion.Visibility = Visibility.Visible;
            sbConfirmDeletion.Stop();
            sbConfirmDeletion.Begin();
        }

        /// <summary>
        /// Hides the overlay and asks the host to delete. No track name is passed with the request.
        /// </summary>
        private void butConfirmYes_Click(object sender, RoutedEventArgs e)
        {
            canVerifyDeletion.Visibility = Visibility.Collapsed;

            if (this.hostContainerCallback != null)
            {
                hostContainerCallback(new CallbackEventArgs("clicked", "deleteTrackFromPersist", null));
            }
        }

        private void butConfirmNo_Click(object sender, RoutedEventArgs e)
        {
            this.canVerifyDeletion.Visibility = Visibility.Collapsed;
        }


    }
}
