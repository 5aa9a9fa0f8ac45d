// Stand-in for the Unity engine (UnityEngine): 4x4 matrix type. Not the engine's code.
using System;

namespace UnityEngine {
	/// <summary>
	/// Stores a 4x4 matrix in sixteen fields named mXY for row X and column Y; the indexer maps
	/// [row, column] to row + column * 4 and throws when that index falls outside 0 to 15, and
	/// transpose, inverse and the products go through it, while TRS, Ortho and Perspective set
	/// fields directly.
	/// </summary>
	public struct Matrix4x4 {
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public float this[int row, int column] {
			get {
				switch (row + column * 4) {
				case 0: return m00;
				case 1: return m10;
				case 2: return m20;
				case 3: return m30;
				case 4: return m01;
				case 5: return m11;
				case 6: return m21;
				case 7: return m31;
				case 8: return m02;
				case 9: return m12;
				case 10: return m22;
				case 11: return m32;
				case 12: return m03;
				case 13: return m13;
				case 14: return m23;
				case 15: return m33;
				default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set {
				switch (row + column * 4) {
				case 0: m00 = value; break;
				case 1: m10 = value; break;
				case 2: m20 = value; break;
				case 3: m30 = value; break;
				case 4: m01 = value; break;
				case 5: m11 = value; break;
				case 6: m21 = value; break;
				case 7: m31 = value; break;
				case 8: m02 = value; break;
				case 9: m12 = value; break;
				case 10: m22 = value; break;
				case 11: m32 = value; break;
				case 12: m03 = value; break;
				case 13: m13 = value; break;
				case 14: m23 = value; break;
				case 15: m33 = value; break;
				default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public static Matrix4x4 identity {
			get {
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			float x = q.x, y = q.y, z = q.z, w = q.w;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = (1f - 2f * (y * y + z * z)) * s.x;
			m.m10 = 2f * (x * y + w * z) * s.x;
			m.m20 = 2f * (x * z - w * y) * s.x;
			m.m01 = 2f * (x * y - w * z) * s.y;
			m.m11 = (1f - 2f * (x * x + z * z)) * s.y;
			m.m21 = 2f * (y * z + w * x) * s.y;
			m.m02 = 2f * (x * z + w * y) * s.z;
			m.m12 = 2f * (y * z - w * x) * s.z;
			m.m22 = (1f - 2f * (x * x + y * y)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public Matrix4x4 transpose {
			get {
				Matrix4x4 r = new Matrix4x4();
				for (int i = 0; i < 4; i++) {
					for (int j = 0; j < 4; j++) {
						r[i, j] = this[j, i];
					}
				}
				return r;
			}
		}

		public Matrix4x4 inverse {
			get {
				float[] a = new float[16];
				for (int i = 0; i < 16; i++) {
					a[i] = this[i / 4, i % 4];
				}
				float[] inv = new float[16];
				inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
				inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
				inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
				inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
				inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
				inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
				inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
				inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
				inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
				inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
				inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
				inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
				inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
				inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
				inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
				inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
				float det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
				if (det == 0f) {
					return zero;
				}
				Matrix4x4 r = new Matrix4x4();
				for (int i = 0; i < 16; i++) {
					r[i / 4, i % 4] = inv[i] / det;
				}
				return r;
			}
		}

		public Vector3 MultiplyPoint(Vector3 v) {
			float x = m00 * v.x + m01 * v.y + m02 * v.z + m03;
			float y = m10 * v.x + m11 * v.y + m12 * v.z + m13;
			float z = m20 * v.x + m21 * v.y + m22 * v.z + m23;
			float w = 1f / (m30 * v.x + m31 * v.y + m32 * v.z + m33);
			return new Vector3(x * w, y * w, z * w);
		}

		public Vector3 MultiplyPoint3x4(Vector3 v) {
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z + m03,
				m10 * v.x + m11 * v.y + m12 * v.z + m13,
				m20 * v.x + m21 * v.y + m22 * v.z + m23);
		}

		public Vector3 MultiplyVector(Vector3 v) {
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public Vector4 GetColumn(int i) { return new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]); }
		public Vector4 GetRow(int i) { return new Vector4(this[i, 0], this[i, 1], this[i, 2], this[i, 3]); }

		public void SetColumn(int i, Vector4 v) {
			this[0, i] = v.x;
			this[1, i] = v.y;
			this[2, i] = v.z;
			this[3, i] = v.w;
		}

		public void SetRow(int i, Vector4 v) {
			this[i, 0] = v.x;
			this[i, 1] = v.y;
			this[i, 2] = v.z;
			this[i, 3] = v.w;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++) {
				for (int j = 0; j < 4; j++) {
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
				}
			}
			return r;
		}

		public static Vector4 operator *(Matrix4x4 m, Vector4 v) {
			return new Vector4(
				m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
				m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
				m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}

		public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar) {
			Matrix4x4 m = identity;
			m.m00 = 2f / (right - left);
			m.m11 = 2f / (top - bottom);
			m.m22 = -2f / (zFar - zNear);
			m.m03 = -(right + left) / (right - left);
			m.m13 = -(top + bottom) / (top - bottom);
			m.m23 = -(zFar + zNear) / (zFar - zNear);
			return m;
		}

		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar) {
			float cot = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = cot / aspect;
			m.m11 = cot;
			m.m22 = (zFar + zNear) / (zNear - zFar);
			m.m23 = 2f * zFar * zNear / (zNear - zFar);
			m.m32 = -1f;
			return m;
		}
	}
}
