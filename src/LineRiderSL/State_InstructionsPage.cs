/*
 * Wraps the instructions screen in a game state: BeginState creates, initializes and positions the
 * screen, Tick forwards each frame's time to it, and EndState kills it. BeginState must run before
 * Tick or EndState, because both use the screen that BeginState creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelvoMex;

namespace LineRiderSL
{
    public class State_InstructionsPage : PelvoMex.State
    {
        Screen_InstructionsPage screenInstructionsPage;

        public State_InstructionsPage(int StateID): base(StateID)
        {
        }

        public override void BeginState(int PreviousStateID)
        {
            base.BeginState(PreviousStateID);

            screenInstructionsPage = new Screen_InstructionsPage();
            screenInstructionsPage.Init();
            // (400, 300) is half of GameInfo's 800 by 600 screen size.
            screenInstructionsPage.Position = new Vector(400.0, 300.0);
        }

        public override void EndState(int NextStateID)
        {
            base.EndState(NextStateID);

            screenInstructionsPage.Kill();
        }


        #region update all our stuff
        public override void Tick(TimeSpan deltaTime)
        {
            base.Tick(deltaTime);



            screenInstructionsPage.Tick(deltaTime);
        }
        #endregion update all our stuff

    }
}
