// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 4x4 float matrix acting on column vectors (M * v). Field mRC is row R, column C; the
    /// single-index indexer is column-major (index = row + column * 4). TRS(t, r, s) = T * R * S.
    /// </summary>
    [Serializable]
    public struct Matrix4x4
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;

        public float m01;
        public float m11;
        public float m21;
        public float m31;

        public float m02;
        public float m12;
        public float m22;
        public float m32;

        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        /// <summary>Column-major: index = row + column * 4.</summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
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
            set
            {
                switch (index)
                {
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

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public Matrix4x4 inverse { get { return Inverse(this); } }

        /// <summary>Transforms a point, including the projective divide by w.</summary>
        public Vector3 MultiplyPoint(Vector3 point)
        {
            float rx = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            float ry = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            float rz = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            float rw = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            float inv = 1f / rw;
            return new Vector3(rx * inv, ry * inv, rz * inv);
        }

        /// <summary>Transforms a point by the upper 3x4 part (no projective divide).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        /// <summary>Rotation matrix of the (normalized) quaternion q.</summary>
        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            Matrix4x4 m = identity;
            m.m00 = 1f - 2f * (y * y + z * z);
            m.m01 = 2f * (x * y - w * z);
            m.m02 = 2f * (x * z + w * y);
            m.m10 = 2f * (x * y + w * z);
            m.m11 = 1f - 2f * (x * x + z * z);
            m.m12 = 2f * (y * z - w * x);
            m.m20 = 2f * (x * z - w * y);
            m.m21 = 2f * (y * z + w * x);
            m.m22 = 1f - 2f * (x * x + y * y);
            return m;
        }

        /// <summary>Scales, then rotates, then translates: T * R * S.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            return m;
        }

        /// <summary>The inverse matrix, or zero when the matrix is singular.</summary>
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double[] a = ToArray(m);
            double[] cof = Cofactors(a);
            double det = a[0] * cof[0] + a[1] * cof[1] + a[2] * cof[2] + a[3] * cof[3];
            if (det == 0.0 || double.IsNaN(det))
            {
                return zero;
            }
            double invDet = 1.0 / det;
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    // The inverse is the transposed cofactor matrix divided by the determinant.
                    r[row, column] = (float)(cof[column * 4 + row] * invDet);
                }
            }
            return r;
        }

        // Row-major copy: a[row * 4 + column].
        private static double[] ToArray(Matrix4x4 m)
        {
            double[] a = new double[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    a[row * 4 + column] = m[row, column];
                }
            }
            return a;
        }

        // Cofactor matrix of a row-major 4x4 array, also row-major.
        private static double[] Cofactors(double[] a)
        {
            double[] cof = new double[16];
            double[] minor = new double[9];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    int k = 0;
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == row)
                        {
                            continue;
                        }
                        for (int c = 0; c < 4; c++)
                        {
                            if (c == column)
                            {
                                continue;
                            }
                            minor[k++] = a[r * 4 + c];
                        }
                    }
                    double det3 =
                        minor[0] * (minor[4] * minor[8] - minor[5] * minor[7])
                        - minor[1] * (minor[3] * minor[8] - minor[5] * minor[6])
                        + minor[2] * (minor[3] * minor[7] - minor[4] * minor[6]);
                    cof[row * 4 + column] = ((row + column) % 2 == 0) ? det3 : -det3;
                }
            }
            return cof;
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    r[row, column] =
                        lhs[row, 0] * rhs[0, column]
                        + lhs[row, 1] * rhs[1, column]
                        + lhs[row, 2] * rhs[2, column]
                        + lhs[row, 3] * rhs[3, column];
                }
            }
            return r;
        }
    }
}
