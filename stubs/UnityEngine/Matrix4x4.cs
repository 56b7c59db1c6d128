// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The placement a Transform gives: only affine maps occur here (TRS, their products and
    /// inverses), so the stand-in keeps where the three unit axes and the origin go, and
    /// MultiplyPoint maps p to Origin + AxisX * p.x + AxisY * p.y + AxisZ * p.z.
    /// </summary>
    public struct Matrix4x4
    {
        private readonly Vector3 _axisX;
        private readonly Vector3 _axisY;
        private readonly Vector3 _axisZ;
        private readonly Vector3 _origin;

        private Matrix4x4(Vector3 axisX, Vector3 axisY, Vector3 axisZ, Vector3 origin)
        {
            _axisX = axisX;
            _axisY = axisY;
            _axisZ = axisZ;
            _origin = origin;
        }

        /// <summary>Scales by s, then rotates by q, then moves by pos.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4(q * new Vector3(s.x, 0f, 0f), q * new Vector3(0f, s.y, 0f), q * new Vector3(0f, 0f, s.z), pos);
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            return _origin + Direction(point);
        }

        // The linear part alone: where the vector goes, without the move.
        private Vector3 Direction(Vector3 v)
        {
            return _axisX * v.x + _axisY * v.y + _axisZ * v.z;
        }

        /// <summary>The map that undoes this one; everything goes to the origin when an axis collapsed.</summary>
        public Matrix4x4 inverse
        {
            get
            {
                // The rows of the inverse linear part are the cross products of the other two axes
                // over the volume the three axes span.
                var rowX = Vector3.Cross(_axisY, _axisZ);
                var rowY = Vector3.Cross(_axisZ, _axisX);
                var rowZ = Vector3.Cross(_axisX, _axisY);
                float volume = Vector3.Dot(_axisX, rowX);
                if (volume == 0f || float.IsNaN(volume))
                {
                    return new Matrix4x4();
                }
                rowX /= volume;
                rowY /= volume;
                rowZ /= volume;
                var axisX = new Vector3(rowX.x, rowY.x, rowZ.x);
                var axisY = new Vector3(rowX.y, rowY.y, rowZ.y);
                var axisZ = new Vector3(rowX.z, rowY.z, rowZ.z);
                var undone = new Matrix4x4(axisX, axisY, axisZ, Vector3.zero);
                return new Matrix4x4(axisX, axisY, axisZ, -undone.Direction(_origin));
            }
        }

        /// <summary>Applies rhs first, then lhs.</summary>
        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return new Matrix4x4(lhs.Direction(rhs._axisX), lhs.Direction(rhs._axisY), lhs.Direction(rhs._axisZ), lhs.MultiplyPoint(rhs._origin));
        }
    }
}
