using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// A rotation quaternion (x, y, z vector part, w scalar part), convertible to and from the
	/// engine's Quaternion, whose rotation math it uses. Angles are in degrees, as in the engine.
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
			return Quaternion.AngleAxis(degrees, axis);
		}

		/// <summary>
		/// Makes this the rotation by <paramref name="degrees"/> about <paramref name="axis"/>. An
		/// axis with no length gives no rotation.
		/// </summary>
		public void SetAngleAxis(float degrees, DALTETECVector3 axis)
		{
			this = AngleAxis(degrees, axis);
		}

		/// <summary>
		/// Makes the quaternion unit length; one with no length becomes the identity.
		/// </summary>
		public void Normalize()
		{
			this = Quaternion.Normalize(this);
		}

		/// <summary>
		/// Rotates <paramref name="v"/> and writes the result to <paramref name="result"/> (which
		/// may be the same variable).
		/// </summary>
		public void Rotate(DALTETECVector3 v, ref DALTETECVector3 result)
		{
			result = this * v;
		}

		/// <summary>
		/// Spherical blend from a to b along the shorter arc; t is held between 0 and 1.
		/// </summary>
		public static DALTETECQuaternion Slerp(DALTETECQuaternion a, DALTETECQuaternion b, float t)
		{
			return Quaternion.Slerp(a, b, t);
		}

		/// <summary>
		/// The rotation b followed by the rotation a.
		/// </summary>
		public static DALTETECQuaternion operator *(DALTETECQuaternion a, DALTETECQuaternion b)
		{
			return (Quaternion)a * (Quaternion)b;
		}

		public static DALTETECVector3 operator *(DALTETECQuaternion q, DALTETECVector3 v)
		{
			return (Quaternion)q * (Vector3)v;
		}

		public static implicit operator Quaternion(DALTETECQuaternion q)
		{
			return new Quaternion(q.x, q.y, q.z, q.w);
		}

		public static implicit operator DALTETECQuaternion(Quaternion q)
		{
			return new DALTETECQuaternion(q.x, q.y, q.z, q.w);
		}
	}
}
