// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 2D rectangle stored as x, y, width and height. Setting xMin/yMin/min moves that edge and
    /// keeps the far edge (max) where it is; setting xMax/yMax/max keeps min.
    /// A negative width or height is kept as it is (xMax &lt; xMin).
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>, IFormattable
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;

        public Rect(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public float x
        {
            get { return _x; }
            set { _x = value; }
        }

        public float y
        {
            get { return _y; }
            set { _y = value; }
        }

        public float width
        {
            get { return _width; }
            set { _width = value; }
        }

        public float height
        {
            get { return _height; }
            set { _height = value; }
        }

        public float xMin
        {
            get { return _x; }
            set
            {
                float oldXMax = xMax;
                _x = value;
                _width = oldXMax - _x;
            }
        }

        public float yMin
        {
            get { return _y; }
            set
            {
                float oldYMax = yMax;
                _y = value;
                _height = oldYMax - _y;
            }
        }

        public float xMax
        {
            get { return _x + _width; }
            set { _width = value - _x; }
        }

        public float yMax
        {
            get { return _y + _height; }
            set { _height = value - _y; }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
            set
            {
                xMin = value.x;
                yMin = value.y;
            }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
            set
            {
                xMax = value.x;
                yMax = value.y;
            }
        }

        public bool Equals(Rect other)
        {
            return _x.Equals(other._x) && _y.Equals(other._y) && _width.Equals(other._width) && _height.Equals(other._height);
        }

        /// <summary>Formats like "(x:0.00, y:0.00, width:1.00, height:1.00)".</summary>
        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return "(x:" + _x.ToString(format, formatProvider) + ", y:" + _y.ToString(format, formatProvider)
                + ", width:" + _width.ToString(format, formatProvider) + ", height:" + _height.ToString(format, formatProvider) + ")";
        }
    }
}
