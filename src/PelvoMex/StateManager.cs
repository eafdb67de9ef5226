using System;
using System.Collections.Generic;
using linerider.Silverlight.Common;

namespace PelvoMex
{
    /// <summary>
    /// Holds the states by StateId and runs the current one.
    /// </summary>
    public class StateManager
    {
        private Dictionary<int, State> states;
        public State currentStateObject;

        public event CallbackDelegate StateChanged;

        public void Init()
        {
            states = new Dictionary<int, State>();
            currentStateObject = null;
        }

        public void AddState(State state)
        {
            states[state.StateId] = state;
        }

        /// <summary>
        /// Ends the current state, begins the new one, then raises StateChanged with the new id as
        /// its Value, e.g. "2". The first switch passes -1 as the previous id.
        /// </summary>
        public void SwitchStates(int newStateId)
        {
            int previousStateId = -1;
            if (currentStateObject != null)
            {
                previousStateId = currentStateObject.StateId;
                currentStateObject.EndState(newStateId);
            }
            currentStateObject = states[newStateId];
            currentStateObject.BeginState(previousStateId);
            if (StateChanged != null)
                StateChanged(new CallbackEventArgs("StateChanged", newStateId.ToString(), this));
        }

        public void Tick(TimeSpan deltaTime)
        {
            currentStateObject.Tick(deltaTime);
        }
    }
}
