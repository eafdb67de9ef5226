/*
 * Holds one shared GameInfo, created by the static initializer and returned by Get. It carries the
 * host canvas, state manager, toolbars and host container for the rest of the game, plus the 800
 * by 600 screen size.
 */
using System.Windows;
using System.Windows.Controls;
using linerider.Silverlight.Main;

namespace PelvoMex
{
    public class GameInfo
    {
        private static GameInfo gameInfoInstance = new GameInfo();
        public static double SCREEN_WIDTH = 800;
        public static double SCREEN_HEIGHT = 600;

        public Canvas HostCanvas;
        public StateManager stateManager;

        public ec_toolbarCenter toolbarCenter;
        public ec_toolbarLeft toolbarLeft;
        public ec_toolbarRight toolbarRight;

        public scrHostContainer scrHostContainer;

        /// Static GameInfo retrieval
        public static GameInfo Get()
        {
            return gameInfoInstance;
        }
    }
}
