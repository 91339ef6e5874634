using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the state-driven behaviours (the interface pages, the game camera). A state is an int
/// with three callbacks registered on fsmObject: enter, exec and exit. Setting State switches,
/// then runs the old state's exit and the new state's enter; setting the state it is already in
/// leaves and enters it again. Exec runs once a frame from Update, or only on ForceUpdate() when
/// manualUpdate is set. Every callback gets the master clock's total time.
/// </summary>
public class FiniteStateMachine : MonoBehaviour
{
    /// <summary>
    /// Holds the registered states and the current one.
    /// </summary>
    public class FSMObject
    {
        public delegate void Function(FSMObject self, float time);

        private class StateFunctions
        {
            public Function enter;
            public Function exec;
            public Function exit;
        }

        /// <summary>
        /// The state before the first switch: no callbacks belong to it.
        /// </summary>
        private const int NoState = int.MinValue;

        private Dictionary<int, StateFunctions> states = new Dictionary<int, StateFunctions>();
        private int state = NoState;

        public int State
        {
            get { return state; }
        }

        /// <summary>
        /// Registers the callbacks of a state. Adding a state again replaces its callbacks (the
        /// game camera registers its states on every level start).
        /// </summary>
        public void AddState(int id, Function enter, Function exec, Function exit)
        {
            StateFunctions functions = new StateFunctions();
            functions.enter = enter;
            functions.exec = exec;
            functions.exit = exit;
            states[id] = functions;
        }

        /// <summary>
        /// The switch, then exit of the old state, then enter of the new one: both callbacks
        /// see the new state in State (an exit can tell where the machine is going). A state with
        /// no callbacks registered is switched to silently.
        /// </summary>
        public void ChangeState(int newState, float time)
        {
            StateFunctions old;
            states.TryGetValue(state, out old);
            state = newState;

            if (old != null && old.exit != null)
            {
                old.exit(this, time);
            }

            StateFunctions next;
            if (states.TryGetValue(newState, out next) && next.enter != null)
            {
                next.enter(this, time);
            }
        }

        public void Exec(float time)
        {
            StateFunctions current;
            if (states.TryGetValue(state, out current) && current.exec != null)
            {
                current.exec(this, time);
            }
        }
    }

    protected FSMObject fsmObject = new FSMObject();

    /// <summary>
    /// When true, Update leaves exec alone and the owner ticks it with ForceUpdate() (the game
    /// camera is ticked by the player's vehicle, in step with its physics).
    /// </summary>
    protected bool manualUpdate = false;

    public int State
    {
        get { return fsmObject.State; }
        set { fsmObject.ChangeState(value, TimeManager.Instance.MasterSource.TotalTime); }
    }

    /// <summary>
    /// Runs the current state's exec once, whatever manualUpdate says.
    /// </summary>
    public void ForceUpdate()
    {
        fsmObject.Exec(TimeManager.Instance.MasterSource.TotalTime);
    }

    protected void Update()
    {
        if (!manualUpdate)
        {
            fsmObject.Exec(TimeManager.Instance.MasterSource.TotalTime);
        }
    }
}
