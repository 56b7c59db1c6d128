/*
 * Holds the working state for building one LOD: the grid going in, then the meshing result, face
 * textures, atlas rects, texture and mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoxelObjectTemporaryData
{
    public int Id;
    
    public int LodIndex;
    
    public LodSettings LodSettings;
    
    public GridData  Grid;
    
    public Mesh Mesh;
    
    public Texture2D Texture;

    /// <summary>
    /// Holds one atlas rect per face; the rect for a vertex is found at its vertex index divided by
    /// 4.
    /// </summary>
    public List<Rect> FaceUvs;

    public VoxelMesher.VoxelMeshingResult MeshingResult;

    public List<FaceTextureData> FaceTextureDatas;
}
