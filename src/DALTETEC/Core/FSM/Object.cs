using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Core.FSM
{
	/// <summary>
	/// A finite state machine kept in a plain object. T is the derived machine class (handed to
	/// the handlers as self) and S the state type, usually an enum. Each state has an enter, an
	/// exec and an exit handler, each called with the machine and a time (UnityEngine Time.time
	/// through State and Update; the caller's own clock through ChangeState and Exec).
	/// </summary>
	public class Object<T, S> where T : Object<T, S>
	{
		public delegate void Function(T self, float time);

		protected class StateHandlers
		{
			public Function onEnter;
			public Function onExec;
			public Function onExit;
		}

		protected Dictionary<S, StateHandlers> states = new Dictionary<S, StateHandlers>();

		protected S state;

		// False until the first state is set: there is no state to exit before that.
		protected bool hasState;

		public void AddState(S id, Function onEnter, Function onExec, Function onExit)
		{
			StateHandlers handlers = new StateHandlers();
			handlers.onEnter = onEnter;
			handlers.onExec = onExec;
			handlers.onExit = onExit;
			states[id] = handlers;
		}

		/// <summary>
		/// The current state. Setting it runs ChangeState at Time.time.
		/// </summary>
		public S State
		{
			get { return state; }
			set { ChangeState(value, Time.time); }
		}

		/// <summary>
		/// The old state's exit handler, run while it is still the current state, then the switch,
		/// then the new state's enter handler. Setting the current state again leaves and enters it
		/// again. A state without handlers can be set; it simply does nothing while current.
		/// </summary>
		public void ChangeState(S newState, float time)
		{
			StateHandlers handlers;
			if (hasState && states.TryGetValue(state, out handlers) && handlers.onExit != null)
			{
				handlers.onExit((T)this, time);
			}
			state = newState;
			hasState = true;
			if (states.TryGetValue(newState, out handlers) && handlers.onEnter != null)
			{
				handlers.onEnter((T)this, time);
			}
		}

		/// <summary>
		/// Runs the current state's exec handler at Time.time; the owner calls it once a frame.
		/// </summary>
		public void Update()
		{
			Exec(Time.time);
		}

		public void Exec(float time)
		{
			StateHandlers handlers;
			if (hasState && states.TryGetValue(state, out handlers) && handlers.onExec != null)
			{
				handlers.onExec((T)this, time);
			}
		}
	}
}
