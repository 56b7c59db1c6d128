using System.Collections.Generic;
using System.IO;

/// <summary>
/// A group node: its children in the file's order.
/// </summary>
public class NGRPChunk : NodeChunk
{
    public List<int> ChildrenNodes;

    protected override void DeserializeContent(BinaryReader br)
    {
        base.DeserializeContent(br);

        int count = br.ReadInt32();
        ChildrenNodes = new List<int>();

        for (int i = 0; i < count; i++)
        {
            ChildrenNodes.Add(br.ReadInt32());
        }
    }
}
