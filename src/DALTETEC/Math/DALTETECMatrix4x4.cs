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
		/// a proper rotation); setting it replaces the three axes and keeps the position.
		/// </summary>
		public DALTETECQuaternion rotation
		{
			get
			{
				DALTETECVector3 f = _zAxis;
				if (f.Normalize() <= DALTETECMath.Epsilon)
				{
					return new DALTETECQuaternion(0.0f, 0.0f, 0.0f, 1.0f);
				}
				DALTETECVector3 r = DALTETECVector3.Cross(_yAxis, f);
				if (r.Normalize() <= DALTETECMath.Epsilon)
				{
					// No usable up hint: take the x axis to rebuild the frame.
					DALTETECVector3 u0 = DALTETECVector3.Cross(f, _xAxis);
					if (u0.Normalize() <= DALTETECMath.Epsilon)
					{
						u0 = System.MathF.Abs(f.y) < 0.9f ? DALTETECVector3.up : DALTETECVector3.forward;
					}
					r = DALTETECVector3.Cross(u0, f);
					r.Normalize();
				}
				DALTETECVector3 u = DALTETECVector3.Cross(f, r);
				return FromAxes(r, u, f);
			}
			set
			{
				DALTETECQuaternion q = value;
				q.Normalize();
				_xAxis = q * new DALTETECVector3(1.0f, 0.0f, 0.0f);
				_yAxis = q * new DALTETECVector3(0.0f, 1.0f, 0.0f);
				_zAxis = q * new DALTETECVector3(0.0f, 0.0f, 1.0f);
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

		// Quaternion of the rotation matrix whose columns are the orthonormal axes r, u, f.
		private static DALTETECQuaternion FromAxes(DALTETECVector3 r, DALTETECVector3 u, DALTETECVector3 f)
		{
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;

			DALTETECQuaternion q;
			float trace = m00 + m11 + m22;
			if (trace > 0.0f)
			{
				float s = System.MathF.Sqrt(trace + 1.0f) * 2.0f;
				q = new DALTETECQuaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = System.MathF.Sqrt(1.0f + m00 - m11 - m22) * 2.0f;
				q = new DALTETECQuaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = System.MathF.Sqrt(1.0f + m11 - m00 - m22) * 2.0f;
				q = new DALTETECQuaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = System.MathF.Sqrt(1.0f + m22 - m00 - m11) * 2.0f;
				q = new DALTETECQuaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			q.Normalize();
			return q;
		}
	}
}
