/*
 * Lists the play modes (stopped, running, running a movie) and the screens (start, instructions,
 * game).
 */
namespace linerider.Silverlight.Game
{
  public enum GamePlayStates
  {
    State_Stopped,
    State_Started,
    State_Started_Movie
  }

  public enum GameStates
  {
    State_StartPage,
    State_InstructionsPage,
    State_Game
  }
}
