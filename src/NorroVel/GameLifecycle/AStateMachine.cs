/*
 * Switches between state objects registered by type: Enter looks the target up in States, exits
 * the active state, makes the target active and then calls its Enter, with or without a payload.
 * Asking for the state that is already active does nothing.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.GameLifecycle
{
    public abstract class AStateMachine : IStateMachine
    {
        /// <summary>
        /// A subclass has to fill this before any Enter call; a type with no entry makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        protected Dictionary<Type, IExitableState> States;

        public IExitableState ActiveState { get; protected set; }

        public void Enter<TState>() where TState : class, IState
        {
            var state = ChangeState<TState>();
            state?.Enter();
        }

        public void Enter<TState, TPayload>(TPayload payload) where TState : class, IPayloadState<TPayload>
        {
            var state = ChangeState<TState>();
            state?.Enter(payload);
        }

        protected TState GetState<TState>() where TState : class, IExitableState =>
            States[typeof(TState)] as TState;

        protected TState ChangeState<TState>() where TState : class, IExitableState
        {
            var state = GetState<TState>();
            if (ActiveState == state)
            {
                return null;
            }

            ActiveState?.Exit();

            var nextState = GetState<TState>();
            ActiveState = nextState;

            return nextState;
        }
    }
}
