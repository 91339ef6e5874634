using System;
using System.IO;

namespace DALTETEC.Core
{
	/// <summary>
	/// General helpers.
	/// </summary>
	public static class CoreUtils
	{
		/// <summary>
		/// The URL of a file given relative to the folder the game runs from, in the form WWW
		/// loads (file:///...).
		/// </summary>
		public static string GetFullPath(string relativePath)
		{
			string fullPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, relativePath));
			return new Uri(fullPath).AbsoluteUri;
		}
	}
}
