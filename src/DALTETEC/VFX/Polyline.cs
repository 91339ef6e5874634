using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.VFX
{
	/// <summary>
	/// A ribbon laid on the ground through a row of points (skid marks, trails). It keeps the
	/// newest maxPoints points, dropping the oldest, and builds a flat strip mesh through them:
	/// each point gives two vertices, width apart across its tangent, and each point joined to the
	/// one before gives a quad. A point marked isFirst starts a new run and is not joined to the
	/// point before it.
	/// </summary>
	public class Polyline
	{
		public struct Point
		{
			public DALTETECVector3 point;
			/// <summary>Direction of travel at the point.</summary>
			public DALTETECVector3 tangent;
			/// <summary>Up direction of the surface at the point.</summary>
			public DALTETECVector3 normal;
			public float width;
			/// <summary>Texture u of the left and of the right edge.</summary>
			public float u0;
			public float u1;
			/// <summary>Texture v along the ribbon.</summary>
			public float v;
			/// <summary>Starts a new run: not joined to the point before.</summary>
			public bool isFirst;
		}

		/// <summary>
		/// A joined point closer than this to the last point is refused.
		/// </summary>
		public float minDistBetweenPoints = 0.0f;

		/// <summary>
		/// A joined point added sooner than this many seconds after the last one is refused.
		/// </summary>
		public float minTimeBetweenPoints = 0.0f;

		protected string name;
		protected TimeSource timeSource;

		// Ring buffer of the kept points, oldest at firstIndex.
		protected Point[] points;
		protected int firstIndex;
		protected int count;

		// Where and when the last point was added (the first point counts as added).
		protected DALTETECVector3 lastAddPosition;
		protected float lastAddTime;
		protected float length;
		protected Mesh mesh;

		/// <summary>
		/// Makes a polyline holding at most maxPoints points (at least 2), starting with the point
		/// first. Times come from timeSource, or from the engine clock when it is null.
		/// </summary>
		public Polyline(string name, int maxPoints, Point first, TimeSource timeSource)
		{
			this.name = name;
			this.timeSource = timeSource;
			points = new Point[maxPoints < 2 ? 2 : maxPoints];
			points[0] = first;
			firstIndex = 0;
			count = 1;
			lastAddTime = CurrentTime();
			lastAddPosition = first.point;
			length = 0.0f;
			mesh = new Mesh();
			mesh.name = name;
			Flush();
		}

		/// <summary>
		/// The mesh of the ribbon, as of the last Flush.
		/// </summary>
		public Mesh Mesh
		{
			get { return mesh; }
		}

		/// <summary>
		/// Total length of the joined segments laid since the polyline was made. Dropping the
		/// oldest points does not shorten it, so texture coordinates taken from it keep growing
		/// along the ribbon.
		/// </summary>
		public float Length
		{
			get { return length; }
		}

		/// <summary>
		/// The newest point. Setting it replaces that point (moving the ribbon's tip); it does not
		/// change where the last point counts as added.
		/// </summary>
		public Point Back
		{
			get { return points[IndexOf(count - 1)]; }
			set
			{
				length -= JoinedLength(count - 1);
				points[IndexOf(count - 1)] = value;
				length += JoinedLength(count - 1);
			}
		}

		/// <summary>
		/// Adds a point after the newest one, unless it lies closer than minDistBetweenPoints to
		/// where the last point was added, or comes sooner than minTimeBetweenPoints after it; then
		/// it is refused and false returned. The distance is measured from where the last point was
		/// added, not from Back, so a caller may move the tip through Back every frame and still get
		/// a new point each minDistBetweenPoints. When the polyline is full the oldest point is
		/// dropped.
		/// </summary>
		public bool AddPoint(Point p)
		{
			float time = CurrentTime();
			DALTETECVector3 d = p.point - lastAddPosition;
			if (d.sqrMagnitude < minDistBetweenPoints * minDistBetweenPoints)
			{
				return false;
			}
			if (time - lastAddTime < minTimeBetweenPoints)
			{
				return false;
			}

			if (count == points.Length)
			{
				firstIndex = (firstIndex + 1) % points.Length;
				count--;
			}
			points[IndexOf(count)] = p;
			count++;
			length += JoinedLength(count - 1);
			lastAddTime = time;
			lastAddPosition = p.point;
			return true;
		}

		/// <summary>
		/// Writes the current points to the mesh.
		/// </summary>
		public void Flush()
		{
			Vector3[] vertices = new Vector3[count * 2];
			Vector3[] normals = new Vector3[count * 2];
			Vector2[] uv = new Vector2[count * 2];
			int quads = 0;
			for (int i = 1; i < count; i++)
			{
				if (!points[IndexOf(i)].isFirst)
				{
					quads++;
				}
			}
			int[] triangles = new int[quads * 6];

			int t = 0;
			for (int i = 0; i < count; i++)
			{
				Point p = points[IndexOf(i)];
				DALTETECVector3 side = DALTETECVector3.Cross(p.normal, p.tangent);
				if (side.Normalize() <= DALTETECMath.Epsilon)
				{
					side = new DALTETECVector3(1.0f, 0.0f, 0.0f);
				}
				DALTETECVector3 halfWidth = side * (p.width * 0.5f);

				// Left edge (u0) at 2i, right edge (u1) at 2i + 1.
				vertices[2 * i] = p.point - halfWidth;
				vertices[2 * i + 1] = p.point + halfWidth;
				normals[2 * i] = p.normal;
				normals[2 * i + 1] = p.normal;
				uv[2 * i] = new Vector2(p.u0, p.v);
				uv[2 * i + 1] = new Vector2(p.u1, p.v);

				if (i > 0 && !p.isFirst)
				{
					// Clockwise seen from the normal's side, so the quad faces up.
					int l0 = 2 * (i - 1), r0 = l0 + 1, l1 = 2 * i, r1 = l1 + 1;
					triangles[t++] = l0;
					triangles[t++] = l1;
					triangles[t++] = r1;
					triangles[t++] = l0;
					triangles[t++] = r1;
					triangles[t++] = r0;
				}
			}

			mesh.Clear();
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
		}

		protected float CurrentTime()
		{
			return timeSource != null ? timeSource.TotalTime : Time.time;
		}

		// Buffer index of the i-th kept point, oldest first.
		protected int IndexOf(int i)
		{
			return (firstIndex + i) % points.Length;
		}

		// Length of the segment joining the i-th kept point to the one before, or 0 when it starts
		// a run or has no point before it.
		protected float JoinedLength(int i)
		{
			if (i < 1 || points[IndexOf(i)].isFirst)
			{
				return 0.0f;
			}
			DALTETECVector3 d = points[IndexOf(i)].point - points[IndexOf(i - 1)].point;
			return System.MathF.Sqrt(d.sqrMagnitude);
		}
	}
}
