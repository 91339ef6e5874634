/*
 * Contracts for a state with an id and enter, update and exit hooks, and for its owner.
 */
namespace com.norronor
{
	public interface IState {
	    string Id { get; }
	    void Enter ();
	    void Update ();
	    void Exit ();
	}

	public interface IStateable {
	    StateMachine StateMachine { get; }
	}
}
