namespace com.norronor
{
	/// <summary>
	/// The state machine of an IStateable. Nothing in the game is an IStateable: the type is only
	/// named by IStateable.StateMachine.
	/// </summary>
	public class StateMachine
	{
	}
}
