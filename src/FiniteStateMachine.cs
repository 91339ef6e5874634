using UnityEngine;

/// <summary>
/// Base of the state-driven behaviours (the interface pages, the game camera). A state is an int
/// with three callbacks registered on fsmObject: enter, exec and exit. Setting State runs the old
/// state's exit while it is current, switches, then runs the new state's enter; setting the state
/// it is already in leaves and enters it again. Exec runs once a frame from Update, or only on
/// ForceUpdate() when manualUpdate is set. Every callback gets the master clock's total time.
/// </summary>
public class FiniteStateMachine : MonoBehaviour
{
    /// <summary>
    /// Holds the registered states and the current one. Before the first switch State is
    /// int.MinValue, a state no callbacks belong to.
    /// </summary>
    public class FSMObject : DALTETEC.Core.FSM.Object<FSMObject, int>
    {
        public FSMObject()
        {
            state = int.MinValue;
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
