/*
 * Client for a remote HTTP API that logs in, authenticates, lists, uploads, downloads and deletes
 * tracks. Every request except upload goes through one shared WebClient with a string tag, and
 * wc_DownloadStringCompleted picks its handling by that tag. Signed requests carry a token from
 * jkaw or jkawpublic, built from the UniqueId returned by login and the SessionId returned by
 * authenticate. Two accounts, currentUser and currentUserPublic, go through that
 * login-then-authenticate chain independently. Progress is reported through stateChanged, with the
 * eStatus name and the cleaned reply or an error message, and most completions fall back to ready.
 * Uploads instead POST through HttpWebRequest and post their completion back through an
 * AsyncOperation.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Browser;
using linerider.Silverlight.Common;

using linerider.Silverlight.Main.Resource;

namespace linerider.Silverlight.Net
{
    public class LineRiderServices
    {
        /// <summary>
        /// Values are not contiguous and their int form is exposed through Status, so new members
        /// should not reuse or renumber existing values. Most in-progress states pair with a
        /// *Completed state, after which the handlers return to ready.
        /// </summary>
        public enum eStatus
        {
            initialized = 0,
            loggingIn = 1,
            loggedIn = 2,
            authenticating = 3,
            authenticated = 4,
            ready = 5,
            uploading = 6,
            downloading = 7,
            deleting = 8,
            retrievingTrackList = 9,
            retrievingTrackListChoose = 10,
            retrievingTrackListChoose2 = 24,

            loggedInPublic = 26,
            authenticatedPublic = 27,

            uploadingCompleted = 16,
            downloadingCompleted = 17,
            deletingCompleted = 18,
            retrievingTracklistCompleted = 19,
            retrievingTracklistChooseCompleted = 20,
            retrievingTracklistChoose2Completed = 25,
            
            loginFailed = 21,
            error = 100,

            loginAgain = 200,
            
            downloadingPublicCompleted = 22,
            downloadingPublicError = 23

        }

        /// <summary>
        /// Raised as CallbackEventArgs("stateChanged", status name, payload), where the payload is
        /// the cleaned reply, an error or notice message, or null. Handlers compare the second
        /// argument against eStatus names such as "authenticated" or "downloadingCompleted".
        /// </summary>
        public event CallbackDelegate stateChanged;
        /// <summary>
        /// Serves login, authenticate, download, delete and track-list requests. WebClient allows
        /// only one DownloadStringAsync at a time, so starting another call before the previous
        /// reply arrives throws; for example, calling TrackList during the login/authenticate chain
        /// fails.
        /// </summary>
        private WebClient wc;
        private ElreNexUser _currentUser;
        private ElreNexUser _currentUserPublic;
        /// <summary>
        /// Status and statusCode always hold the same value, because every method here assigns both
        /// together, with Status as the int cast of the enum.
        /// </summary>
        private int status; //stores the current status code
        private eStatus statusCode; //stores the current status code
        private bool _isLoggedIn;
        private bool _isLoggedInPublic;
        /// <summary>
        /// Set by Upload and cleared in UploadResponse's finally block; while true, a second Upload
        /// is rejected with an error notice instead of starting another POST.
        /// </summary>
        public bool doingUpload = false;
        public Movie movieToUpload = null;
        /// <summary>
        /// Built on the calling thread by Upload and written as the POST body by UploadRequest on a
        /// callback thread, so it must not be replaced between those two steps.
        /// </summary>
        public string uploadFormData = "";
        /// <summary>
        /// Created once per upload on the thread that calls Upload. PostOperationCompleted both
        /// runs the handler in that thread's context and ends the operation, so each instance
        /// serves exactly one completion.
        /// </summary>
        private AsyncOperation uploadOperation;

        public ElreNexUser currentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }
        public ElreNexUser currentUserPublic
        {
            get { return _currentUserPublic; }
            set { _currentUserPublic = value; }
        }
        public int Status
        {
            get { return status; }
            private set {  status = value;}
        }
        public eStatus StatusCode {
            get { return statusCode; }
            set { statusCode = value; }
        }
        public bool isLoggedIn {
            get { return _isLoggedIn; }
            set { _isLoggedIn = value; }
        }
        public bool isLoggedInPublic
        {
            get { return _isLoggedInPublic; }
            set { _isLoggedInPublic = value; }
        }

        /// <summary>
        /// Names of script functions on the hosting HTML page, called through
        /// HtmlPage.Window.Invoke; the page must define them or every signed request fails.
        /// </summary>
        private string rc4EncryptFunction = "rc4Encrypt"; //javascript functions
        private string md5Function = "str_md5"; //javascript functions

        private string hexEncodeFunction = "hexEncode"; //javascript functions

        /// <summary>
        /// Leaves wc and both users null, so any request method then throws; network use needs the
        /// two-argument constructor.
        /// </summary>
        public LineRiderServices() { }

        /// <summary>
        /// Keeps the passed objects by reference rather than copying them, so the caller's
        /// ElreNexUser instances get their SessionId and UniqueId overwritten below. A null
        /// argument is replaced by a new user with placeholder credentials.
        /// </summary>
        public LineRiderServices(ElreNexUser usr, ElreNexUser pubusr)
        {
            if (usr == null) currentUser = new ElreNexUser();
            else currentUser = usr;
            if(usr == null)
            {
              currentUser.userID = "0000000000000";
              currentUser.password = "0000000000000";
            }
            else
            {
              currentUser.userID = usr.userID;
              currentUser.password = usr.password;
            }
            // Both identifiers are reset so jkaw can run before any login. SessionId must stay a
            // decimal integer string for Convert.ToInt32, and UniqueId needs at least one
            // character for parseUniqueId's Substring(1).
            currentUser.SessionId = "0000";
            currentUser.UniqueId = "0000000000000";

            if (pubusr == null) currentUserPublic = new ElreNexUser();
            else currentUserPublic = pubusr;
            if (pubusr == null)
            {
              currentUserPublic.userID = "0000000000000";
              currentUserPublic.password = "0000000000000";
            }
            else
            {
              currentUserPublic.userID = pubusr.userID;
              currentUserPublic.password = pubusr.password;
            }
            currentUserPublic.SessionId = "0000";
            currentUserPublic.UniqueId = "0000000000000";

            // Subscribed once here; every WebClient reply, whatever the request, arrives in
            // wc_DownloadStringCompleted.
            this.wc = new WebClient();
            this.wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
        }
        /// <summary>
        /// Both Login overloads delegate to LoginSync, which raises no event until the reply
        /// arrives.
        /// </summary>
        public void Login()
        {
            LoginSync(false);
        }

        public void Login(bool ispublic)
        {
            LoginSync(ispublic);
        }
        
        /*
         * Login to the server code
         * @param none
         * @return none
         */
        public void LoginSync(bool ispublic)
        {
            // The status reads error until the reply handler replaces it with loggedIn,
            // loginFailed or an error of its own; no stateChanged is raised here.
            Status = (int)eStatus.error;
            StatusCode = eStatus.error;

            string request = "";
            
            // Both branches take the token from jkaw(), so it reflects currentUser's SessionId and
            // UniqueId as they stand now, which are the constructor's reset values before any
            // login. Credentials are URL-escaped, so a password such as "a&b" arrives intact.
            if(ispublic) request = String.Format(LineriderResources.API_Server + "?function=login&username={0}&password={1}&jkawsl={2}",
                Uri.EscapeDataString(currentUserPublic.userID), Uri.EscapeDataString(currentUserPublic.password), jkaw());
            else request = String.Format(LineriderResources.API_Server + "?function=login&username={0}&password={1}&jkawsl={2}",
                Uri.EscapeDataString(currentUser.userID), Uri.EscapeDataString(currentUser.password), jkaw());
            
            // The tag decides the handler branch: "loginpublic" stores the reply into
            // currentUserPublic and continues with Authenticate(true).
            if(ispublic) wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "loginpublic");
            else wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "login");
        }

        /// <summary>
        /// Sends the same request as LoginSync but announces loggingIn to listeners right after the
        /// request is started.
        /// </summary>
        public void LoginAsync(bool ispublic)
        {
            Status = (int)eStatus.loggingIn;
            StatusCode = eStatus.loggingIn;

            string request = "";
           
            if(ispublic) request = String.Format(LineriderResources.API_Server + "?function=login&username={0}&password={1}&jkawsl={2}",
                Uri.EscapeDataString(currentUserPublic.userID), Uri.EscapeDataString(currentUserPublic.password), jkaw());
            else request = String.Format(LineriderResources.API_Server + "?function=login&username={0}&password={1}&jkawsl={2}",
                Uri.EscapeDataString(currentUser.userID), Uri.EscapeDataString(currentUser.password), jkaw());

            if(ispublic) wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "loginpublic");
            else wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "login");
            
             if (stateChanged != null) {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        /// <summary>
        /// Runs from the login reply handler after UniqueId has been stored. The token therefore
        /// combines the new UniqueId with the still-reset SessionId, and the reply becomes the
        /// SessionId used for later requests.
        /// </summary>
        private void Authenticate(bool ispublic)
        {
            Status = (int)eStatus.authenticating;
            StatusCode = eStatus.authenticating;
            string request = String.Format(LineriderResources.API_Server + "?function=authenticate&jkawsl={0}", ispublic ? jkawpublic() : jkaw());

            if(ispublic) wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "authenticatepublic");
            else wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "authenticate");
            
            if (stateChanged != null)
            {
              stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        /*
         * Upload a file to the server code
         * @param none
         * @return none
         */
        public void Upload(Movie movie)
        {
            // Guard against overlapping uploads, which would share movieToUpload, uploadFormData
            // and uploadOperation.
            if(!doingUpload)
            {
                Status = (int)eStatus.uploading;
                StatusCode = eStatus.uploading;
                // Only FileName is URL-escaped; Author is inserted as its raw string.
                string request = String.Format(LineriderResources.API_Server + "?function=upload&FileName={0}&Author={1}&jkawsl={2}",
                    Uri.EscapeDataString(movie.track.Name), movie.track.Author, jkaw());

                doingUpload = true;
                movieToUpload = movie;
                // The body is form-encoded. For example, a public track becomes
                // "Public=Y&FileData=" followed by the page's hexEncode of track.Data.
                if(movie.track.Public) uploadFormData = "Public=Y";
                else uploadFormData = "Public=N";
                uploadFormData = uploadFormData + "&FileData=" + HtmlPage.Window.Invoke(hexEncodeFunction, new object[] { movieToUpload.track.Data });
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(request));
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    webRequest.Method = "POST";
                    // Must run on the calling thread before the request starts, because it
                    // captures that thread's synchronization context for UploadResponse to post
                    // back to.
                    uploadOperation = AsyncOperationManager.CreateOperation(null);
                    webRequest.BeginGetRequestStream(new AsyncCallback(this.UploadRequest), webRequest);
                }
                catch(Exception)
                {
                  // Reached only if creating or starting the request throws; listeners get the
                  // error status with the same wait-and-retry notice as the guard branch.
                  Status = (int)eStatus.error;
                  StatusCode = eStatus.error;
                  string b = "In the middle of uploading, please wait and try again...";
                  if (stateChanged != null)
                  {
                    stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), b));
                  }
                }
            }
            else
            {
              Status = (int)eStatus.error;
              StatusCode = eStatus.error;
              string b = "In the middle of uploading, please wait and try again...";
              if (stateChanged != null)
              {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), b));
              }
            }
        }

        /// <summary>
        /// Runs as the BeginGetRequestStream callback. It writes the prepared form body, closes the
        /// stream to finish it, and then asks for the response.
        /// </summary>
        private void UploadRequest(IAsyncResult result)
        {
            if(result.IsCompleted)
            {
                HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
                StreamWriter outputStream = new StreamWriter(webRequest.EndGetRequestStream(result));
                outputStream.Write(uploadFormData);
                outputStream.Close();

                // The same HttpWebRequest is passed as state, so UploadResponse can end the
                // response call on it.
                webRequest.BeginGetResponse(new AsyncCallback(this.UploadResponse), webRequest);
            }
        }

        /// <summary>
        /// Runs as the BeginGetResponse callback, off the calling thread. A failed request still
        /// completes the upload cycle, only with the error status.
        /// </summary>
        private void UploadResponse(IAsyncResult result)
        {
            if(result.IsCompleted)
            {
                HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;

                string b = "";
                bool failed = false;
                try
                {
                    // The entire reply body becomes the event payload after the API signature is
                    // stripped.
                    using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.EndGetResponse(result))
                    using (StreamReader received = new StreamReader(webResponse.GetResponseStream()))
                        b = received.ReadToEnd();
                }
                catch (Exception ex)
                {
                    // The exception message replaces the reply as the payload, so listeners see
                    // error plus a readable reason.
                    failed = true;
                    b = ex.Message;
                }
                finally
                {
                    // Runs on success and failure alike, so a failed upload still lets the next
                    // Upload through.
                    doingUpload = false;
                    movieToUpload = null;
                }
                Status = (int)(failed ? eStatus.error : eStatus.uploadingCompleted);
                StatusCode = failed ? eStatus.error : eStatus.uploadingCompleted;
                b = cleanResponse(b);
                if (stateChanged != null)
                {
                    // The event args are built now, on the callback thread, and handed to the
                    // delegate, which runs stateChanged in the context captured when the upload
                    // started.
                    uploadOperation.PostOperationCompleted(delegate(object args) { stateChanged((CallbackEventArgs)args); }, new CallbackEventArgs("stateChanged", StatusCode.ToString(), b));
                }
                // Status may already read ready before the posted handler runs, so handlers should
                // take the outcome from the event's second argument rather than from Status.
                Status = (int)eStatus.ready;
                StatusCode = eStatus.ready;
            }
        }

        /*
         * Download a file from the server code
         * @param fileID, the file id to download
         * @return none
         */
        public void Download(string fileID)
        {
            // Uses the private account's token; the reply is hex-decoded in the "download" branch
            // before listeners see it.
            Status = (int)eStatus.downloading;
            StatusCode = eStatus.downloading;
            string request = String.Format(LineriderResources.API_Server + "?function=download&FileID={0}&jkawsl={1}", fileID, jkaw());
            wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "download");

            if (stateChanged != null) {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        /*
         * Download a file from the server code
         * @param fileID, the file id to download
         * @return none
         */
        public void DownloadPublic(string fileID)
        {
            Status = (int)eStatus.downloading;
            StatusCode = eStatus.downloading;
            // Signs with jkawpublic, so it needs the public account to have completed authenticate
            // first.
            string request = String.Format(LineriderResources.API_Server + "?function=download&FileID={0}&jkawsl={1}", fileID, jkawpublic());
            wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "downloadpublic");

            if (stateChanged != null)
            {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        /*
         * Delete a file from the server code
         * @param fileID, the file id to delete
         * @return none
         */
        public void Delete(string fileID)
        {
            Status = (int)eStatus.deleting;
            StatusCode = eStatus.deleting;
            // FileID is inserted without escaping, so callers pass an ID string already fit for a
            // query value.
            string request = String.Format(LineriderResources.API_Server + "?function=delete&FileID={0}&jkawsl={1}", fileID, jkaw());
            wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "delete");


            if (stateChanged != null)
            {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        /*
         * Get a filelist from the server
         * @param none
         * @return none
         */
        public void TrackList()
        {
            Status = (int)eStatus.retrievingTrackList;
            StatusCode = eStatus.retrievingTrackList;
            // TrackList, TrackListChoose and TrackListChoose2 send the same request; only the tag
            // and status names differ, which is how listeners tell the three replies apart.
            string request = String.Format(LineriderResources.API_Server + "?function=tracklist&jkawsl={0}", jkaw());
            wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "tracklist");

            if (stateChanged != null)
            {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        public void TrackListChoose()
        {
            Status = (int)eStatus.retrievingTrackListChoose;
            StatusCode = eStatus.retrievingTrackListChoose;
            string request = String.Format(LineriderResources.API_Server + "?function=tracklist&jkawsl={0}", jkaw());
            wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "tracklistchoose");


            if (stateChanged != null)
            {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        public void TrackListChoose2()
        {
            Status = (int)eStatus.retrievingTrackListChoose2;
            StatusCode = eStatus.retrievingTrackListChoose2;
            string request = String.Format(LineriderResources.API_Server + "?function=tracklist&jkawsl={0}", jkaw());
            wc.DownloadStringAsync(new Uri(request, UriKind.Absolute), "tracklistchoose2");


            if (stateChanged != null)
            {
                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
            }
        }

        /*
         * Returned result from downloadstringasync calls
         * @param e, the download results
         * @return none
         */
        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Without an error, the reply is read and handled according to the tag given when the
            // request was sent.
            if (e.Error == null) //if everything is ok
            {
                string res = e.Result;

                // A tag that matches no case leaves the status and listeners untouched.
                switch ((string)e.UserState)
                {
                    // Listeners first see loggedIn with the raw cleaned reply. On success they
                    // then see authenticating twice, once here and once from Authenticate.
                    case "login":
                        Status = (int)eStatus.loggedIn;
                        StatusCode = eStatus.loggedIn;
                        res = cleanResponse(res);
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        // An empty reply after signature removal counts as failure; a reply made
                        // only of API_SIG therefore leads to loginFailed.
                        if (res.Length == 0)
                        {
                            Status = (int)eStatus.loginFailed;
                            StatusCode = eStatus.loginFailed;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                        }
                        else
                        {
                            // Stored before Authenticate, because jkaw reads currentUser.UniqueId
                            // when building the authenticate token.
                            currentUser.UniqueId = res;
                            Status = (int)eStatus.authenticating;
                            StatusCode = eStatus.authenticating;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                            Authenticate(false);
                        }
                        break;

                    case "loginpublic":
                        Status = (int)eStatus.loggedInPublic;
                        StatusCode = eStatus.loggedInPublic;
                        res = cleanResponse(res);
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        if (res.Length == 0)
                        {
                            Status = (int)eStatus.loginFailed;
                            StatusCode = eStatus.loginFailed;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                        }
                        else
                        {
                            currentUserPublic.UniqueId = res;
                            Status = (int)eStatus.authenticating;
                            StatusCode = eStatus.authenticating;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                            Authenticate(true);
                        }
                        break;

                    // The last step of the login chain. It sets isLoggedIn and SessionId and
                    // returns to ready whether it succeeds or fails.
                    case "authenticate":
                        res = cleanResponse(res);
                        if (res.Length == 0)
                        {
                            Status = (int)eStatus.loginFailed;
                            StatusCode = eStatus.loginFailed;
                            // Resetting SessionId keeps it parseable by Convert.ToInt32, so later
                            // jkaw calls still work after a failed login.
                            currentUser.SessionId = "0000";
                            isLoggedIn = false;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                            Status = (int)eStatus.ready;
                            StatusCode = eStatus.ready;
                        }
                        else
                        {
                            Status = (int)eStatus.authenticated;
                            StatusCode = eStatus.authenticated;
                            // The reply must be a decimal integer within Int32 range, or every
                            // later jkaw call throws inside Convert.ToInt32.
                            currentUser.SessionId = res;
                            isLoggedIn = true;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                            Status = (int)eStatus.ready;
                            StatusCode = eStatus.ready;
                        }
                        break;

                    // Mirrors the authenticate branch for the public account, updating
                    // currentUserPublic and isLoggedInPublic instead.
                    case "authenticatepublic":
                        res = cleanResponse(res);
                        if (res.Length == 0)
                        {
                            Status = (int)eStatus.loginFailed;
                            StatusCode = eStatus.loginFailed;
                            currentUserPublic.SessionId = "0000";
                            isLoggedInPublic = false;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                            Status = (int)eStatus.ready;
                            StatusCode = eStatus.ready;
                        }
                        else
                        {
                            Status = (int)eStatus.authenticatedPublic;
                            StatusCode = eStatus.authenticatedPublic;
                            currentUserPublic.SessionId = res;
                            isLoggedInPublic = true;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), null));
                            }
                            Status = (int)eStatus.ready;
                            StatusCode = eStatus.ready;
                        }
                        break;

                    // Same shape as the delete branch: report the cleaned reply under the
                    // completed status, then return to ready.
                    case "upload":
                        Status = (int)eStatus.uploadingCompleted;
                        StatusCode = eStatus.uploadingCompleted;
                        res = cleanResponse(res);
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        Status = (int)eStatus.ready;
                        StatusCode = eStatus.ready;
                        break;

                    case "download":
                        Status = (int)eStatus.downloadingCompleted;
                        StatusCode = eStatus.downloadingCompleted;
                        res = cleanResponse(res);
                        // The page's hexDecode turns the reply back into track data; "as string"
                        // yields null if the script returns anything other than a string.
                        res = HtmlPage.Window.Invoke("hexDecode", new object[] { res }) as string;
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        Status = (int)eStatus.ready;
                        StatusCode = eStatus.ready;
                        break;

                    case "downloadpublic":
                        Status = (int)eStatus.downloadingPublicCompleted;
                        StatusCode = eStatus.downloadingPublicCompleted;
                        res = cleanResponse(res);
                        // The error marker is checked before decoding, so the error text reaches
                        // listeners undecoded under downloadingPublicError.
                        if (res.Contains("MD5 doesn't match"))
                        {
                            Status = (int)eStatus.downloadingPublicError;
                            StatusCode = eStatus.downloadingPublicError;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                            }
                        }else
                        {
                          res = HtmlPage.Window.Invoke("hexDecode", new object[] { res }) as string;
                          if (stateChanged != null)
                          {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                          }
                        }
                        Status = (int)eStatus.ready;
                        StatusCode = eStatus.ready;
                        break;

                    case "delete":
                        Status = (int)eStatus.deletingCompleted;
                        StatusCode = eStatus.deletingCompleted;
                        res = cleanResponse(res);
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        Status = (int)eStatus.ready;
                        StatusCode = eStatus.ready;
                        break;

                    case "tracklist":
                        Status = (int)eStatus.retrievingTracklistCompleted;
                        StatusCode = eStatus.retrievingTracklistCompleted;
                        res = cleanResponse(res);
                        // On the marker the status becomes loginAgain and stays there rather than
                        // returning to ready, unlike the success path.
                        if (res.Contains("MD5 doesn't match"))
                        {
                            Status = (int)eStatus.loginAgain;
                            StatusCode = eStatus.loginAgain;
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                            }
                        }
                        else
                        {
                            if (stateChanged != null)
                            {
                                stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                            }
                            Status = (int)eStatus.ready;
                            StatusCode = eStatus.ready;
                        }
                        break;

                    // The same handling as a successful tracklist reply but without the marker
                    // check, so a marker reply reaches listeners as ordinary data.
                    case "tracklistchoose":
                        Status = (int)eStatus.retrievingTracklistChooseCompleted;
                        StatusCode = eStatus.retrievingTracklistChooseCompleted;
                        res = cleanResponse(res);
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        Status = (int)eStatus.ready;
                        StatusCode = eStatus.ready;
                        break;

                    case "tracklistchoose2":
                        Status = (int)eStatus.retrievingTracklistChoose2Completed;
                        StatusCode = eStatus.retrievingTracklistChoose2Completed;
                        res = cleanResponse(res);
                        if (stateChanged != null)
                        {
                            stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), res));
                        }
                        Status = (int)eStatus.ready;
                        StatusCode = eStatus.ready;
                        break;
                }

            }
            else
            { //if there is an error
                // Any transport or server failure ends here with error status, which stays in
                // place because nothing resets it to ready.
                string e2 = "";
                Status = (int)eStatus.error;
                StatusCode = eStatus.error;
                try
                {
                    // The payload is the exception message followed by a fixed literal suffix.
                    e2 = e.Error.Message + "|e.Error.Source|e.Error.StackTrace|";
                }
                catch (Exception ex)
                {
                    e2 = ex.Message;
                }
                if (stateChanged != null)
                {
                    stateChanged(new CallbackEventArgs("stateChanged", StatusCode.ToString(), e2));
                }
            }
        }

        /// <summary>
        /// Removes every occurrence of API_SIG, wherever it appears, not only at the start. For
        /// example, a reply made of API_SIG followed by "42" becomes "42". A null result throws.
        /// </summary>
        public string cleanResponse(string result)
        {
            return result.Replace(LineriderResources.API_SIG, "");
        }

        /// <summary>
        /// Builds the request token. It concatenates a 4-char session part and a 6-char unique-id
        /// part into a 10-char key sk, passes BetaInternalName and sk to the page's rc4Encrypt,
        /// hashes sk with str_md5, and hex-encodes the two results joined together. Each call reads
        /// the current currentUser values, so the token changes after login and after authenticate.
        /// </summary>
        private string jkaw()
        {
            // For example, SessionId "258" gives chars 0,0,1,2, and UniqueId "x1F" parses to 31,
            // giving five zero chars and then char 31. A non-numeric SessionId throws
            // FormatException, and one beyond Int32 range throws OverflowException.
            string sk = convertSessionIDToHexFriendly(Convert.ToInt32(currentUser.SessionId)) + convertUniqueIDToHexFriendly(parseUniqueId(currentUser.UniqueId));

            string t = HtmlPage.Window.Invoke(rc4EncryptFunction, new object[] { LineriderResources.BetaInternalName, sk }) as string;
            string t2 = HtmlPage.Window.Invoke(md5Function, new object[] { sk }) as string;

            return HtmlPage.Window.Invoke(hexEncodeFunction, new object[] { t + t2 }) as string;
        }

        /// <summary>
        /// The same construction as jkaw, but with currentUserPublic's SessionId and UniqueId, so
        /// public requests are signed with the public account's identifiers.
        /// </summary>
        private string jkawpublic()
        {
            string sk = convertSessionIDToHexFriendly(Convert.ToInt32(currentUserPublic.SessionId)) + convertUniqueIDToHexFriendly(parseUniqueId(currentUserPublic.UniqueId));

            string t = HtmlPage.Window.Invoke(rc4EncryptFunction, new object[] { LineriderResources.BetaInternalName, sk }) as string;
            string t2 = HtmlPage.Window.Invoke(md5Function, new object[] { sk }) as string;

            return HtmlPage.Window.Invoke(hexEncodeFunction, new object[] { t + t2 }) as string;
        }

        /// <summary>
        /// Skips the first character and parses the rest as hexadecimal, so "x1F" gives 31. A parse
        /// failure returns 0, as do "x" alone and anything over eight hex digits. An empty string
        /// makes Substring(1) throw.
        /// </summary>
        private uint parseUniqueId(string value)
        {
            uint result;
            bool retVal = UInt32.TryParse(value.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out result);
            if (retVal) return result;
            return 0;
        }

        /// <summary>
        /// Writes the low 48 bits of id as six chars, most significant byte first, each char
        /// holding a code from 0 to 255 rather than a hex digit. For example, 0x1A2B3C gives
        /// 0,0,0,0x1A,0x2B,0x3C. Callers pass a uint, so the first two chars are always zero.
        /// </summary>
        private string convertUniqueIDToHexFriendly(long id)
        {
            char[] hexID = new char[6];

            hexID[5] = (char)(id & 0xFF);
            id >>= 8;

            hexID[4] = (char)(id & 0xFF);
            id >>= 8;

            hexID[3] = (char)(id & 0xFF);
            id >>= 8;

            hexID[2] = (char)(id & 0xFF);
            id >>= 8;

            hexID[1] = (char)(id & 0xFF);
            id >>= 8;

            hexID[0] = (char)(id & 0xFF);
            id >>= 8;

            return new string(hexID);
        }

        /// <summary>
        /// Writes the low 32 bits big-endian into four chars with codes 0 to 255. For example, 258
        /// gives 0,0,1,2. A negative Int32 is sign-extended first, so -1 gives four chars of 0xFF.
        /// </summary>
        private string convertSessionIDToHexFriendly(long id)
        {
            char[] hexID = new char[4];

            hexID[3] = (char)(id & 0xFF);
            id >>= 8;

            hexID[2] = (char)(id & 0xFF);
            id >>= 8;

            hexID[1] = (char)(id & 0xFF);
            id >>= 8;

            hexID[0] = (char)(id & 0xFF);
            id >>= 8;

            return new string(hexID);
        }

    }
}
