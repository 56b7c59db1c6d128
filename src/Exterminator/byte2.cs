/*
 * Pair of bytes holding a face's extents along its two in-plane axes.
 */
using System;
using System.Runtime.InteropServices;

namespace Exterminator {

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct byte2 {
        
        public byte x, y;

        public byte2(byte ix, byte iy) {
            x = ix;
            y = iy;
        }
        
    }
    
}
