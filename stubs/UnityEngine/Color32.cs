// Stand-in for UnityEngine (Unity's math types), written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An RGBA colour with byte channels 0..255. Converts implicitly from Color:
    /// channel clamped to 0..1, times 255 and rounded. Equals and GetHashCode
    /// compare all four bytes, so it works as a dictionary key.
    /// </summary>
    [Serializable]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float channel)
        {
            return (byte)Math.Round(Mathf.Clamp01(channel) * 255f);
        }

        public override bool Equals(object other)
        {
            return other is Color32 && Equals((Color32)other);
        }

        public bool Equals(Color32 other)
        {
            return r == other.r && g == other.g && b == other.b && a == other.a;
        }

        public override int GetHashCode()
        {
            return r | (g << 8) | (b << 16) | (a << 24);
        }
    }
}
