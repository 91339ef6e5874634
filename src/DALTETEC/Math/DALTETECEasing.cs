namespace DALTETEC.Math
{
	/// <summary>
	/// Easing curves. Each takes the elapsed time t, the start value b, the total change c and the
	/// duration d, and gives the value at time t.
	/// </summary>
	public static class DALTETECEasing
	{
		/// <summary>
		/// Quadratic ease in and out: speeds up over the first half and slows down over the second.
		/// A duration of zero or less gives the end value.
		/// </summary>
		public static float EaseInOutQuad(float t, float b, float c, float d)
		{
			if (d <= 0.0f)
			{
				return b + c;
			}
			t /= d * 0.5f;
			if (t < 1.0f)
			{
				return c * 0.5f * t * t + b;
			}
			t -= 1.0f;
			return -c * 0.5f * (t * (t - 2.0f) - 1.0f) + b;
		}
	}
}
