using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.Racing
{
	/// <summary>
	/// The course: a chain of tokens along a centre line. A track position is the distance in
	/// metres along the centre line from the start of the first token; a trasversal is the place
	/// across the road, -1 at the left edge and 1 at the right edge.
	/// </summary>
	public class Track
	{
		/// <summary>A point farther than this across the road (in road half-widths) is off the track.</summary>
		public const float OffTrackTrasversal = 1.25f;
		/// <summary>A point more than this below the road, or the other value above it, is off the track.</summary>
		public const float OffTrackBelow = 6.0f;
		public const float OffTrackAbove = 20.0f;

		protected TrackBranch mainBranch;

		/// <summary>
		/// Builds the track from tokens given in driving order. A token with no next link is linked
		/// to the one after it, so a scene only lists its tokens in order; the chain is followed
		/// from the first token through each token's first next link.
		/// </summary>
		public Track(List<Token> tokens)
		{
			mainBranch = new TrackBranch(1);
			for (int i = 0; i < tokens.Count - 1; i++)
			{
				if (tokens[i].nextLinks.Count == 0)
				{
					tokens[i].nextLinks.Add(tokens[i + 1]);
				}
			}
			float position = 0.0f;
			Token token = tokens.Count > 0 ? tokens[0] : null;
			Token previous = null;
			while (token != null && !mainBranch.tokens.Contains(token))
			{
				mainBranch.tokens.Add(token);
				token.SetTrackPlace(mainBranch, previous, position);
				position += token.Length;
				previous = token;
				token = token.nextLinks.Count > 0 ? token.nextLinks[0] : null;
			}
		}

		/// <summary>
		/// World point and road tangent at `trackPosition` metres along the branch (the main one when
		/// null) and `trasversal` across the road. Positions beyond the ends continue along the
		/// first or last token.
		/// </summary>
		public void EvaluateAt(TrackBranch branch, float trackPosition, float trasversal, int branchesMask, out DALTETECVector3 position, out DALTETECVector3 tangent)
		{
			if (branch == null || (branch.mask & branchesMask) == 0)
			{
				branch = mainBranch;
			}
			Token token = branch.TokenAt(trackPosition);
			if (token == null)
			{
				position = new DALTETECVector3();
				tangent = DALTETECVector3.forward;
				return;
			}
			token.TokenToWorld(trackPosition - token.StartPosition, trasversal, out position, out tangent);
		}

		/// <summary>
		/// Finds the nearest road point to `point`. Returns the token when the point is on the road
		/// (within OffTrackTrasversal across it and near its height), else null; the place along and
		/// across the nearest token is given either way. False when the track has no token.
		/// </summary>
		public bool Project(Vector3 point, out Token onToken, out Token nearest, out float longitudinal, out float trasversal)
		{
			onToken = null;
			nearest = null;
			longitudinal = 0.0f;
			trasversal = 0.0f;
			float best = float.MaxValue;
			float bestHeight = 0.0f;
			List<Token> tokens = mainBranch.tokens;
			for (int i = 0; i < tokens.Count; i++)
			{
				float l, tr, h;
				float d = tokens[i].Project(point, i == 0, i == tokens.Count - 1, out l, out tr, out h);
				if (d < best)
				{
					best = d;
					nearest = tokens[i];
					longitudinal = l;
					trasversal = tr;
					bestHeight = h;
				}
			}
			if (nearest == null)
			{
				return false;
			}
			if (Mathf.Abs(trasversal) <= OffTrackTrasversal && bestHeight > -OffTrackBelow && bestHeight < OffTrackAbove)
			{
				onToken = nearest;
			}
			return true;
		}
	}
}
