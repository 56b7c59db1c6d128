using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// A transform node: one child and a transform for each animation frame.
/// </summary>
public class NTRNChunk : NodeChunk
{
    public class Frame
    {
        public Vector3 Translation;
        public Quaternion Rotation;
        public Vector3 Scale;
    }

    public int ChildNodeId;

    public List<Frame> Frames;

    protected override void DeserializeContent(BinaryReader br)
    {
        base.DeserializeContent(br);

        ChildNodeId = br.ReadInt32();

        // Reserved id, then layer id.
        br.ReadInt32();
        br.ReadInt32();

        int frameCount = br.ReadInt32();
        Frames = new List<Frame>();

        for (int i = 0; i < frameCount; i++)
        {
            Frames.Add(ReadFrame(ReadDictionary(br)));
        }
    }

    /// <summary>
    /// "_t" holds "x y z" in the file's axes, swapped here into Y-up like the voxel positions;
    /// "_r" holds the rotation byte. Missing keys give zero translation, identity and unit scale.
    /// </summary>
    private static Frame ReadFrame(Dictionary<string, string> attributes)
    {
        var frame = new Frame { Rotation = Quaternion.identity, Scale = Vector3.one };

        if (attributes.TryGetValue("_t", out string translation))
        {
            string[] values = translation.Split(' ');

            frame.Translation = new Vector3(
                int.Parse(values[0], CultureInfo.InvariantCulture),
                int.Parse(values[2], CultureInfo.InvariantCulture),
                int.Parse(values[1], CultureInfo.InvariantCulture));
        }

        if (attributes.TryGetValue("_r", out string rotation))
        {
            RotationField.VoxMatrixByteToTransform(byte.Parse(rotation, CultureInfo.InvariantCulture), out frame.Rotation, out frame.Scale);
        }

        return frame;
    }
}
