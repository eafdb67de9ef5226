/*
 * Holds the string names of messages for popups, messenger, music, tracks, cloud calls and tool
 * choices, grouped by the headings below. Because they are const, each value is compiled into the
 * code that reads it, so a changed value only reaches code rebuilt afterward. Receivers can tell
 * messages apart only by their text, so every value must stay distinct, and they are.
 */
namespace linerider.Silverlight.Game
{
  public static class eventMessages
  {
    // Popups
    public const string showPopup_LoadMusic                     = "showLoadMusicPopup";
    /// <summary>
    /// The value abbreviates the name to "showMsgSendMsgPopup". Code comparing raw text must use
    /// the value, not the name.
    /// </summary>
    public const string showPopup_MessengerSendMessage          = "showMsgSendMsgPopup";
    /// <summary>
    /// Its value begins with the whole previous value, so messages must be compared as full
    /// strings, not by prefix.
    /// </summary>
    public const string showPopup_MessengerSendMessageFromReply = "showMsgSendMsgPopupFromReply";
    public const string showPopup_SaveTrack                     = "shoSaveTrackPopup";
    public const string showPopup_ShareMovie                    = "showShareMoviePopup";
    public const string showPopup_ShareMovieLogin               = "showShareMovieLoginPopup";
    public const string showPopup_TrashMovie                    = "showTrashMoviePopup";
    public const string showPopup_LoadPublicMovie               = "showLoadPublicMoviePopup";
    public const string showPopup_TrashTrack                    = "showTrashTrackPopup";
    public const string showPopup_Information                   = "showInformationPopup";
    public const string showPopup_Help                          = "showHelpPopup";
    public const string showPopup_LiveMessengerLogin            = "showLiveMessengerLoginPopup";
    public const string showPopup_ChooseMovie                   = "showChooseMoviePopup";
    public const string showPopup_ISOError                      = "showISOErrorPopup";
    public const string showPopup_MovieReadOnly                 = "showMovieReadOnlyPopup";

    // Messenger
    public const string sendMessengerMessageError               = "sendMessengerMessageError";
    /// <summary>
    /// This value is also a prefix of sendMessengerMessageError above.
    /// </summary>
    public const string sendMessengerMessage                    = "sendMessengerMessage";
    public const string closePopup                              = "closePopup";
    /// <summary>
    /// Filed under Messenger, although its value begins with "Cloud" like the Cloud group.
    /// </summary>
    public const string Cloud_LoadTracksForChooseScreen         = "CloudLoadTracksForChooseScreen";
    /// <summary>
    /// Differs from the previous value only by the trailing 2.
    /// </summary>
    public const string Cloud_LoadTracksForChooseScreen2        = "CloudLoadTracksForChooseScreen2";
    public const string movieChosenToShareWithMSN               = "movieChosenToShareWithMSN";
    public const string movieNotChosenToShareWithMSN            = "movieNotChosenToShareWithMSN";

    // Music
    public const string loadMusic                               = "loadMusic";
    public const string playMusic                               = "playMusic";
    public const string stopMusic                               = "stopMusic";

    // Tracks
    public const string saveTrack                               = "saveTrack";
    /// <summary>
    /// The value starts in lower case, "persistTrack". String == is case-sensitive, so
    /// "PersistTrack" would not match.
    /// </summary>
    public const string Persist_Track                           = "persistTrack";
    public const string deleteTrackFromPersist                  = "deleteTrackFromPersist";
    public const string loadTrackFromPersist                    = "loadTrackFromPersist";
    public const string loadTrackFromFlash                      = "loadTrackFromFlash";

    // Cloud
    public const string Cloud_Login                             = "CloudLogin";
    public const string Cloud_LoadTracks                        = "CloudLoadTracks";
    /// <summary>
    /// "CloudLoadTrack" is a prefix of "CloudLoadTracks" above, one more case that needs
    /// full-string comparison.
    /// </summary>
    public const string Cloud_LoadTrack                         = "CloudLoadTrack";
    public const string Cloud_DeleteTrack                       = "CloudDeleteTrack";
    public const string Cloud_RequestToSaveTrack                = "CloudRequestToSaveTrack";
    public const string Cloud_SaveTrack                         = "CloudSaveTrack";
    /// <summary>
    /// There is no "Cloud" prefix here despite the group, and the value is distinct from
    /// Choose_Trash's "ChooseTrash".
    /// </summary>
    public const string Do_Trash                                = "DoTrash";

    // Tools
    public const string Choose_Pencil                           = "ChoosePencil";
    /// <summary>
    /// "ChoosePencil" is a prefix of this value and of the other two colour values.
    /// </summary>
    public const string Choose_PencilBlue                       = "ChoosePencilBlue";
    public const string Choose_PencilGreen                      = "ChoosePencilGreen";
    public const string Choose_PencilRed                        = "ChoosePencilRed";
    public const string Choose_Line                             = "ChooseLine";
    public const string Choose_Eraser                           = "ChooseEraser";
    public const string Choose_MagnifyingGlass                  = "ChooseMagnifyingGlass";
    public const string Choose_Hand                             = "ChooseHand";
    public const string Choose_Trash                            = "ChooseTrash";
    public const string Choose_Song                             = "ChooseSong";
    public const string Choose_SaveTrack                        = "ChooseSaveTrack";
    public const string Choose_Movie                            = "ChooseMovie";
    public const string Choose_Play                             = "ChoosePlay";
    public const string Choose_Stop                             = "ChooseStop";
    /// <summary>
    /// "ChooseStop" above is a prefix of this value.
    /// </summary>
    public const string Choose_StopMovie                        = "ChooseStopMovie";
    public const string Choose_Flag                             = "ChooseFlag";
    public const string Choose_RecordMovie                      = "ChooseRecordMovie";
    public const string Choose_WatchMovie                       = "ChooseWatchMovie";
    public const string Choose_SlowMotion                       = "ChooseSlowMotion";
    public const string Choose_MovieForward                     = "ChooseMovieForward";
    public const string Choose_MoviePause                       = "ChooseMoviePause";
    public const string Choose_MovieReverse                     = "ChooseMovieReverse";
    public const string Choose_MessengerLogin                   = "ChooseMessengerLogin";
    public const string Choose_Information                      = "ChooseInformation";
    public const string Choose_Help                             = "ChooseHelp";
  }
}
