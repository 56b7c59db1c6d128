/*
 * Reads a model's voxel list: a 32-bit count, then four bytes per voxel giving its position and
 * palette index, with the file's y and z swapped.
 */
using System.IO;
using UnityEngine;

public class XYZIChunk : Chunk
{
    public int VoxelCount;
    
    public Voxel[] Voxels;
  
    protected override void DeserializeContent(BinaryReader br)
    {
        VoxelCount = br.ReadInt32();

        // Each voxel takes four bytes, so on a seekable stream the count cannot exceed the
        // remaining length divided by 4.
        if (VoxelCount < 0 || (br.BaseStream.CanSeek && VoxelCount > (br.BaseStream.Length - br.BaseStream.Position) / 4))
        {
            throw new InvalidDataException("Voxel count " + VoxelCount + " does not match the remaining data.");
        }
        
        Voxels = new Voxel[VoxelCount];

        for (int i = 0; i < VoxelCount; i++)
        {
            Voxel voxel = new Voxel();
            
            
            var position = new Vector3Int(br.ReadByte(), br.ReadByte(), br.ReadByte());
            
            // File position (x, y, z) becomes (x, z, y), the same swap SizeChunk applies, so file
            // voxel (1, 2, 3) lands at (1, 3, 2).
            voxel.Position = new Vector3Int(position.x, position.z, position.y);
            
            voxel.Value = br.ReadByte();

            Voxels[i] = voxel;
        }
    }
}
