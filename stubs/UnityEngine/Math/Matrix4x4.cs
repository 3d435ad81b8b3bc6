// Engine stand-in: Matrix4x4, Unity's 4x4 transform matrix (column vectors, m[row, col]).
using System;

namespace UnityEngine
{
	/// <summary>
	/// ToString is not overridden, so it gives the type name, where Unity's Matrix4x4 prints its
	/// four rows of numbers.
	/// </summary>
	[Serializable]
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public float this[int row, int column]
		{
			get
			{
				switch (row * 4 + column)
				{
					case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
					case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
					case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
					case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (row * 4 + column)
				{
					case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
					case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
					case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
					case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
			float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
			Matrix4x4 m = default;
			m.m00 = (1f - 2f * (yy + zz)) * s.x; m.m01 = 2f * (xy - wz) * s.y; m.m02 = 2f * (xz + wy) * s.z; m.m03 = pos.x;
			m.m10 = 2f * (xy + wz) * s.x; m.m11 = (1f - 2f * (xx + zz)) * s.y; m.m12 = 2f * (yz - wx) * s.z; m.m13 = pos.y;
			m.m20 = 2f * (xz - wy) * s.x; m.m21 = 2f * (yz + wx) * s.y; m.m22 = (1f - 2f * (xx + yy)) * s.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		// General inverse by cofactors; a singular matrix gives the zero matrix.
		public Matrix4x4 inverse
		{
			get
			{
				float[] a = new float[16], r = new float[16];
				for (int i = 0; i < 16; i++) a[i] = this[i / 4, i % 4];
				for (int i = 0; i < 16; i++)
				{
					int row = i / 4, col = i % 4;
					// Entry (row, col) of the inverse is the cofactor of (col, row) over the determinant.
					r[i] = Cofactor(a, col, row);
				}
				float det = a[0] * r[0] + a[1] * r[4] + a[2] * r[8] + a[3] * r[12];
				Matrix4x4 m = default;
				if (det == 0f) return m;
				for (int i = 0; i < 16; i++) m[i / 4, i % 4] = r[i] / det;
				return m;
			}
		}

		static float Cofactor(float[] a, int row, int col)
		{
			int[] rs = new int[3], cs = new int[3];
			for (int i = 0, j = 0, k = 0; i < 4; i++)
			{
				if (i != row) rs[j++] = i;
				if (i != col) cs[k++] = i;
			}
			float minor = 0f;
			for (int p = 0; p < 3; p++)
				minor += a[rs[0] * 4 + cs[p]] * (a[rs[1] * 4 + cs[(p + 1) % 3]] * a[rs[2] * 4 + cs[(p + 2) % 3]] - a[rs[1] * 4 + cs[(p + 2) % 3]] * a[rs[2] * 4 + cs[(p + 1) % 3]]);
			return (row + col) % 2 == 0 ? minor : -minor;
		}

		public Vector3 MultiplyPoint(Vector3 p)
		{
			Vector3 r = MultiplyPoint3x4(p);
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			return r / w;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = default;
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}

		public static Vector4 operator *(Matrix4x4 m, Vector4 v)
		{
			return new Vector4(
				m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
				m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
				m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}
	}
}
