using System.Collections.Generic;

namespace DALTETEC.Racing
{
	/// <summary>
	/// One route through the track: its tokens in driving order. A vehicle on the branch has the
	/// branch's bit set in its branches mask.
	/// </summary>
	public class TrackBranch
	{
		public List<Token> tokens = new List<Token>();
		public int mask;

		public TrackBranch(int mask)
		{
			this.mask = mask;
		}

		/// <summary>The token covering `trackPosition`, the first or last one beyond the ends.</summary>
		public Token TokenAt(float trackPosition)
		{
			for (int i = 0; i < tokens.Count; i++)
			{
				if (trackPosition < tokens[i].StartPosition + tokens[i].Length)
				{
					return tokens[i];
				}
			}
			return tokens.Count > 0 ? tokens[tokens.Count - 1] : null;
		}
	}
}
