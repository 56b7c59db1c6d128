/*
 * Packs a cell coordinate into three bytes.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Exterminator {

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct byte3 {
        
        public byte x, y, z;

        public byte3(byte ix, byte iy, byte iz) {
            x = ix;
            y = iy;
            z = iz;
        }

        /// <summary>
        /// Each sum is cast to byte, so it wraps: 250 plus 10 gives 4, and 3 plus -5 gives 254.
        /// </summary>
        public static byte3 operator +(byte3 a, Vector3Int b) => new byte3((byte) (a.x + b.x), (byte) (a.y + b.y), (byte) (a.z + b.z));
        
    }
    
}
