using System.IO;

/// <summary>
/// One chunk of a MagicaVoxel .vox file, read from just after its 4-byte id.
/// </summary>
public abstract class Chunk
{
    public int ContentSize;

    public int ChildrenSize;

    /// <summary>
    /// Reads the content and children sizes, then the content, and leaves the reader at the end of
    /// the content, where the children (if any) start. The stream must be seekable.
    /// </summary>
    public void Deserialize(BinaryReader br)
    {
        ContentSize = br.ReadInt32();
        ChildrenSize = br.ReadInt32();

        long contentEnd = br.BaseStream.Position + ContentSize;

        DeserializeContent(br);

        br.BaseStream.Position = contentEnd;
    }

    protected abstract void DeserializeContent(BinaryReader br);
}
