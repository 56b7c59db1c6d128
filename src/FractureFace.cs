/*
 * Describes a face by byte-sized position and size plus a Side, whose values are single bit flags.
 */
using System.Runtime.InteropServices;
using Exterminator;

public enum Side : byte
{
    Left = 1,
    Right = 2,
    Down = 4,
    Up = 8,
    Back = 16,
    Forward = 32,
}

[StructLayout(LayoutKind.Sequential)]
public struct FractureFace
{
    public byte3 Position;
    public byte2 Size;
    public Side Side;
}
