// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 2D rectangle stored as x, y, width and height. Setting xMin/yMin/min moves that edge and
    /// keeps the far edge (max) where it is; setting xMax/yMax/max keeps min.
    /// A negative width or height is kept as it is (xMax &lt; xMin).
    /// </summary>
    [Serializable]
    public struct Rect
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
        }

        public float y
        {
            get { return _y; }
        }

        public float width
        {
            get { return _width; }
        }

        public float height
        {
            get { return _height; }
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
    }
}
