using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Turns a MagicaVoxel .vox stream into the chunks that the MAIN chunk holds, in file order.
/// </summary>
public static class VoxReader
{
    /// <summary>
    /// Chunks of ids other than SIZE, XYZI, RGBA, nTRN, nGRP and nSHP are skipped by their sizes.
    /// The stream must be seekable.
    /// </summary>
    public static List<Chunk> Read(Stream stream)
    {
        var br = new BinaryReader(stream);

        if (ReadId(br) != "VOX ")
        {
            throw new InvalidDataException("The stream is not a .vox file.");
        }

        // Version.
        br.ReadInt32();

        if (ReadId(br) != "MAIN")
        {
            throw new InvalidDataException("The MAIN chunk is missing.");
        }

        int mainContentSize = br.ReadInt32();
        int mainChildrenSize = br.ReadInt32();

        Skip(br, mainContentSize);

        long end = stream.Position + mainChildrenSize;
        var chunks = new List<Chunk>();

        while (stream.Position < end)
        {
            Chunk chunk = CreateChunk(ReadId(br));

            if (chunk == null)
            {
                int contentSize = br.ReadInt32();
                int childrenSize = br.ReadInt32();

                Skip(br, (long)contentSize + childrenSize);

                continue;
            }

            chunk.Deserialize(br);
            Skip(br, chunk.ChildrenSize);

            chunks.Add(chunk);
        }

        return chunks;
    }

    private static Chunk CreateChunk(string id)
    {
        switch (id)
        {
            case "SIZE":
                return new SizeChunk();
            case "XYZI":
                return new XYZIChunk();
            case "RGBA":
                return new RGBAChunk();
            case "nTRN":
                return new NTRNChunk();
            case "nGRP":
                return new NGRPChunk();
            case "nSHP":
                return new NSHPChunk();
            default:
                return null;
        }
    }

    private static string ReadId(BinaryReader br)
    {
        return Encoding.ASCII.GetString(br.ReadBytes(4));
    }

    private static void Skip(BinaryReader br, long count)
    {
        br.BaseStream.Position += count;
    }
}
