/*
 * Runs the game as one state: BeginState builds and initialises a Screen_Game at the origin, Tick
 * forwards each frame's elapsed time to it, and EndState kills it. Calls from the hosting
 * container go straight to the screen through stub_CallGame. The screen's hostProxy callbacks are
 * passed back out through this class's own hostProxy event. screenGame is null until BeginState
 * runs, so the other overrides expect it to have been called first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PelvoMex;
using linerider.Silverlight.Common;

namespace LineRiderSL
{
    public class State_Game : State
    {
        public Screen_Game screenGame;

        public State_Game(int StateID) : base(StateID) { }
        public override void BeginState(int PreviousStateID)
        {
            base.BeginState(PreviousStateID);

            screenGame = new Screen_Game();
            screenGame.Init();
            screenGame.hostProxy += new CallbackDelegate(screenGame_hostProxy);
            screenGame.Position = new Vector(0, 0);
            
            

        }
        public override void EndState(int NextStateID)
        {
            base.EndState(NextStateID);
            screenGame.Kill();
        }
        public override void Tick(TimeSpan deltaTime)
        {
            base.Tick(deltaTime);
            screenGame.Tick(deltaTime);
        }


        public override void stub_CallGame(string call, params object[] args)
        {
            screenGame.stub_FromMainContainer(call, args);
        }

        public event CallbackDelegate hostProxy;
        private void screenGame_hostProxy(CallbackEventArgs args)
        {
            // A new args object with the same action, value and sender is raised; with no
            // subscriber the callback is dropped.
            if (hostProxy != null) { hostProxy(new CallbackEventArgs(args.Action, args.Value,args.Sender)); }
        }
    }
}
