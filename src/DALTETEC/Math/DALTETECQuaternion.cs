using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// A rotation quaternion (x, y, z vector part, w scalar part), convertible to the engine's
	/// Quaternion. Angles are in degrees, as in the engine.
	/// </summary>
	public struct DALTETECQuaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public DALTETECQuaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		/// <summary>
		/// Rotation by <paramref name="degrees"/> about <paramref name="axis"/>.
		/// </summary>
		public static DALTETECQuaternion AngleAxis(float degrees, DALTETECVector3 axis)
		{
			DALTETECQuaternion q = new DALTETECQuaternion(0.0f, 0.0f, 0.0f, 1.0f);
			q.SetAngleAxis(degrees, axis);
			return q;
		}

		/// <summary>
		/// Makes this the rotation by <paramref name="degrees"/> about <paramref name="axis"/>. An
		/// axis with no length gives no rotation.
		/// </summary>
		public void SetAngleAxis(float degrees, DALTETECVector3 axis)
		{
			if (axis.Normalize() <= DALTETECMath.Epsilon)
			{
				x = 0.0f;
				y = 0.0f;
				z = 0.0f;
				w = 1.0f;
				return;
			}
			float half = degrees * (DALTETECMath.PI / 180.0f) * 0.5f;
			float s = System.MathF.Sin(half);
			x = axis.x * s;
			y = axis.y * s;
			z = axis.z * s;
			w = System.MathF.Cos(half);
		}

		/// <summary>
		/// Makes the quaternion unit length; one with no length becomes the identity.
		/// </summary>
		public void Normalize()
		{
			float length = System.MathF.Sqrt(x * x + y * y + z * z + w * w);
			if (length <= DALTETECMath.Epsilon)
			{
				x = 0.0f;
				y = 0.0f;
				z = 0.0f;
				w = 1.0f;
				return;
			}
			x /= length;
			y /= length;
			z /= length;
			w /= length;
		}

		/// <summary>
		/// Rotates <paramref name="v"/> and writes the result to <paramref name="result"/> (which
		/// may be the same variable).
		/// </summary>
		public void Rotate(DALTETECVector3 v, ref DALTETECVector3 result)
		{
			// v' = v + 2w (q x v) + 2 q x (q x v), with q the vector part.
			DALTETECVector3 q = new DALTETECVector3(x, y, z);
			DALTETECVector3 t = DALTETECVector3.Cross(q, v) * 2.0f;
			result = v + t * w + DALTETECVector3.Cross(q, t);
		}

		/// <summary>
		/// Spherical blend from a to b along the shorter arc; t is held between 0 and 1.
		/// </summary>
		public static DALTETECQuaternion Slerp(DALTETECQuaternion a, DALTETECQuaternion b, float t)
		{
			if (t < 0.0f)
			{
				t = 0.0f;
			}
			else if (t > 1.0f)
			{
				t = 1.0f;
			}

			float cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (cos < 0.0f)
			{
				cos = -cos;
				b = new DALTETECQuaternion(-b.x, -b.y, -b.z, -b.w);
			}

			float wa;
			float wb;
			if (cos > 0.9995f)
			{
				// Nearly the same rotation: a straight blend is accurate enough.
				wa = 1.0f - t;
				wb = t;
			}
			else
			{
				float angle = System.MathF.Acos(cos);
				float sin = System.MathF.Sin(angle);
				wa = System.MathF.Sin((1.0f - t) * angle) / sin;
				wb = System.MathF.Sin(t * angle) / sin;
			}

			DALTETECQuaternion r = new DALTETECQuaternion(
				a.x * wa + b.x * wb,
				a.y * wa + b.y * wb,
				a.z * wa + b.z * wb,
				a.w * wa + b.w * wb);
			r.Normalize();
			return r;
		}

		/// <summary>
		/// The rotation b followed by the rotation a.
		/// </summary>
		public static DALTETECQuaternion operator *(DALTETECQuaternion a, DALTETECQuaternion b)
		{
			return new DALTETECQuaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static DALTETECVector3 operator *(DALTETECQuaternion q, DALTETECVector3 v)
		{
			DALTETECVector3 result = v;
			q.Rotate(v, ref result);
			return result;
		}

		public static implicit operator Quaternion(DALTETECQuaternion q)
		{
			return new Quaternion(q.x, q.y, q.z, q.w);
		}
	}
}
