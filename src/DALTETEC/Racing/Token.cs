using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.Racing
{
	/// <summary>
	/// A straight road segment of the track. Its transform holds the start of the centre line; the
	/// segment runs to the first token of nextLinks, or, for the last token, `length` metres on in
	/// the direction of the token before it (its own forward when it is alone). The road is `width`
	/// metres wide; across it the trasversal coordinate runs from -1 (left edge) to 1 (right edge).
	/// The parent object carries the ObstaclesHandler of the stretch the token belongs to.
	/// </summary>
	public class Token : MonoBehaviour
	{
		public float width = 40.0f;
		public float length = 20.0f;
		public List<Token> nextLinks = new List<Token>();

		protected float startPosition;
		protected TrackBranch branch;
		protected Token previous;

		/// <summary>Distance along the track, in metres, at which this token starts.</summary>
		public float StartPosition
		{
			get { return startPosition; }
		}

		public TrackBranch Branch
		{
			get { return branch; }
		}

		public Vector3 StartPoint
		{
			get { return transform.position; }
		}

		public Vector3 EndPoint
		{
			get
			{
				if (nextLinks.Count > 0 && nextLinks[0] != null)
				{
					return nextLinks[0].transform.position;
				}
				Vector3 direction = transform.forward;
				if (previous != null)
				{
					Vector3 d = transform.position - previous.transform.position;
					if (d.magnitude > 0.0001f)
					{
						direction = d / d.magnitude;
					}
				}
				return transform.position + direction * length;
			}
		}

		public float Length
		{
			get { return (EndPoint - StartPoint).magnitude; }
		}

		/// <summary>Unit direction of the centre line.</summary>
		public Vector3 Tangent
		{
			get
			{
				Vector3 d = EndPoint - StartPoint;
				float l = d.magnitude;
				return l > 0.0001f ? d / l : transform.forward;
			}
		}

		/// <summary>Unit horizontal direction from the left edge to the right edge.</summary>
		public Vector3 Right
		{
			get
			{
				Vector3 r = Vector3.Cross(Vector3.up, Tangent);
				float l = r.magnitude;
				return l > 0.0001f ? r / l : transform.right;
			}
		}

		public void SetTrackPlace(TrackBranch trackBranch, Token previousToken, float trackPosition)
		{
			branch = trackBranch;
			previous = previousToken;
			startPosition = trackPosition;
		}

		/// <summary>
		/// World point at `longitudinal` metres from the token start and `trasversal` (-1..1) across
		/// the road, and the road tangent there.
		/// </summary>
		public void TokenToWorld(float longitudinal, float trasversal, out DALTETECVector3 position, out DALTETECVector3 tangent)
		{
			Vector3 t = Tangent;
			position = StartPoint + t * longitudinal + Right * (trasversal * width * 0.5f);
			tangent = t;
		}

		/// <summary>
		/// Nearest point of the centre line to `point`: returns the distance to it and gives the
		/// longitudinal (metres from the start), trasversal (-1..1 inside the road) and height of
		/// the point above the road. An open start or end lets the line go on past that end (the
		/// first and last tokens of the track).
		/// </summary>
		public float Project(Vector3 point, bool openStart, bool openEnd, out float longitudinal, out float trasversal, out float height)
		{
			Vector3 start = StartPoint;
			Vector3 t = Tangent;
			longitudinal = Vector3.Dot(point - start, t);
			if (!openStart)
			{
				longitudinal = Mathf.Max(longitudinal, 0.0f);
			}
			if (!openEnd)
			{
				longitudinal = Mathf.Min(longitudinal, Length);
			}
			Vector3 onLine = start + t * longitudinal;
			Vector3 diff = point - onLine;
			trasversal = Vector3.Dot(diff, Right) / Mathf.Max(width * 0.5f, 0.01f);
			height = diff.y;
			return diff.magnitude;
		}
	}
}
