namespace com.norronor
{
	/// <summary>
	/// Holds the current IState of an IStateable: changing state exits the old one and enters the
	/// new one, and Update updates the current one.
	/// </summary>
	public class StateMachine
	{
		private IState currentState;

		public IState CurrentState
		{
			get { return currentState; }
		}

		public void ChangeState(IState newState)
		{
			if (currentState != null)
			{
				currentState.Exit();
			}
			currentState = newState;
			if (currentState != null)
			{
				currentState.Enter();
			}
		}

		public void Update()
		{
			if (currentState != null)
			{
				currentState.Update();
			}
		}
	}
}
