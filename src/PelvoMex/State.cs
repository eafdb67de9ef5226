/*
 * Base for states identified by an integer fixed at construction; the tick, begin, end and call
 * hooks are empty, so a subclass overrides only those it needs.
 */
using System;

namespace PelvoMex
{
    public class State
    {
        private int stateId;
        public int StateId
        {
            get { return stateId; }
        }

        public State(int newStateId)
        {
            stateId = newStateId;
        }

        public virtual void Tick(TimeSpan deltaTime)
        {

        }
        public virtual void BeginState(int PreviousStateID)
        {

        }
        public virtual void EndState(int NextStateID)
        {

        }
        public virtual void stub_CallGame(string call, params object[] args)
        {
            
        }
    }
}
