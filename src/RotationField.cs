/*
 * Reads one byte and turns it into a rotation and a scale by looking it up in a fixed table.
 * Deserialize reads the byte from the stream and passes it to VoxMatrixByteToTransform, which
 * fills the public Rotation and Scale fields. Each table value holds quarter-turn counts for x, y
 * and z, plus a mirror flag in w. A byte that is not in the table yields identity rotation and
 * unit scale.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RotationField 
{
    public Quaternion Rotation;
    public Vector3 Scale;
    

    public void Deserialize(BinaryReader br)
    {
        // Consumes exactly one byte from the stream.
        VoxMatrixByteToTransform(br.ReadByte(), out Rotation, out Scale);
    }

    public static void VoxMatrixByteToTransform(byte b, out Quaternion rotation, out Vector3 scale)
    {
        if (MagicByteToTransformMap.ContainsKey(b))
        {
            var d = MagicByteToTransformMap[b];
            // Each component counts quarter turns, so the entry (3, 3, 0, 0) gives Euler angles
            // (270, 270, 0), which Quaternion.Euler applies in z, x, y order.
            rotation = Quaternion.Euler(new Vector3(d.x * 90, d.y * 90, d.z * 90));
            // A w of 0 keeps unit scale, and a w of 1 mirrors x with scale (-1, 1, 1).
            scale = d.w < 0.5f ? Vector3.one : new Vector3(-1, 1, 1);
            return;
        }

        // Bytes not found in the table end up here.
        rotation = Quaternion.identity;
        scale = Vector3.one;
    }
    
    /// <summary>
    /// C# has no octal literals, so keys written with leading zeros are still decimal: 002 is 2 and
    /// 098 is 98. The table holds 48 entries, the first 24 with w 0 and the last 24 with w 1.
    /// </summary>
    private static readonly Dictionary<byte, Vector4> MagicByteToTransformMap = new Dictionary<byte, Vector4>
    {
        { 40, new Vector4(3, 0, 0, 0) },
        { 002, new Vector4(3, 3, 0, 0) },
        { 024, new Vector4(3, 2, 0, 0) },
        { 050, new Vector4(3, 1, 0, 0) },
        { 120, new Vector4(1, 0, 2, 0) },
        { 098, new Vector4(1, 0, 3, 0) },
        { 072, new Vector4(1, 0, 0, 0) },
        { 082, new Vector4(1, 0, 1, 0) },
        { 004, new Vector4(0, 0, 0, 0) },
        { 022, new Vector4(0, 0, 1, 0) },
        { 084, new Vector4(0, 0, 2, 0) },
        { 070, new Vector4(0, 0, 3, 0) },
        { 52, new Vector4(0, 2, 0, 0) },
        { 118, new Vector4(0, 2, 3, 0) },
        { 100, new Vector4(0, 2, 2, 0) },
        { 038, new Vector4(0, 2, 1, 0) },
        { 017, new Vector4(0, 3, 0, 0) },
        { 089, new Vector4(0, 3, 3, 0) },
        { 113, new Vector4(0, 3, 2, 0) },
        { 057, new Vector4(0, 3, 1, 0) },
        { 033, new Vector4(0, 1, 0, 0) },
        { 009, new Vector4(0, 1, 1, 0) },
        { 065, new Vector4(0, 1, 2, 0) },
        { 105, new Vector4(0, 1, 3, 0) },
        { 56, new Vector4(3, 0, 0, 1) },
        { 034, new Vector4(3, 3, 0, 1) },
        { 008, new Vector4(3, 2, 0, 1) },
        { 018, new Vector4(3, 1, 0, 1) },
        { 104, new Vector4(1, 0, 2, 1) },
        { 066, new Vector4(1, 0, 3, 1) },
        { 088, new Vector4(1, 0, 0, 1) },
        { 114, new Vector4(1, 0, 1, 1) },
        { 20, new Vector4(0, 0, 0, 1) },
        { 086, new Vector4(0, 0, 1, 1) },
        { 068, new Vector4(0, 0, 2, 1) },
        { 006, new Vector4(0, 0, 3, 1) },
        { 36, new Vector4(0, 2, 0, 1) },
        { 54, new Vector4(0, 2, 3, 1) },
        { 116, new Vector4(0, 2, 2, 1) },
        { 102, new Vector4(0, 2, 1, 1) },
        { 049, new Vector4(0, 3, 0, 1) },
        { 025, new Vector4(0, 3, 3, 1) },
        { 81, new Vector4(0, 3, 2, 1) },
        { 121, new Vector4(0, 3, 1, 1) },
        { 001, new Vector4(0, 1, 0, 1) },
        { 073, new Vector4(0, 1, 1, 1) },
        { 097, new Vector4(0, 1, 2, 1) },
        { 041, new Vector4(0, 1, 3, 1) }
    };
}
