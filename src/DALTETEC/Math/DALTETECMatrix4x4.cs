using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// An affine transform: three axis columns (xAxis, yAxis, zAxis) and a position; the bottom
	/// row is always (0, 0, 0, 1). A new matrix has zero axes and position until they are set.
	/// </summary>
	public struct DALTETECMatrix4x4
	{
		private DALTETECVector3 _xAxis;
		private DALTETECVector3 _yAxis;
		private DALTETECVector3 _zAxis;
		private DALTETECVector3 _position;

		public DALTETECVector3 xAxis
		{
			get { return _xAxis; }
			set { _xAxis = value; }
		}

		public DALTETECVector3 yAxis
		{
			get { return _yAxis; }
			set { _yAxis = value; }
		}

		public DALTETECVector3 zAxis
		{
			get { return _zAxis; }
			set { _zAxis = value; }
		}

		public DALTETECVector3 position
		{
			get { return _position; }
			set { _position = value; }
		}

		/// <summary>
		/// The rotation that turns the world axes to this matrix's axes. Getting it looks along
		/// zAxis with yAxis as the up hint (so axes that are not quite at right angles still give
		/// a proper rotation), or with a hint built from xAxis when yAxis lies along zAxis;
		/// setting it replaces the three axes and keeps the position.
		/// </summary>
		public DALTETECQuaternion rotation
		{
			get
			{
				DALTETECVector3 f = _zAxis;
				f.Normalize();
				DALTETECVector3 up = _yAxis;
				if (DALTETECVector3.Cross(up, f).sqrMagnitude <= DALTETECMath.SqrEpsilon)
				{
					up = DALTETECVector3.Cross(f, _xAxis);
				}
				return Quaternion.LookRotation(_zAxis, up);
			}
			set
			{
				Quaternion q = Quaternion.Normalize(value);
				_xAxis = q * Vector3.right;
				_yAxis = q * Vector3.up;
				_zAxis = q * Vector3.forward;
			}
		}

		/// <summary>
		/// Transforms a direction: the axes only, no position.
		/// </summary>
		public DALTETECVector3 MultiplyVector(DALTETECVector3 v)
		{
			return _xAxis * v.x + _yAxis * v.y + _zAxis * v.z;
		}

		/// <summary>
		/// Transforms a point: the axes, then the position.
		/// </summary>
		public static DALTETECVector3 operator *(DALTETECMatrix4x4 m, DALTETECVector3 v)
		{
			return m.MultiplyVector(v) + m._position;
		}
	}
}
