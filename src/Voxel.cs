/*
 * A grid position paired with one byte value, with field order fixed by sequential layout.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public struct Voxel
{
    public Vector3Int Position;
    public byte Value;
}
