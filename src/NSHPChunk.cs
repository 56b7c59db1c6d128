using System.Collections.Generic;
using System.IO;

/// <summary>
/// A shape node: the models it shows, by their index in the file.
/// </summary>
public class NSHPChunk : NodeChunk
{
    public List<int> ModelIds;

    protected override void DeserializeContent(BinaryReader br)
    {
        base.DeserializeContent(br);

        int count = br.ReadInt32();
        ModelIds = new List<int>();

        for (int i = 0; i < count; i++)
        {
            ModelIds.Add(br.ReadInt32());

            // The model's attributes are not used.
            ReadDictionary(br);
        }
    }
}
