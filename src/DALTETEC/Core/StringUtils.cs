using System.Globalization;

namespace DALTETEC.Core
{
	/// <summary>
	/// Text formatting helpers.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>
		/// Formats a time given in seconds (the race clocks count seconds) as a clock "m:ss", followed by ".cc" (hundredths of a
		/// second) when <paramref name="showFraction"/> is true. For example 83.456 gives "1:23.45".
		/// The time is cut, not rounded, so the clock never shows a moment not yet reached;
		/// negative times show as zero.
		/// </summary>
		public static string MillisecondsToTime(float seconds, bool showFraction)
		{
			if (seconds < 0.0f || float.IsNaN(seconds))
			{
				seconds = 0.0f;
			}
			// The small addition keeps float error (0.29f is 0.28999...) from dropping a hundredth.
			long hundredths = (long)System.Math.Floor(seconds * 100.0 + 0.0001);
			long minutes = hundredths / 6000;
			long wholeSeconds = (hundredths / 100) % 60;
			string text = minutes + ":" + wholeSeconds.ToString("00", CultureInfo.InvariantCulture);
			if (showFraction)
			{
				text += "." + (hundredths % 100).ToString("00", CultureInfo.InvariantCulture);
			}
			return text;
		}
	}
}
