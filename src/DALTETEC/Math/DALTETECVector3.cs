using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// A 3D vector, with the same axes as the engine's Vector3 (y up, z forward) and convertible
	/// to and from it.
	/// </summary>
	public struct DALTETECVector3
	{
		public float x;
		public float y;
		public float z;

		public DALTETECVector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public DALTETECVector3(Vector3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}

		public static DALTETECVector3 zero
		{
			get { return new DALTETECVector3(0.0f, 0.0f, 0.0f); }
		}

		public static DALTETECVector3 up
		{
			get { return new DALTETECVector3(0.0f, 1.0f, 0.0f); }
		}

		public static DALTETECVector3 down
		{
			get { return new DALTETECVector3(0.0f, -1.0f, 0.0f); }
		}

		public static DALTETECVector3 forward
		{
			get { return new DALTETECVector3(0.0f, 0.0f, 1.0f); }
		}

		public float sqrMagnitude
		{
			get { return x * x + y * y + z * z; }
		}

		/// <summary>
		/// Makes the vector unit length and returns the length it had. A vector too short to have
		/// a direction is left as it is.
		/// </summary>
		public float Normalize()
		{
			float length = System.MathF.Sqrt(x * x + y * y + z * z);
			if (length > DALTETECMath.Epsilon)
			{
				x /= length;
				y /= length;
				z /= length;
			}
			return length;
		}

		public void IncrementBy(DALTETECVector3 v)
		{
			x += v.x;
			y += v.y;
			z += v.z;
		}

		public static float Dot(DALTETECVector3 a, DALTETECVector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static DALTETECVector3 Cross(DALTETECVector3 a, DALTETECVector3 b)
		{
			return new DALTETECVector3(
				a.y * b.z - a.z * b.y,
				a.z * b.x - a.x * b.z,
				a.x * b.y - a.y * b.x);
		}

		/// <summary>
		/// Angle in degrees between two vectors, from 0 to 180. Zero if either has no length.
		/// </summary>
		public static float Angle(DALTETECVector3 a, DALTETECVector3 b)
		{
			float lengths = System.MathF.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
			if (lengths < DALTETECMath.SqrEpsilon)
			{
				return 0.0f;
			}
			float cos = Dot(a, b) / lengths;
			if (cos > 1.0f)
			{
				cos = 1.0f;
			}
			else if (cos < -1.0f)
			{
				cos = -1.0f;
			}
			return System.MathF.Acos(cos) * (180.0f / DALTETECMath.PI);
		}

		/// <summary>
		/// Straight-line blend from a to b; t is held between 0 and 1.
		/// </summary>
		public static DALTETECVector3 Lerp(DALTETECVector3 a, DALTETECVector3 b, float t)
		{
			if (t < 0.0f)
			{
				t = 0.0f;
			}
			else if (t > 1.0f)
			{
				t = 1.0f;
			}
			return new DALTETECVector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Turns the direction of <paramref name="from"/> toward the direction of <paramref name="to"/>
		/// by the fraction t of the angle between them (0 gives from's direction, 1 gives to's), in
		/// the plane of the two; the length goes from from's to to's by the same fraction.
		/// </summary>
		public static DALTETECVector3 Rotate(DALTETECVector3 from, DALTETECVector3 to, float t)
		{
			DALTETECVector3 a = from;
			DALTETECVector3 b = to;
			float lengthA = a.Normalize();
			float lengthB = b.Normalize();
			float length = lengthA + (lengthB - lengthA) * t;
			if (lengthA <= DALTETECMath.Epsilon || lengthB <= DALTETECMath.Epsilon)
			{
				return Lerp(from, to, t);
			}

			float cos = Dot(a, b);
			if (cos > 1.0f)
			{
				cos = 1.0f;
			}
			else if (cos < -1.0f)
			{
				cos = -1.0f;
			}
			float angle = System.MathF.Acos(cos);

			DALTETECVector3 axis = Cross(a, b);
			if (axis.Normalize() <= DALTETECMath.Epsilon)
			{
				if (cos > 0.0f)
				{
					// Same direction: nothing to turn.
					return a * length;
				}
				// Opposite directions: any axis at right angles to a will do.
				axis = Cross(a, System.MathF.Abs(a.y) < 0.9f ? up : forward);
				axis.Normalize();
			}

			// Rotation of a about the axis (at right angles to a) by angle * t.
			DALTETECVector3 ortho = Cross(axis, a);
			float turn = angle * t;
			return (a * System.MathF.Cos(turn) + ortho * System.MathF.Sin(turn)) * length;
		}

		public static DALTETECVector3 operator +(DALTETECVector3 a, DALTETECVector3 b)
		{
			return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static DALTETECVector3 operator -(DALTETECVector3 a, DALTETECVector3 b)
		{
			return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static DALTETECVector3 operator *(DALTETECVector3 v, float s)
		{
			return new DALTETECVector3(v.x * s, v.y * s, v.z * s);
		}

		public static DALTETECVector3 operator *(float s, DALTETECVector3 v)
		{
			return new DALTETECVector3(v.x * s, v.y * s, v.z * s);
		}

		public static DALTETECVector3 operator /(DALTETECVector3 v, float s)
		{
			return new DALTETECVector3(v.x / s, v.y / s, v.z / s);
		}

		public static implicit operator Vector3(DALTETECVector3 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}

		public static implicit operator DALTETECVector3(Vector3 v)
		{
			return new DALTETECVector3(v.x, v.y, v.z);
		}
	}
}
