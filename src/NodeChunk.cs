using System.Collections.Generic;
using System.IO;

/// <summary>
/// A node of the scene graph: its id and attributes come first in every node chunk.
/// </summary>
public abstract class NodeChunk : Chunk
{
    public int NodeId;

    protected override void DeserializeContent(BinaryReader br)
    {
        NodeId = br.ReadInt32();

        // The node's attributes are not used.
        ReadDictionary(br);
    }

    /// <summary>
    /// A count, then that many key and value strings.
    /// </summary>
    protected static Dictionary<string, string> ReadDictionary(BinaryReader br)
    {
        int count = br.ReadInt32();
        var dictionary = new Dictionary<string, string>();

        for (int i = 0; i < count; i++)
        {
            var key = new StringField();
            key.Deserialize(br);

            var value = new StringField();
            value.Deserialize(br);

            dictionary[key.Value] = value.Value;
        }

        return dictionary;
    }
}
