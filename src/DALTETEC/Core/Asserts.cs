using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// Checks of conditions the code relies on. A failed check is reported and the game goes on.
	/// </summary>
	public static class Asserts
	{
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Debug.LogError("Assertion failed\n" + System.Environment.StackTrace);
			}
		}
	}
}
