using UnityEngine;

namespace PC
{
    /// <summary>
    /// A manager read from data/ whose run-time data lives in a state object of its own, created on
    /// first use; the last manager of a kind that was loaded is reachable as <see cref="Instance"/>.
    /// </summary>
    public abstract class PCManagerWithState<TState> : ScriptableObject where TState : ScriptableObject
    {
        private TState State;

        public static PCManagerWithState<TState> Instance { get; private set; }

        protected virtual void OnEnable()
        {
            Instance = this;
        }

        public TState GetState()
        {
            if (!State)
            {
                State = CreateInstance<TState>();
            }
            return State;
        }

        /// <summary>
        /// Drops the state; the next <see cref="GetState"/> starts a fresh one.
        /// </summary>
        protected void ResetState()
        {
            if (State)
            {
                Destroy(State);
            }
            State = null;
        }
    }
}
