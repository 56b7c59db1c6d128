/*
 * Per-cell pair of a side bit set, for which SetSide and ClearSide treat each Side as a mask, and
 * a byte Value; cells with Value zero start no face.
 */
using System.Runtime.InteropServices;

namespace Exterminator {

    [StructLayout(LayoutKind.Sequential)]
    public struct FractureVisibilityData {
        
        public byte Visibility, Value;

        public FractureVisibilityData(byte visibility, byte value) {
            Visibility = visibility;
            Value = value;
        }

        public void SetSide(Side side) {
            Visibility |= (byte)side;
        }
        public void ClearSide(Side side) {
            Visibility &= (byte) ~(byte)side;
        }
        
    }
    
}
