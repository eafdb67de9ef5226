/*
 * Hosts the game canvas and routes every user and page action either into the running game state
 * or into a single shared popup. Toolbar clicks reach ToolBarIconPressed, which forwards game
 * commands through ProxyCalls_ToGame and turns popup requests into "show...Popup" values for
 * ProxyCalls_FromThirdParties. Open popups report back through callbackFromPopup. Cloud service
 * status changes arrive in lrs_stateChanged, and page script calls MessengerCallback. All of these
 * share the one _popUp, the login and friend-movie flags, and the current song, track and service
 * objects. Saved tracks live in isolated storage as one data file per track, listed in a
 * "name|file" index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Xml.Linq;
using linerider.Silverlight.Main.Resource;
using linerider.Silverlight.Common;
using linerider.Silverlight.Net;
using LineRiderSL;

namespace linerider.Silverlight.Main
{
    public partial class scrHostContainer : UserControl
    {
        #region "strings"
        private const string msg_1 = "Chat with friends";
        private const string msg_2 = "Hide Chat";
        // {0} movie name, {1} movie id, {2} base link.
        private const string msg_track = "\n\rA friend wants to share a Linerider Movie with you [{0}] - {2}?movieId={1}";
        private const string LineRiderDataFile = "LineRider.xml"; // Index of saved tracks in isolated storage: one "name|file" line per track
        #endregion


        #region "globals"
        /// <summary>
        /// Set by the CloudRequestToSaveTrack callback. CloudSaveTrack then fills in its Author and
        /// Data, so it stays null until a track has been chosen for cloud saving.
        /// </summary>
        Track currentTrack = null;
        bool inHelpMode = false;
        bool showingConversations = false;
        bool isLoggedIntoMessenger = false;
        /// <summary>
        /// Kept equal to !hidden by hideShowMessengerSignIn. Passing this value back into that
        /// method therefore toggles the sign-in panel: a shown panel is hidden, a hidden one is
        /// shown.
        /// </summary>
        bool isShowingLiveLogin = false;
        /// <summary>
        /// Holds the first "|" field of a SignInSucceeded message and is cleared on SignInFailed or
        /// SignedOut. It is stamped onto each outgoing message and used when reply messages are
        /// built.
        /// </summary>
        string loggedInUID = "";
        /// <summary>
        /// Set when the choose-movie popup needed a login first. showShareMovieLoginPopup clears it
        /// and opens choose-movie instead of the share popup, so it acts only once.
        /// </summary>
        bool attemptLoginFromMessenger = false;
        /// <summary>
        /// Set by the CloudLogin callback and cleared after a public movie download ends.
        /// CloudSaveTrack, CloudLoadTrack and CloudDeleteTrack act for a user only while it is
        /// non-null.
        /// </summary>
        ElreNexUser currentUser = null;        
        linerider.Silverlight.SoundSystem.SoundEffects soundSystem = null;
        /// <summary>
        /// 512 * 1024 = 524288 bytes. This is the free space required at load, and it is added to a
        /// track's length when a quota increase is requested.
        /// </summary>
        long spaceNeeded = 512 * 1024; // 0.5 MB      
        /// <summary>
        /// Becomes true only when the store cannot be opened during the load-time check. After
        /// that, choosing save shows the isolated-storage error popup instead of the save popup.
        /// </summary>
        bool isoStoreDisabled = false;
        /// <summary>
        /// First set at load. persistTrack, persistTest and IncreaseQuota update it, and
        /// persistTest asks for more quota only while it is false.
        /// </summary>
        bool isoStoreIsEnough = false;
        /// <summary>
        /// Handed to the shared game info in GameInit. States 0, 1 and 2 are registered on it, and
        /// ProxyCalls_ToGame casts its current state object.
        /// </summary>
        private PelvoMex.StateManager stateManager = new PelvoMex.StateManager();
        /// <summary>
        /// True when the page was opened with a movieId query value. While set, save, line, eraser
        /// and pencil show the read-only popup instead of acting. DoTrash clears it.
        /// </summary>
        bool movieFromFriend = false;
        /// <summary>
        /// Chosen through the music popup. The playback commands drive the music player only when
        /// it is non-null and its Url is non-empty.
        /// </summary>
        Song currentSong = null;
        /// <summary>
        /// Set when the public movie popup opens. stateManager_StateChanged then stops reopening it
        /// on later entries to state 2, and CloudLoadTrack may log in with the public account.
        /// </summary>
        bool showRequestedPublicMovie = false;
        /// <summary>
        /// Created at load. CloudSaveTrack fills in its song and track before uploading it.
        /// </summary>
        Movie currentMovie = null;
        /// <summary>
        /// The movieId query value. It is downloaded once the public login reports
        /// authenticatedPublic.
        /// </summary>
        string movieIdPublic = "";
        /// <summary>
        /// The one popup that every dialog uses by swapping its Child. It is created in
        /// LayoutRoot_Loaded, so the popup handlers need that event to have run first.
        /// </summary>
        private Popup _popUp;
        /// <summary>
        /// HTML elements of the page's sign-in panel and its close button, which
        /// hideShowMessengerSignIn shows, hides and positions.
        /// </summary>
        private HtmlElement signInPanel;
        private HtmlElement signInClose;
        /// <summary>
        /// Created on the first CloudLogin or public movie load, and reset to null after a public
        /// download completes or fails. A later login therefore builds a new service and subscribes
        /// to it again.
        /// </summary>
        private LineRiderServices lrs;
        /// <summary>
        /// The arguments that opened the choose-movie flow, whose Sender is a Message. They are
        /// reused to reopen the send-message popup after a movie is picked or a login completes.
        /// </summary>
        private CallbackEventArgs persistedArgsFromChooseMovie;
        #endregion


        #region "Implementation"
        /// <summary>
        /// Registering under "SLObj" lets page script call the [ScriptableMember] methods, such as
        /// MessengerCallback, on this instance.
        /// </summary>
        public scrHostContainer()
        {
            InitializeComponent();
            // JS => CS Registration
            HtmlPage.RegisterScriptableObject("SLObj", this);
        }

        /// <summary>
        /// GameInit runs before _popUp exists, which is fine because the start state opens no
        /// popup. Sound effects are ready before any messenger callback plays one. The storage
        /// check runs once here with the default 512 KB requirement and may set isoStoreDisabled.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            signInPanel = HtmlPage.Document.GetElementById("signInPanel");
            signInClose = HtmlPage.Document.GetElementById("signInClose");
            GameInit(); // Do any general initialization here
            _popUp = new Popup();
            InitSoundEffects();
            isoStoreIsEnough = isISOStoreEnough();
            initScrolling();
            currentMovie = new Movie();
            ctrToolbarHelp.loadHelp += new CallbackDelegate(ctrToolbarHelp_loadHelp);
           
        }

        /// <summary>
        /// Help toolbar topics are passed to the open help popup only when the current child is a
        /// pop_Help. Any other child, or none, ignores the request.
        /// </summary>
        void ctrToolbarHelp_loadHelp(CallbackEventArgs args)
        {
            if (_popUp != null && _popUp.Child != null)
            {
                if (_popUp.Child is pop_Help)
                {
                    ((pop_Help)_popUp.Child).showHelp(args.Value);
                }
            }
        }

        /// <summary>
        /// Browsers differ in which wheel event they raise, so both DOMMouseScroll and onmousewheel
        /// are attached, on the window and on the document. Nothing is attached when the HTML
        /// bridge is disabled.
        /// </summary>
        private void initScrolling()
        {
            // Register Mouse Scrolling
            if (HtmlPage.IsEnabled)
            {
                HtmlPage.Window.AttachEvent("DOMMouseScroll", HandleMouseWheel);
                HtmlPage.Window.AttachEvent("onmousewheel", HandleMouseWheel);
                HtmlPage.Document.AttachEvent("onmousewheel", HandleMouseWheel);
            }
        }

        /// <summary>
        /// Stopping propagation and the default action keeps the host page from scrolling when the
        /// wheel is turned.
        /// </summary>
        private void HandleMouseWheel(object sender, HtmlEventArgs args)
        {
            args.StopPropagation();
            args.PreventDefault();
        }

       
        #region "callbacks"
        void movieBar_volumeChanged(CallbackEventArgs args)
        {
            ctrMusicPlayer.setVolume(System.Convert.ToDouble(args.Value));
        }

        /// <summary>
        /// The progress bar value is parsed the same way and stored as the playback percentage in
        /// the shared globals.
        /// </summary>
        void movieBar_progressBarChanged(CallbackEventArgs args)
        {
            Globals.Get().SetMoviePlaybackPercent(System.Convert.ToDouble(args.Value));
        }
        #endregion
        #endregion

            #region "game initializations and callbacks"
        /// <summary>
        /// Hooks input and the game loop to canvas canGame through the shared game info, and
        /// subscribes Tick to the loop. States are registered under ids 0, 1 and 2;
        /// stateManager_StateChanged compares against "2", so these ids must stay in step with it.
        /// </summary>
        public void GameInit()
        {
            PelvoMex.GameInfo.Get().HostCanvas = canGame;
            PelvoMex.GameInfo.Get().stateManager = stateManager;
            PelvoMex.Input.Get().Attach(PelvoMex.GameInfo.Get().HostCanvas, this);
            PelvoMex.GameLoop.Get().Attach(PelvoMex.GameInfo.Get().HostCanvas);
            PelvoMex.GameLoop.Get().Tick += new PelvoMex.GameLoop.TickDelegate(Tick);

            stateManager.Init();
            stateManager.AddState(new State_StartPage(0));
            stateManager.AddState(new State_InstructionsPage(1));
            State_Game gameState = new State_Game(2);
            // Lets the game state open popups by sending the same "show...Popup" values the
            // toolbars use.
            gameState.hostProxy += new CallbackDelegate(ProxyCalls_FromThirdParties);
            stateManager.AddState(gameState);
           
            stateManager.SwitchStates(0);
            stateManager.StateChanged += new CallbackDelegate(stateManager_StateChanged);
                        
            movieBar.progressBarChanged += new CallbackDelegate(movieBar_progressBarChanged);
            movieBar.volumeChanged += new CallbackDelegate(movieBar_volumeChanged);

            // References for the state class to use
            PelvoMex.GameInfo.Get().toolbarCenter = this.ctrToolBarCenter;
            // The states reach the three toolbars and this host only through these shared
            // references.
            PelvoMex.GameInfo.Get().toolbarLeft = this.ctrToolBar;
            PelvoMex.GameInfo.Get().toolbarRight = this.ctrToolBarRight;
            PelvoMex.GameInfo.Get().scrHostContainer = this;
        }

        /// <summary>
        /// On entry to the game state (id "2"), the toolbars are initialised, their icon clicks are
        /// routed to ToolBarIconPressed, and they are shown. A movieId in the query string then
        /// opens the public movie popup once. Any other state hides the toolbars.
        /// </summary>
        void stateManager_StateChanged(CallbackEventArgs args)
        {
            if (args.Value == "2")  // State game currently
            {
                ctrToolBar.initTemplate();
                ctrToolBar.toolbarIconClicked += new CallbackDelegate(ToolBarIconPressed);
                ctrToolBarCenter.initTemplate();
                ctrToolBarCenter.toolbarIconClicked += new CallbackDelegate(ToolBarIconPressed);
                ctrToolBarRight.initTemplate();
                ctrToolBarRight.toolbarIconClicked += new CallbackDelegate(ToolBarIconPressed);
                movieBar.toolbarIconClicked += new CallbackDelegate(ToolBarIconPressed);

                ctrToolBar.Visibility = Visibility.Visible;
                ctrToolBarRight.Visibility = Visibility.Visible;
                ctrToolBarCenter.Visibility = Visibility.Visible;

                // Now this from your friend's messenger
                // Try showing it
                try
                {
                    // showRequestedPublicMovie becomes true when the popup opens, so a later
                    // return to state 2 does not open it again.
                    if (showRequestedPublicMovie == false)
                    {
                        if (HtmlPage.Document.QueryString.ContainsKey("movieId"))
                        {
                            // The read-only mode and movieFromFriend are set whenever the key is
                            // present, even when its value is empty and no popup opens.
                            ctrToolBar.movieReadOnly();
                            movieFromFriend = true;
                            movieIdPublic = HtmlPage.Document.QueryString["movieId"];
                            if (movieIdPublic.Length > 0)
                            {
                                // Action and Value are both the popup name, and the movie id
                                // travels as Sender, which showLoadPublicMoviePopup casts back to
                                // a string.
                                CallbackEventArgs args2 = new CallbackEventArgs("showLoadPublicMoviePopup", "showLoadPublicMoviePopup", movieIdPublic);
                                ProxyCalls_FromThirdParties(args2);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }

            }
            else    // Other States
            {
                // The toolbars are only collapsed. Their click handlers stay attached.
                ctrToolBar.Visibility = Visibility.Collapsed;
                ctrToolBarRight.Visibility = Visibility.Collapsed;
                ctrToolBarCenter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on each game-loop tick: the state manager advances first, then the input singleton
        /// ticks.
        /// </summary>
        void Tick(TimeSpan deltaTime)
        {
            stateManager.Tick(deltaTime);
            PelvoMex.Input.Get().Tick();
        }

       

/// <summary>
/// Maps toolbar values to actions. "Choose..." popup requests become "show...Popup" values for
/// ProxyCalls_FromThirdParties. Playback commands also drive the music player when a song with a
/// URL is loaded. Editing tools are blocked for a friend's movie. Unmatched values go to the game
/// unchanged.
/// </summary>
void ToolBarIconPressed(CallbackEventArgs args)
{

    // The showLiveMessengerLoginPopup case does nothing, so the visible effect comes from the
    // toggle call. Passing the current isShowingLiveLogin hides the panel if it is shown and shows
    // it otherwise.
    if (args.Value == "ChooseMessengerLogin")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showLiveMessengerLoginPopup", args.Sender);
        ProxyCalls_FromThirdParties(newargs);
        hideShowMessengerSignIn(isShowingLiveLogin);
    }
    else if (args.Value == "ChooseInformation")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showInformationPopup", args.Sender);
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == "ChooseHelp")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showHelpPopup", args.Sender);
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == "showMsgSendMsgPopup")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, args.Value, args.Sender);
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == "ChooseTrash")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showTrashTrackPopup", args.Sender);
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == "showTrashTrackPopup")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, args.Value, args.Sender);
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == "ChooseSaveTrack")
    {
        // The checks run in this order: friend movie first, then a disabled store, then the normal
        // save popup.
        if (movieFromFriend)
        {
            CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showMovieReadOnlyPopup", args.Sender);
            ProxyCalls_FromThirdParties(newargs);
            ctrToolBar.movieReadOnly();
        }
        else if (isoStoreDisabled)
        {
            ProxyCalls_FromThirdParties(new CallbackEventArgs(args.Action, "showISOErrorPopup", args.Sender));
        }
        else
        {
            // The value must match the "shoSaveTrackPopup" case label exactly, or the switch
            // ignores it.
            CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "shoSaveTrackPopup", args.Sender);
            ProxyCalls_FromThirdParties(newargs);
        }
    }
    else if (args.Value == "showMsgSendMsgPopupFromReply")
    {
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showMsgSendMsgPopupFromReply", args.Sender);
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == "ChooseWatchMovie")
    {
        // Watching a movie restarts the song with the same call that ChoosePlay and the playMusic
        // callback use.
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            ctrMusicPlayer.initValues(currentSong, true);
        }
        // Play movie, or run
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseStopMovie")
    {
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            ctrMusicPlayer.stopMusic();
        }
        // Stop movie playback
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseStop")
    {
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            ctrMusicPlayer.stopMusic();
        }
        // Stop
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseMoviePause")
    {
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            // Pause keeps the media position. Forward and Reverse below both resume it with Play,
            // so the music plays forward in either direction.
            ctrMusicPlayer.meMusic.Pause();
        }
        // Pause
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseMovieForward")
    {
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            ctrMusicPlayer.meMusic.Play();
        }
        // Forward
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseMovieReverse")
    {
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            ctrMusicPlayer.meMusic.Play();
        }
        // Reverse
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChoosePlay")
    {
        if (currentSong != null && currentSong.Url.Length > 0)
        {
            ctrMusicPlayer.initValues(currentSong, true);
        }
        // Play movie, or run
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseMovie")
    {
        // Play movie, or run
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseLine")
    {
        // Line, eraser and pencil share this pattern: for a friend's movie they show the read-only
        // popup and re-apply read-only mode, otherwise the tool choice goes to the game.
        if (movieFromFriend)
        {
            CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showMovieReadOnlyPopup", args.Sender);
            ProxyCalls_FromThirdParties(newargs);
            ctrToolBar.movieReadOnly();
        }
        else
            ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChooseEraser")
    {
        if (movieFromFriend)
        {
            CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showMovieReadOnlyPopup", args.Sender);
            ProxyCalls_FromThirdParties(newargs);
            ctrToolBar.movieReadOnly();
        }
        else
            ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "ChoosePencil")
    {
        if (movieFromFriend)
        {
            CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showMovieReadOnlyPopup", args.Sender);
            ProxyCalls_FromThirdParties(newargs);
            ctrToolBar.movieReadOnly();
        }
        else
            ProxyCalls_ToGame(args.Value);
    }
    else
    {
        // Values not matched above go to the game as they are.
        ProxyCalls_ToGame(args.Value);
    }
}

/// <summary>
/// Hit testing is turned off so the dimmed toolbar ignores clicks. The same storyboard then
/// animates to the target value, here 0.3.
/// </summary>
public void forceToolbarFade()
{
    this.toolbarMain.IsHitTestVisible = false;
    this.fadeToolbarTarget.Value = 0.3;
    this.fadeToolbar.Begin();
}

/// <summary>
/// Reverses forceToolbarFade: clicks are accepted again and the same storyboard animates back to
/// full opacity 1.0.
/// </summary>
public void forceToolbarAppear()
{
    this.toolbarMain.IsHitTestVisible = true;
    this.fadeToolbarTarget.Value = 1.0;
    this.fadeToolbar.Begin();
}

/// <summary>
/// Casts the current state to State_Game. If the start page (0) or the instructions page (1) is
/// current, the cast throws InvalidCastException, so this may only be called while state 2 runs.
/// </summary>
private void ProxyCalls_ToGame(string value, params object[] args)
{
    ((State_Game)stateManager.currentStateObject).stub_CallGame(value, args);
}
        #endregion


        #region "Popup Response Logic"
/// <summary>
/// Dispatches popup and cloud requests by args.Value. Popup cases clear the old popup, set a new
/// child and set isPopupLoaded. The shared tail then subscribes callbackFromPopup and centres and
/// opens the popup. The Y values set in the cases are replaced by the centred value.
/// </summary>
private void ProxyCalls_FromThirdParties(CallbackEventArgs args)
{
    bool isPopupLoaded = false;
    // True when a case has already subscribed callbackFromPopup itself, so the tail must not
    // subscribe it a second time.
    bool showPopupClose = false;
    double DesiredWidth = 100;
    double DesiredHeight = 100;
    System.Windows.Point popupReferancePoint = new System.Windows.Point();
    switch (args.Value)
    {
        case "showLoadMusicPopup":
            cleanupPopup();
            isPopupLoaded = true;
            pop_LoadMusic pop_LoadMusic = new pop_LoadMusic();
            // currentSong may still be null when the music popup opens.
            pop_LoadMusic.initValues(currentSong);
            _popUp.Child = pop_LoadMusic;
            popupReferancePoint.Y = 300;
            break;
        case "showMsgSendMsgPopup":
            try
            {
                // The page script is asked to focus the recipient's conversation. A script failure
                // is shown in txtFeedback, and the popup still opens.
                HtmlPage.Window.Invoke("SLtoJS_PrepareConversation", ((Message)args.Sender).To); // Set the conversation focus
            }
            catch (Exception ex)
            {
                txtFeedback.Text = ex.Message;
            }

            cleanupPopup();
            isPopupLoaded = true;
            pop_MessengerSendMessage pop_MessengerSendMessage = new pop_MessengerSendMessage();
            pop_MessengerSendMessage.initValues((Message)args.Sender);
            _popUp.Child = pop_MessengerSendMessage;
            popupReferancePoint.Y = 300;
            break;
        case "showMsgSendMsgPopupFromReply":
            // Sender is split on "|". For "x|y", field 0 becomes the first Message argument and
            // field 1 the last. A string without "|" has no field 1 and throws
            // IndexOutOfRangeException.
            String[] arrSenderInfo = ((String)args.Sender).Split("|".ToCharArray());
            Message msgReply = new Message(arrSenderInfo[0], "", loggedInUID, "", "", "", arrSenderInfo[1]);
            try
            {
                HtmlPage.Window.Invoke("SLtoJS_PrepareConversation", msgReply.To); // Set the conversation focus
            }
            catch (Exception ex)
            {
                txtFeedback.Text = ex.Message;
            }

            cleanupPopup();
            isPopupLoaded = true;
            pop_MessengerSendMessage pop_MessengerSendMessage2 = new pop_MessengerSendMessage();
            pop_MessengerSendMessage2.initValues(msgReply);
            _popUp.Child = pop_MessengerSendMessage2;
            popupReferancePoint.Y = 300;
            break;
        case "shoSaveTrackPopup":
            cleanupPopup();
            isPopupLoaded = true;
            pop_SaveTrack pop_SaveTrack = new pop_SaveTrack();
            popupReferancePoint.Y = 300;

            // The list comes from the index file. If the index cannot be read, it has just been
            // deleted, and only the entries read before the error appear.
            Dictionary<string, Track> tracks = readPersistedFileList(LineRiderDataFile);
            pop_SaveTrack.lbTracks.Items.Clear();
            foreach (Track _track in tracks.Values)
            {
                uc_PersistedTrack ucPersistedTrack = new uc_PersistedTrack();
                ucPersistedTrack.initValues(_track);
                pop_SaveTrack.lbTracks.Items.Add(ucPersistedTrack);
            }
            _popUp.Child = pop_SaveTrack;
            break;
        // The showShareMoviePopup, showTrashMoviePopup and showLiveMessengerLoginPopup cases do
        // nothing. isPopupLoaded stays false, so the tail is skipped as well.
        case "showShareMoviePopup":
            break;
        // Chooses among three popups: a pending messenger-driven login opens choose-movie, a
        // logged-in service opens the share popup, and anything else opens the login popup with
        // the service status.
        case "showShareMovieLoginPopup":
            cleanupPopup();
            isPopupLoaded = true;
            if (attemptLoginFromMessenger == true)
            {
                // Cleared before the popup opens, so the redirect happens only once per
                // failed-login path.
                attemptLoginFromMessenger = false;
                _popUp.Child = new pop_ChooseMovie();
                ((IPopup)_popUp.Child).hostContainerCallback += new CallbackDelegate(callbackFromPopup);
                ((pop_ChooseMovie)_popUp.Child).initValues2();
                showPopupClose = true;
            }
            else
            {
                if (lrs != null && lrs.isLoggedIn)
                {
                    _popUp.Child = new pop_ShareMovie();
                    ((IPopup)_popUp.Child).hostContainerCallback += new CallbackDelegate(callbackFromPopup);
                    ((pop_ShareMovie)_popUp.Child).initValues();
                    showPopupClose = true;
                }
                else if (lrs != null && !lrs.isLoggedIn)
                {
                    // The integer status is cast to the enum, so the login popup receives the
                    // status name, for example "loginFailed".
                    _popUp.Child = new pop_ShareMovieLogin(((LineRiderServices.eStatus)lrs.Status).ToString(), false);
                }
                else
                    _popUp.Child = new pop_ShareMovieLogin(LineRiderServices.eStatus.initialized.ToString(), false);
            }
            popupReferancePoint.Y = 300;
            break;

        case "showISOErrorPopup":
            cleanupPopup();
            isPopupLoaded = true;
            _popUp.Child = new pop_IsolatedStorageFailed();
            popupReferancePoint.Y = 400;
            break;
        case "showTrashMoviePopup":
            break;
        case "showMovieReadOnlyPopup":
            cleanupPopup();
            isPopupLoaded = true;
            _popUp.Child = new pop_MovieReadOnly();
            popupReferancePoint.Y = 400;
            break;
        case "showTrashTrackPopup":
            cleanupPopup();
            isPopupLoaded = true;
            _popUp.Child = new pop_TrashTrack();
            popupReferancePoint.Y = 400;
            break;
        case "showLiveMessengerLoginPopup":
            break;
        case "showHelpPopup":
            // Entering help shows the help toolbar. Both close paths collapse it again.
            inHelpMode = true;
            ctrToolbarHelp.Visibility = Visibility.Visible;
            cleanupPopup();
            isPopupLoaded = true;
            _popUp.Child = new pop_Help();
            popupReferancePoint.Y = 300;
            break;
        case "showInformationPopup":
            cleanupPopup();
            isPopupLoaded = true;
            _popUp.Child = new pop_Information();
            popupReferancePoint.Y = 300;
            break;
        // Sender is a string array {data, key}. The data length is checked against free space.
        // Without enough space and with the save popup open, an error asking for length + 524288
        // is shown and the method returns. Without the popup, a quota increase of that size is
        // tried first. For example, 10000 characters gives 534288.
        case "persistTrack":
            string[] args2 = (string[])args.Sender;
            string persistThis = args2[0];
            string persistKey = args2[1];
            try
            {
                // The sized check opens the store without its own catch, so a storage failure
                // lands in the catch below.
                isoStoreIsEnough = isISOStoreEnough(persistThis.Length);
                if (!isoStoreIsEnough)
                {
                    if (_popUp.Child != null && _popUp.Child is pop_SaveTrack)
                    {
                        ((pop_SaveTrack)_popUp.Child).updateWithSpaceError("There is not enough space available..", (persistThis.Length + spaceNeeded));
                        // This return skips the tail, leaving the save popup open with its error
                        // shown.
                        return;
                    }
                    // Without the save popup, the quota increase is attempted, and the track is
                    // written once it is granted.
                    isoStoreIsEnough = IncreaseQuota((persistThis.Length + spaceNeeded));
                    if (isoStoreIsEnough) persistData(persistThis, persistKey, LineRiderDataFile);
                }
                else
                {
                    persistData(persistThis, persistKey, LineRiderDataFile);
                }
            }
            catch (Exception ex)
            {
                // The track was not written: the storage-failed popup takes the save popup's place.
                if (_popUp.Child != null) ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
                // The error popup case calls cleanupPopup itself before showing its own child.
                ProxyCalls_FromThirdParties(new CallbackEventArgs(args.Action, "showISOErrorPopup", null));
                return;
            }
            // Unless an early return above was taken, the popup is detached and closed after the
            // save.
            if (_popUp != null)
            {
                // After a successful write, the save popup's subscription is removed before the
                // child is cleared. cleanupPopup would otherwise leave a null Child, and the cast
                // would fail.
                if (_popUp.Child != null)
                {
                    ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
                    cleanupPopup();
                }
            }
            break;
        // Unlike the closePopup branch in callbackFromPopup, this path does not turn off the
        // game's help mode.
        case "closePopup":
            if (_popUp != null)
            {
                if (_popUp.Child != null)
                {
                    ctrToolbarHelp.Visibility = Visibility.Collapsed;
                    ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
                    cleanupPopup();
                }
            }
            break;
        // Reached after callbackFromPopup has already cleaned up, so this case does not call
        // cleanupPopup. The arguments are kept in persistedArgsFromChooseMovie. When no login
        // exists, attemptLoginFromMessenger makes the later authenticated status reopen
        // choose-movie.
        case "showChooseMoviePopup":
            Message m = ((Message)args.Sender);
            isPopupLoaded = true;
            if (lrs != null && lrs.isLoggedIn)
            {
                persistedArgsFromChooseMovie = args;
                _popUp.Child = new pop_ChooseMovie();
                ((IPopup)_popUp.Child).hostContainerCallback += new CallbackDelegate(callbackFromPopup);
                ((pop_ChooseMovie)_popUp.Child).initValues();
                showPopupClose = true;
            }
            else if (lrs != null && !lrs.isLoggedIn)
            {
                persistedArgsFromChooseMovie = args;
                attemptLoginFromMessenger = true;
                _popUp.Child = new pop_ShareMovieLogin(((LineRiderServices.eStatus)lrs.Status).ToString(), true);
            }
            else
            {
                if (args != null)
                    persistedArgsFromChooseMovie = args;
                attemptLoginFromMessenger = true;
                _popUp.Child = new pop_ShareMovieLogin(LineRiderServices.eStatus.initialized.ToString(), true);
            }
            popupReferancePoint.Y = 300;
            break;
        // Sender is a string array whose first entry, the title, becomes the track's Data. The
        // track must already have been set by CloudRequestToSaveTrack. Completion arrives as
        // uploadingCompleted in lrs_stateChanged, which refreshes the movie list.
        case "CloudSaveTrack":
            if (currentUser != null)
            {
                String[] sendStrings = (String[])args.Sender;
                string track_title = sendStrings[0];

                currentTrack.Author = currentUser.UniqueId;
                currentTrack.Data = track_title;
                currentMovie.song = currentSong;
                currentMovie.track = currentTrack;

                lrs.Upload(currentMovie);
            }
            break;
        // Sets showRequestedPublicMovie, which prevents a reopen on state changes and allows the
        // public-account login in CloudLoadTrack.
        case "showLoadPublicMoviePopup":
            cleanupPopup();
            isPopupLoaded = true;
            pop_LoadPublicMovie pop_LoadPublicMovie = new pop_LoadPublicMovie();
            pop_LoadPublicMovie.movieID = (string)args.Sender;
            popupReferancePoint.Y = 300;
            _popUp.Child = pop_LoadPublicMovie;
            showRequestedPublicMovie = true;
            break;
    }

    // Centring uses half the spare space. A host 800 wide with a popup 400 wide gives (800 - 400)
    // / 2 = 200. A popup wider than the host gives a negative value, and Math.Abs turns it
    // positive: a host of 300 gives -50, so the offset is 50.
    if (isPopupLoaded == true)
    {
        if (showPopupClose == false)
        {
            ((IPopup)_popUp.Child).hostContainerCallback += new CallbackDelegate(callbackFromPopup);
        }
        DesiredWidth = (Application.Current.Host.Content.ActualWidth - ((FrameworkElement)_popUp.Child).Width) / 2;
        popupReferancePoint.X = DesiredWidth;

        DesiredHeight = (Application.Current.Host.Content.ActualHeight - ((FrameworkElement)_popUp.Child).Height) / 2;
        popupReferancePoint.Y = DesiredHeight;

        _popUp.VerticalOffset = Math.Abs(popupReferancePoint.Y);
        _popUp.HorizontalOffset = Math.Abs(popupReferancePoint.X);
        _popUp.IsOpen = isPopupLoaded;

        // The modal layer is shown behind the popup. cleanupPopup hides it again.
        modalLayer.Visibility = Visibility.Visible;
    }
}

/// <summary>
/// Handles the actions that open popups report. Branches that close the popup remove this handler
/// before cleanupPopup, because cleanupPopup sets Child to null and the IPopup cast would then
/// throw. Branches such as playMusic, stopMusic, saveTrack and the cloud list requests leave the
/// popup open.
/// </summary>
private void callbackFromPopup(CallbackEventArgs args)
{
    if (args.Value == "closePopup")
    {
        ctrToolbarHelp.Visibility = Visibility.Collapsed;
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
        // Closing also turns off the game's help mode when the shared help flag is set.
        if (Globals.Get().bHelpMode) ProxyCalls_ToGame("HelpModeOff");
    }
    else if (args.Value == "sendMessengerMessageError")
    {
        if (args.Sender != null)
            txtFeedback.Text = (string)args.Sender;
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
    }
    else if (args.Value == "sendMessengerMessage")
    {
        try
        {
            // With a movie attached, msg_track is appended to the text. For a name "Loop", an id
            // "42" and a hook H, this gives "[Loop] - H?movieId=42" at the end of the share line.
            // The whole text is then HTML-encoded for the page.
            Message MessageIN = (Message)args.Sender;
            MessageIN.LoggedInAsUID = loggedInUID;
            if (MessageIN.MovieToShareFileID.Length > 0)
            {
                // The movie link text is formatted and appended to the user's text, then
                // HTML-encoded before it is passed to the page.
                HtmlPage.Window.Invoke("SLtoJS_AddMessage", MessageIN.To, HttpUtility.HtmlEncode(MessageIN.Content + string.Format(msg_track, MessageIN.MovieToShareName, MessageIN.MovieToShareFileID, LineriderResources.MessengerMovieHook) ));
            }
            else
            {
                HtmlPage.Window.Invoke("SLtoJS_AddMessage", MessageIN.To, HttpUtility.HtmlEncode(MessageIN.Content));
            }
            // The message is also listed in the right toolbar. Any failure is shown in
            // txtFeedback, and the popup closes in both cases.
            ctrToolBarRight.AddMessage(MessageIN);
        }
        catch (Exception ex)
        {
            txtFeedback.Text = ex.Message;
        }
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
    }
    else if (args.Value == "loadMusic")
    {
        // loadMusic stores the song and closes the popup. playMusic below starts it but leaves the
        // popup open.
        currentSong = (Song)args.Sender;
        ctrMusicPlayer.initValues(currentSong, false);
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
    }
    else if (args.Value == "playMusic")
    {
        currentSong = (Song)args.Sender;
        ctrMusicPlayer.initValues(currentSong, true);
    }
    else if (args.Value == "loadTrackFromFlash")
    {
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
        // The popup is closed before the track data is handed to the game.
        ProxyCalls_ToGame(args.Value, (LineRiderSL.LRTrackData)args.Sender);
    }
    else if (args.Value == "stopMusic")
    {
        ctrMusicPlayer.stopMusic();
    }
    else if (args.Value == "saveTrack")
    {
        // The popup's string is passed to the game, which stays in charge of the save.
        ProxyCalls_ToGame(args.Value, (String)args.Sender);
    }
    else if (args.Value == "CloudLogin")
    {
        // The first login builds the service with this user and subscribes to its status events
        // once. Later logins reuse that service.
        currentUser = (ElreNexUser)args.Sender;
        if (lrs == null)
        {
            lrs = new LineRiderServices(currentUser, null);
            lrs.stateChanged += new CallbackDelegate(lrs_stateChanged);
        }
        // A login is started only from the initialized, loggedIn or loginFailed state, so a login
        // already in progress is not restarted.
        if (lrs.Status == (int)LineRiderServices.eStatus.initialized || lrs.Status == (int)LineRiderServices.eStatus.loggedIn || lrs.Status == (int)LineRiderServices.eStatus.loginFailed)
        {
            // The newest credentials are copied onto the service user on every attempt, so a retry
            // after loginFailed uses what was typed last.
            lrs.currentUser.userID = currentUser.userID;
            lrs.currentUser.password = currentUser.password;
            lrs.Login();
        }
    }
    else if (args.Value == "CloudLoadTracks")
    {
        // These three requests need lrs, so a CloudLogin must come first. Their results arrive as
        // completed statuses in lrs_stateChanged.
        lrs.TrackList();
    }
    else if (args.Value == "CloudLoadTracksForChooseScreen")
    {
        lrs.TrackListChoose();
    }
    else if (args.Value == "CloudLoadTracksForChooseScreen2")
    {
        lrs.TrackListChoose2();
    }
    else if (args.Value == "CloudRequestToSaveTrack")
    {
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
        // The chosen track is stored for the later CloudSaveTrack, and the game receives its name.
        currentTrack = ((Track)args.Sender);
        ProxyCalls_ToGame(args.Value, currentTrack.Name);
    }
    else if (args.Value == "CloudLoadTrack")
    {
        // A signed-in user downloads the given file id. Without a user, during a public movie
        // request with no service yet, a service is built with an account read from the resource
        // class and logged in with true. That branch does not use the file id, because
        // authenticatedPublic later downloads movieIdPublic.
        if (currentUser != null)
        {
            string fileID = (string)args.Sender;
            lrs.Download(fileID);
        }
        else if (showRequestedPublicMovie == true)
        {
            if (lrs == null)
            {
                ElreNexUser lrsAccount = new ElreNexUser();
                lrsAccount.userID = LineriderResources.SandwichAlgo;
                lrsAccount.password = LineriderResources.SandwichKey;
                lrs = new LineRiderServices(null, lrsAccount);
                lrs.stateChanged += new CallbackDelegate(lrs_stateChanged);
                lrs.Login(true);
            }
        }
    }
    else if (args.Value == "CloudDeleteTrack")
    {
        if (currentUser != null)
        {
            String fileID = (string)args.Sender;
            lrs.Delete(fileID);
        }
    }
    else if (args.Value == "DoTrash")
    {
        // Trashing ends friend-movie mode, so the editing tools work again.
        movieFromFriend = false;
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
        ProxyCalls_ToGame(args.Value);
    }
    else if (args.Value == "loadTrackFromPersist")
    {
        // The current child must be the save popup. The selected entry's data file is read whole
        // and sent to the game, and the popup stays open. With nothing selected, nothing happens.
        pop_SaveTrack pop = (pop_SaveTrack)_popUp.Child;
        if (pop.lbTracks.SelectedItem != null)
        {
            string trackFile = ((uc_PersistedTrack)pop.lbTracks.SelectedItem).trackInfo.FileName;
            ProxyCalls_ToGame(args.Value, readPersistedData(trackFile));
        }
    }
    else if (args.Value == "deleteTrackFromPersist")
    {
        // The data file and its index line are removed, then the popup closes. With nothing
        // selected, it stays open.
        pop_SaveTrack pop = (pop_SaveTrack)_popUp.Child;
        if (pop.lbTracks.SelectedItem != null)
        {
            string trackFile = ((uc_PersistedTrack)pop.lbTracks.SelectedItem).trackInfo.FileName;
            deletePersistedData(trackFile);
            ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
            cleanupPopup();
        }
    }
    else if (args.Value == "showChooseMoviePopup")
    {
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        // The current popup is closed, then the same arguments go to ProxyCalls_FromThirdParties.
        // These arguments replace persistedArgsFromChooseMovie.
        cleanupPopup();
        ProxyCalls_FromThirdParties(args);
    }
    else if (args.Value == "movieChosenToShareWithMSN")
    {
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        cleanupPopup();
        // Sender has the form "name^id". "Loop^42" sets the movie name to "Loop" and the file id
        // to "42". Any other field count leaves the stored Message unchanged before the
        // send-message popup reopens.
        CallbackEventArgs storedArgs = persistedArgsFromChooseMovie;
        if (storedArgs != null)
        {
            Message senderMessage = ((Message)storedArgs.Sender);
            string[] strs = ((string)args.Sender).Split("^".ToCharArray());
            if (strs != null && strs.Length == 2)
            {
                senderMessage.MovieToShareName = strs[0];
                senderMessage.MovieToShareFileID = strs[1];
            }
            CallbackEventArgs newArgs = new CallbackEventArgs(storedArgs.Action, "showMsgSendMsgPopup", senderMessage);
            ProxyCalls_FromThirdParties(newArgs);
        }
        else
        {
            CallbackEventArgs newArgs = new CallbackEventArgs(null, "showMsgSendMsgPopup", null);
            ProxyCalls_FromThirdParties(newArgs);
        }
    }
    else if (args.Value == "movieNotChosenToShareWithMSN")
    {
        // Exceptions here, such as the one raised when no popup child is present, are dropped.
        try
        {
            ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
            cleanupPopup();
        }
        catch (Exception ex)
        {

        }
    }
}

/// <summary>
/// Does nothing when no child is set, so repeated calls are harmless. Otherwise it clears and
/// closes the popup, hides the modal layer and refreshes the left toolbar. Callers remove their
/// callbackFromPopup subscription before calling it.
/// </summary>
private void cleanupPopup()
{
    if (_popUp.Child != null)
    {
        _popUp.Child = null;
        _popUp.IsOpen = false;
        modalLayer.Visibility = Visibility.Collapsed;

        ctrToolBar.refreshToolbar();
    }
}
        #endregion


        #region "LRS (CLOUD) Callbacks"
/// <summary>
/// Status names are compared with the enum names as strings. Each status, matched or not, ends by
/// writing its name into txtFeedback.
/// </summary>
private void lrs_stateChanged(CallbackEventArgs args)
{
    if (args.Value == LineRiderServices.eStatus.authenticated.ToString())
    {
        // Close popup
        CallbackEventArgs newargs = new CallbackEventArgs(args.Action, "showShareMovieLoginPopup", null);
        // After authentication, showShareMovieLoginPopup picks choose-movie, share or login from
        // the flags at that moment.
        ProxyCalls_FromThirdParties(newargs);
    }
    else if (args.Value == LineRiderServices.eStatus.authenticatedPublic.ToString())
    {
        // The public login exists only to fetch the movie id taken from the query string.
        lrs.DownloadPublic(movieIdPublic);
    }
    else if (args.Value == LineRiderServices.eStatus.authenticating.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.deleting.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.deletingCompleted.ToString())
    {
        populateCloudMovies((string)args.Sender);
    }
    else if (args.Value == LineRiderServices.eStatus.downloading.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.downloadingCompleted.ToString())
    {
        // The downloaded text goes to the game under the same value used for tracks loaded from
        // isolated storage.
        ProxyCalls_ToGame("loadTrackFromPersist", (string)args.Sender);   // Call the game to download this track with MakeTrackListEntry
    }
    else if (args.Value == LineRiderServices.eStatus.downloadingPublicCompleted.ToString())
    {
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        // The public download is finished, so the popup closes and the service and user are
        // dropped. A later CloudLogin then builds a new service.
        cleanupPopup();
        lrs = null;
        currentUser = null;

        if (args != null && args.Sender != null)
        {
            ProxyCalls_ToGame("loadTrackFromPersist", (string)args.Sender);   // Call the game to download this track with MakeTrackListEntry
        }

    }
    else if (args.Value == LineRiderServices.eStatus.downloadingPublicError.ToString())
    {
        ((IPopup)_popUp.Child).hostContainerCallback -= new CallbackDelegate(callbackFromPopup);
        // A failed public download resets the same state but loads nothing.
        cleanupPopup();
        lrs = null;
        currentUser = null;
    }
    else if (args.Value == LineRiderServices.eStatus.initialized.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.loggedIn.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.loggingIn.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.loginFailed.ToString())
    {
        // The flag is cleared so later share requests open the login popup. An open login popup is
        // told that the login failed.
        lrs.isLoggedIn = false;

        if (_popUp != null && _popUp.Child != null)
        {
            if (_popUp.Child is pop_ShareMovieLogin)
            {
                ((pop_ShareMovieLogin)_popUp.Child).LogInFailed();
            }
        }
    }
    else if (args.Value == LineRiderServices.eStatus.ready.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.retrievingTrackList.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.retrievingTracklistCompleted.ToString())
    {
        // A full track list fills the list box with every movie. The choose variants below keep
        // only public ones.
        populateCloudMovies((string)args.Sender);
    }
    else if (args.Value == LineRiderServices.eStatus.retrievingTrackListChoose.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.retrievingTracklistChooseCompleted.ToString())
    {
        populateCloudMovies((string)args.Sender, true);
    }
    else if (args.Value == LineRiderServices.eStatus.retrievingTracklistChoose2Completed.ToString())
    {
        populateCloudMovies((string)args.Sender, true);
    }
    else if (args.Value == LineRiderServices.eStatus.uploading.ToString())
    {
    }
    else if (args.Value == LineRiderServices.eStatus.uploadingCompleted.ToString())
    {
        // After an upload, the returned list refreshes the popup's movies.
        populateCloudMovies((string)args.Sender);
    }
    else if (args.Value == LineRiderServices.eStatus.loginAgain.ToString())
    {
        // The service is marked logged out, so the next share request shows the login popup again.
        lrs.isLoggedIn = false;
    }

    txtFeedback.Text = args.Value;
}

// Populates the pop_ShareMovie's "My Movies"
private void populateCloudMovies(string tracks)
{
    // The default shows all movies, public or not.
    populateCloudMovies(tracks, false);
}

/// <summary>
/// Expects a count line followed by groups of six lines: id, hash, MD5, size, persist size and a
/// public flag. The loop runs on lines rather than on the count, and a trailing incomplete group is
/// dropped. The child must be pop_ShareMovie or pop_ChooseMovie, or lbMyMovies stays null and Items
/// throws.
/// </summary>
private void populateCloudMovies(string tracks, bool justPublic)
{
    if (_popUp != null && _popUp.Child != null)
    {
        StringReader reader = new StringReader(tracks);
        string line = null;
        int count = 0;
        int numColumns = 6;
        int currentColumn = 1;
        int numTracks = 0;
        string tempid = "";
        string tempHash = "";
        string tempMD5 = "";
        string tempSIZE = "";
        string tempPersist = "";
        string tempIsPublic = "";
        ListBox lbMyMovies = null;
        if (_popUp.Child is pop_ShareMovie)
        {
            lbMyMovies = ((pop_ShareMovie)_popUp.Child).lbMovies;
        }
        else if (_popUp.Child is pop_ChooseMovie)
        {
            lbMyMovies = ((pop_ChooseMovie)_popUp.Child).lbMovies;
        }

        // Clearing first means each new result replaces the list instead of adding to it.
        lbMyMovies.Items.Clear();
        while ((line = reader.ReadLine()) != null)
        {
            if (count == 0)
            {
                // The first line must be numeric, or Convert.ToInt32 throws.
                numTracks = Convert.ToInt32(line);
            }
            else
            {
                switch (currentColumn)
                {
                    case 1:
                        tempid = line;
                        break;
                    case 2:
                        tempHash = line;
                        break;
                    case 3:
                        tempMD5 = line;
                        break;
                    case 4:
                        tempSIZE = line;
                        break;
                    case 5:
                        tempPersist = line;
                        break;
                    case 6:
                        tempIsPublic = line;
                        break;
                }

                // A group is complete once its sixth line has been read. The column then resets to
                // 1 for the next movie.
                if (currentColumn == numColumns)
                {
                    currentColumn = 1;
                    TextBlock temp = new TextBlock();
                    // The fifth column (persist size) is divided by 8 and then by 1000 before it is shown as
                    // "kb". For example, 16000 gives 16000/8/1000 = 2, so the label reads "id
                    // (2kb)".
                    temp.Text = tempid + " (" + Convert.ToDouble(tempPersist)/8/1000 + "kb)";
                    // The hash is carried in Tag so the popup can identify the chosen movie.
                    temp.Tag = tempHash;
                    if (justPublic)
                    {
                        // Only the exact value "Y" counts as public in choose mode.
                        if (tempIsPublic == "Y")
                            lbMyMovies.Items.Add(temp);
                    }
                    else
                    {
                        lbMyMovies.Items.Add(temp);
                    }
                }
                else
                {
                    currentColumn++;
                }
            }
            count++;
        }
        reader.Close();
        lbMyMovies = null;
    }
}
        #endregion


        #region "Messenger related"
/// <summary>
/// Shows or hides the page's HTML sign-in panel over the plugin, together with the modal layer. The
/// panel is centred on an assumed width of 400: a host 1000 wide gives left 300px, and the close
/// button sits 325px further right, at 625px.
/// </summary>
private void hideShowMessengerSignIn(bool hidden)
{
    if (hidden)
        modalLayer.Visibility = Visibility.Collapsed;
    else
        modalLayer.Visibility = Visibility.Visible;

    this.signInPanel.SetStyleAttribute("display", ((hidden == true) ? "none" : ""));
    this.signInPanel.SetStyleAttribute("left", ((Application.Current.Host.Content.ActualWidth - 400) / 2).ToString() + "px");
    this.signInPanel.SetStyleAttribute("top", "200px");
    // Recording the new state here is what lets callers toggle by passing isShowingLiveLogin back
    // in.
    isShowingLiveLogin = !hidden;

    this.signInClose.SetStyleAttribute("display", ((hidden == true) ? "none" : ""));
    this.signInClose.SetStyleAttribute("left", (((Application.Current.Host.Content.ActualWidth - 400) / 2) + 325).ToString() + "px");
    this.signInClose.SetStyleAttribute("top", "215px");
}


/// <summary>
/// Called by page script through the SLObj registration. Action names select the handling, and msg
/// carries "|"-separated fields where needed. Actions not listed are ignored.
/// </summary>
[ScriptableMember]
public void MessengerCallback(string action, string msg)
{
    string[] temp = null;
    switch (action)
    {
        case "updateContact":
            ctrToolBarRight.UpdateContact(msg);
            break;

        case "addContact":
            ctrToolBarRight.AddContact(msg);
            break;

        case "NewConversation":
            txtFeedback.Text = action + " | " + msg;
            break;

        case "AddMessage":
            temp = msg.Split("|".ToCharArray());
            // For "a|b|c", field 0 becomes the last Message argument and fields 1 and 2 the second
            // and third. Fewer than three fields throw IndexOutOfRangeException here.
            Message m = new Message("", temp[1], temp[2], "", "", "", temp[0]);
            ctrToolBarRight.AddMessage(m);
            // Sound id 1 is registered in InitSoundEffects as sound35.mp3.
            soundSystem.Play(1);
            break;

        case "SignInSucceeded":
            temp = msg.Split("|".ToCharArray());
            // A successful sign-in hides the panel and closes any popup, then records the first
            // field as loggedInUID.
            hideShowMessengerSignIn(true);
            cleanupPopup();
            ctrToolBarRight.successfullyLoggedIn(temp[0]);
            isLoggedIntoMessenger = true;
            loggedInUID = temp[0];
            soundSystem.Play(1);
            break;

        case "SignInFailed":
            hideShowMessengerSignIn(true);
            cleanupPopup();
            ctrToolBarRight.failedLogIn();
            isLoggedIntoMessenger = false;
            loggedInUID = "";
            break;

        case "ConversationPropertyChanged":
            txtFeedback.Text = action + " | " + msg;
            break;

        case "MessageFailed":
            txtFeedback.Text = action + " | " + msg;
            break;

        case "SignedOut":
            hideShowMessengerSignIn(true);
            cleanupPopup();
            ctrToolBarRight.logOut();
            isLoggedIntoMessenger = false;
            loggedInUID = "";
            txtFeedback.Text = action + " | " + msg;
            break;

        case "LoggedInUserPropertyChanged":
            txtFeedback.Text = action + " | " + msg;
            break;

        case "CloseMessengerLogin":
            // Passing the current shown state toggles the panel, so a shown panel is hidden.
            hideShowMessengerSignIn(isShowingLiveLogin);
            break;

        case "PresenceExtentionAdded":
            txtFeedback.Text = "presence changed for messenger login!";
            break;
    }
}
        #endregion


        #region "SoundEffects Related"
        /// <summary>
        /// Builds five named media elements, sound35 to sound39, and registers them under ids 1 to
        /// 5 in that order. Callers play them by these ids.
        /// </summary>
        void InitSoundEffects()
        {
            soundSystem = new linerider.Silverlight.SoundSystem.SoundEffects(this.canSoundSystemPlaceholder);

            MediaElement meTemp1 = new MediaElement();
            meTemp1.SetValue(MediaElement.NameProperty, "sound35");
            meTemp1.Source = new Uri("/Assets/sounds/sound35.mp3", UriKind.Relative);
            meTemp1.BufferingTime = new TimeSpan(0, 0, 0);

            MediaElement meTemp2 = new MediaElement();
            meTemp2.SetValue(MediaElement.NameProperty, "sound36");
            meTemp2.Source = new Uri("/Assets/sounds/sound36.mp3", UriKind.Relative);
            meTemp2.BufferingTime = new TimeSpan(0, 0, 0);

            MediaElement meTemp3 = new MediaElement();
            meTemp3.SetValue(MediaElement.NameProperty, "sound37");
            meTemp3.Source = new Uri("/Assets/sounds/sound37.mp3", UriKind.Relative);
            meTemp3.BufferingTime = new TimeSpan(0, 0, 0);

            MediaElement meTemp4 = new MediaElement();
            meTemp4.SetValue(MediaElement.NameProperty, "sound38");
            meTemp4.Source = new Uri("/Assets/sounds/sound38.mp3", UriKind.Relative);
            meTemp4.BufferingTime = new TimeSpan(0, 0, 0);

            MediaElement meTemp5 = new MediaElement();
            meTemp5.SetValue(MediaElement.NameProperty, "sound39");
            meTemp5.Source = new Uri("/Assets/sounds/sound39.mp3", UriKind.Relative);
            meTemp5.BufferingTime = new TimeSpan(0, 0, 0);

            soundSystem.Add(1, meTemp1);
            soundSystem.Add(2, meTemp2);
            soundSystem.Add(3, meTemp3);
            soundSystem.Add(4, meTemp4);
            soundSystem.Add(5, meTemp5);
        }
        #endregion


        #region "File Access"
        /// <summary>
        /// Calls persistTest first. Empty data writes nothing. An existing entry with the same key
        /// is removed, both its file and its index line. The data then goes to a new GUID-named
        /// ".track" file as one UTF-8 line, and "key|file" is appended to the index, for example
        /// "Hill|&lt;guid&gt;.track".
        /// </summary>
        private void persistData(string persistThis, string persistKey, string file)
        {
            persistTest();    // Make sure there is enough room to call persist
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (persistThis.Length > 0)
                {
                    // A track saved again under its name replaces the earlier one.
                    Track earlier;
                    // The old entry is deleted before the append because deletePersistedData
                    // rewrites the whole index. The new line is then added to the rewritten file.
                    if (readPersistedFileList(file).TryGetValue(persistKey, out earlier)) deletePersistedData(earlier.FileName);
                    string dataFile = Guid.NewGuid().ToString() + ".track";
                    if (isf.FileExists(dataFile)) isf.DeleteFile(dataFile);
                    // Append mode on a name that does not exist creates the file and writes from
                    // its start.
                    using (IsolatedStorageFileStream isfStreamT = new IsolatedStorageFileStream(dataFile, FileMode.Append, FileAccess.Write, isf))
                    {
                        using (StreamWriter writerT = new StreamWriter(isfStreamT, Encoding.UTF8))
                        {
                            writerT.WriteLine(persistThis);
                            writerT.Flush();
                            writerT.Close();
                        }
                        isfStreamT.Close();
                    }

                    using (IsolatedStorageFileStream isfStream = new IsolatedStorageFileStream(file, FileMode.Append, FileAccess.Write, isf))
                    {
                        using (StreamWriter writer = new StreamWriter(isfStream, Encoding.UTF8))
                        {
                            writer.WriteLine(persistKey + "|" + dataFile);
                            writer.Flush();
                            writer.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a 512 KB quota increase while isoStoreIsEnough is false, and stores the answer
        /// in that flag. persistData goes on to write whatever the result.
        /// </summary>
        private void persistTest()
        {
            if (!isoStoreIsEnough)
            {
                isoStoreIsEnough = IncreaseQuota(spaceNeeded);
                if (!isoStoreIsEnough) return;
            }
        }

        /// <summary>
        /// Reads the "name|file" index into a dictionary keyed by name. A missing index is created
        /// empty and gives an empty result. When reading fails, the entries read before the error
        /// are still returned after the file is deleted.
        /// </summary>
        private Dictionary<string, Track> readPersistedFileList(string file)
        {
            Dictionary<string, Track> Tracks = new Dictionary<string, Track>();
            bool errorOccurredWhilstReading = false;
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream isfStream = new IsolatedStorageFileStream(file, FileMode.OpenOrCreate, isf))
                {
                    Dictionary<string, string> temp = new Dictionary<string, string>();
                    string line = "";
                    using (StreamReader reader = new StreamReader(isfStream, Encoding.UTF8))
                    {
                        try
                        {
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Each index line has the form "name|file". The name is the
                                // dictionary key and the display text. The file is the isolated
                                // storage file that holds the track data.
                                // The name may hold '|' itself; the file follows the last one.
                                string[] pipe = { line.Substring(0, line.LastIndexOf('|')), line.Substring(line.LastIndexOf('|') + 1) };
                                Track tempTrack = new Track();
                                tempTrack.Data = "";
                                tempTrack.Name = pipe[0];
                                tempTrack.Author = "";
                                tempTrack.Description = pipe[0];
                                tempTrack.FileName = pipe[1];

                                // If two lines share a name, Add throws. The same happens when a
                                // line has no "|" and Substring throws. Both cases land in the
                                // catch, and the whole index file is then deleted.
                                Tracks.Add(pipe[0], tempTrack);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Possibly corrupt file?
                            errorOccurredWhilstReading = true;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }

                // The reader and stream have already been disposed at this point, so the file is
                // no longer open when it is deleted.
                if (errorOccurredWhilstReading == true)
                {
                    // We need to wipe this file in order to fix the corruption
                    isf.DeleteFile(file);
                }
            }
            return Tracks;
        }

        /// <summary>
        /// Returns the whole file, including the newline that WriteLine appended when it was saved.
        /// A missing file is created empty and gives "".
        /// </summary>
        private string readPersistedData(string file)
        {
            string lineData = "";
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream isfStream = new IsolatedStorageFileStream(file, FileMode.OpenOrCreate, isf))
                {
                    using (StreamReader reader = new StreamReader(isfStream, Encoding.UTF8))
                    {
                        lineData = reader.ReadToEnd();
                    }
                    isfStream.Close();
                }
            }
            return lineData;
        }

        /// <summary>
        /// Works in three phases: the data file is deleted if present, the index is read keeping
        /// every line whose file differs, and the index is deleted and written again from the kept
        /// entries. There is no catch here, so a line without "|" or a repeated name throws to the
        /// caller.
        /// </summary>
        private Dictionary<string, Track> deletePersistedData(string file)
        {
            Dictionary<string, Track> result = new Dictionary<string, Track>();
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(file)) isf.DeleteFile(file);
            }
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream isfStream = new IsolatedStorageFileStream(LineRiderDataFile, FileMode.OpenOrCreate, isf))
                {
                    string line = "";
                    using (StreamReader reader = new StreamReader(isfStream, Encoding.UTF8))
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] pipe = { line.Substring(0, line.LastIndexOf('|')), line.Substring(line.LastIndexOf('|') + 1) };
                            // Entries are matched by their file name, not by their display name.
                            if (file != pipe[1])
                            {
                                Track tempTrack = new Track();
                                tempTrack.Data = "";
                                tempTrack.Name = pipe[0];
                                tempTrack.Author = "";
                                tempTrack.Description = pipe[0];
                                tempTrack.FileName = pipe[1];

                                result.Add(pipe[0], tempTrack);
                            }
                        }
                    }
                    isfStream.Close();
                }
            }
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Delete this first, then save out
                isf.DeleteFile(LineRiderDataFile);

                using (IsolatedStorageFileStream isfStream = new IsolatedStorageFileStream(LineRiderDataFile, FileMode.OpenOrCreate, FileAccess.Write, isf))
                {
                    using (StreamWriter writer = new StreamWriter(isfStream, Encoding.UTF8))
                    {
                        foreach (Track ft in result.Values)
                        {
                            writer.WriteLine(ft.Name + "|" + ft.FileName);
                        }
                        writer.Flush();
                        writer.Close();
                    }
                }
            }

            // The returned dictionary holds the remaining entries, in the same form
            // readPersistedFileList gives.
            return result;
        }
        #endregion

        #region "ISO Store"
        // Ensure we are good to store: true is good / false is bad
        private bool isISOStoreEnough()
        {
            // Runs once at load. Free space below 524288 bytes gives false, and a store that
            // cannot be opened also sets isoStoreDisabled.
            bool result = false;
            try
            {
                IsolatedStorageFile s = IsolatedStorageFile.GetUserStoreForApplication();
                using (s)
                {
                    if (s.AvailableFreeSpace < spaceNeeded)
                    {
                        result = false;
                    }
                    else result = true;
                }
            }
            catch (Exception ex)
            {
                isoStoreDisabled = true;
                result = false;
            }
            return result;
        }

        private bool isISOStoreEnough(long testSize)
        {
            // Compares free space with the given size. Unlike the parameterless overload, it has
            // no catch, so storage failures reach the caller.
            bool result = false;
            IsolatedStorageFile s = IsolatedStorageFile.GetUserStoreForApplication();
            using (s)
            {
                if (s.AvailableFreeSpace < testSize)
                {
                    result = false;
                }
                else result = true;
            }
            return result;
        }

        private void clearStore(string file)
        {
            // Deletes the named file from the application store if it exists.
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(file)) isf.DeleteFile(file);
            }
        }

        private bool IncreaseQuota(long FileByteSize)
        {
            // Asks for more quota only when free space is below the requested size, raising it by
            // that size. A quota of 1048576 plus 534288 requests 1582864. Silverlight grants
            // IncreaseQuotaTo only from a user-initiated event and returns false otherwise. On
            // success, the index file is opened or created.
            bool result = false;
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (store)
            {
                if (store.AvailableFreeSpace < FileByteSize)
                {
                    if (store.IncreaseQuotaTo(store.Quota + FileByteSize) == false)
                    {
                        result = false;
                    }
                    else
                    {
                        using (IsolatedStorageFileStream savesettings = new IsolatedStorageFileStream(LineRiderDataFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, store))
                        {
                            savesettings.Close();
                        }
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }

            }
            return result;
        }

        private void archiveData(string file)
        {
        }
        #endregion
    }
}
