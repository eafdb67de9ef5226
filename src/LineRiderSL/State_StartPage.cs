/*
 * Shows the start screen. BeginState creates a new Screen_StartPage and places it at (400, 300),
 * Tick forwards each frame's time to it and EndState kills it. Tick or EndState before BeginState
 * would use a null screen.
 */
using System;
using PelvoMex;

namespace LineRiderSL
{
    public class State_StartPage : State
    {
        private Screen_StartPage screenStartPage;

        public State_StartPage(int StateID) : base(StateID)
        {
        }

        public override void BeginState(int PreviousStateID)
        {
            base.BeginState(PreviousStateID);
            screenStartPage = new Screen_StartPage();
            screenStartPage.Init();
            screenStartPage.Position = new Vector(400, 300);
        }

        public override void EndState(int NextStateID)
        {
            base.EndState(NextStateID);
            screenStartPage.Kill();
        }

        public override void Tick(TimeSpan deltaTime)
        {
            base.Tick(deltaTime);
            screenStartPage.Tick(deltaTime);
        }
        
    }
}
