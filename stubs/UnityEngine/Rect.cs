// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 2D rectangle stored as x, y, width and height. Setting xMin/yMin/min moves that edge and
    /// keeps the far edge (max) where it is; setting xMax/yMax/max keeps min. Contains is half-open:
    /// min inclusive, max exclusive. A negative width or height is kept as it is (xMax &lt; xMin).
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

        public Rect(Vector2 position, Vector2 size)
        {
            _x = position.x;
            _y = position.y;
            _width = size.x;
            _height = size.y;
        }

        public Rect(Rect source)
        {
            _x = source._x;
            _y = source._y;
            _width = source._width;
            _height = source._height;
        }

        public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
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

        public Vector2 position
        {
            get { return new Vector2(_x, _y); }
            set
            {
                _x = value.x;
                _y = value.y;
            }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set
            {
                _width = value.x;
                _height = value.y;
            }
        }

        /// <summary>Moving the centre keeps the size.</summary>
        public Vector2 center
        {
            get { return new Vector2(_x + _width * 0.5f, _y + _height * 0.5f); }
            set
            {
                _x = value.x - _width * 0.5f;
                _y = value.y - _height * 0.5f;
            }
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

        public void Set(float newX, float newY, float newWidth, float newHeight)
        {
            _x = newX;
            _y = newY;
            _width = newWidth;
            _height = newHeight;
        }

        /// <summary>True when point is within [xMin, xMax) x [yMin, yMax).</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        /// <summary>Uses only x and y of the point.</summary>
        public bool Contains(Vector3 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        /// <summary>True when the two rectangles share some area (touching edges do not count).</summary>
        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public static bool operator ==(Rect lhs, Rect rhs)
        {
            return lhs._x == rhs._x && lhs._y == rhs._y && lhs._width == rhs._width && lhs._height == rhs._height;
        }

        public static bool operator !=(Rect lhs, Rect rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Rect && Equals((Rect)other);
        }

        public bool Equals(Rect other)
        {
            return _x.Equals(other._x) && _y.Equals(other._y) && _width.Equals(other._width) && _height.Equals(other._height);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_x, _y, _width, _height);
        }

        /// <summary>Formats like "(x:0.00, y:0.00, width:1.00, height:1.00)".</summary>
        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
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
