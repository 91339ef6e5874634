namespace DALTETEC.Math
{
	/// <summary>
	/// Single-precision math helpers and constants.
	/// </summary>
	public static class DALTETECMath
	{
		public const float PI = 3.14159265358979f;

		/// <summary>
		/// Smallest value treated as different from zero.
		/// </summary>
		public const float Epsilon = 1e-5f;

		/// <summary>
		/// Epsilon squared, for tests on squared lengths.
		/// </summary>
		public const float SqrEpsilon = Epsilon * Epsilon;

		public static float Abs(float value)
		{
			return value < 0.0f ? -value : value;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static float Floor(float value)
		{
			return System.MathF.Floor(value);
		}

		public static float Pow(float value, float exponent)
		{
			return System.MathF.Pow(value, exponent);
		}

		/// <summary>
		/// Sine of an angle in radians.
		/// </summary>
		public static float Sin(float radians)
		{
			return System.MathF.Sin(radians);
		}

		/// <summary>
		/// Cosine of an angle in radians.
		/// </summary>
		public static float Cos(float radians)
		{
			return System.MathF.Cos(radians);
		}

		/// <summary>
		/// Angle in radians, between -PI and PI, of the point (x, y).
		/// </summary>
		public static float Atan2(float y, float x)
		{
			return System.MathF.Atan2(y, x);
		}
	}
}
