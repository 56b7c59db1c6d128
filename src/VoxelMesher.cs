/*
 * Turns a flat byte grid of voxels, where zero means empty, into quad mesh data and optionally a
 * Unity Mesh. GenerateMeshData stores the grid and settings in fields. CalculateVisibility then
 * marks each solid cell's sides that touch empty space or the grid edge and, when enabled, packs
 * per-corner occlusion values. GenerateFaces greedily merges matching neighbouring sides into
 * rectangles, and CreateSlice writes each rectangle into preallocated arrays through the shared
 * _vertexIndex and _triangleIndex cursors. GenerateMesh copies those arrays into a Mesh. All
 * working state lives in instance fields, so overlapping calls on one instance would overwrite
 * each other's state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class VoxelMesher
{
    /// <summary>
    /// Above this vertex count GenerateMesh switches to 32-bit indices. 16-bit indices can address
    /// at most 65535 vertices, so this threshold stays below that limit.
    /// </summary>
    public const int MaxVertexCount = 64000;
    /// <summary>
    /// Upper bound on each side of a merged face, in voxels. ClampFaceSize applies it only after
    /// the rectangle has been measured.
    /// </summary>
    public const int MaxFaceSize = 256;
    
    /// <summary>
    /// Output buffers. InitializeArrays allocates new ones on every non-empty call, so a returned
    /// VoxelMeshingResult keeps its own arrays after later calls.
    /// </summary>
    private Vector3[] _vertices;
    private Color32[] _colors;
    private int[] _triangles;
    private Vector3[] _normals;
    private Vector2[] _uvs;
    /// <summary>
    /// Write cursors into the buffers: each CreateSlice writes 4 vertices at _vertexIndex and 6
    /// indices at _triangleIndex, then advances both.
    /// </summary>
    private int _vertexIndex;
    private int _triangleIndex;
    /// <summary>
    /// Inputs of the current GenerateMeshData call. Every cell lookup goes through Index, which
    /// depends on _size.
    /// </summary>
    private byte[] _grid;
    private Vector3Int _size;
    /// <summary>
    /// Multiplies every vertex position and is replaced by the argument on each GenerateMeshData
    /// call. For example, 0.2 turns a voxel corner at 6 into 1.2.
    /// </summary>
    private float _scaleMultiplier = 0.2f;
    /// <summary>
    /// When false, no colours are written and every side's occlusion byte stays 255, so face
    /// merging effectively ignores occlusion.
    /// </summary>
    private bool _perVertexAmbientOcclusion;

    /// <summary>
    /// Returns null when grid has no nonzero byte, including a zero-length grid, and does so before
    /// any field is touched. grid must hold at least size.x*size.y*size.z entries in x-fastest
    /// order (see Index). A size with a zero component yields a result whose arrays are all empty.
    /// </summary>
    public VoxelMeshingResult GenerateMeshData(
        byte[] grid,
        Vector3Int size,
        float scaleMultiplier,
        bool perVertexAmbientOcclusion)
    {
        var isNotEmpty = false;
        for (var i = 0; i < grid.Length; i++)
        {
            if (grid[i] == 0)
            {
                continue;
            }
            
            isNotEmpty = true;
            break;
        }
        
        if (!isNotEmpty)
        {
            return null;
        }
        
        // The fields must be set before GenerateFaces, because CalculateVisibility, Index and the
        // slice writers read them instead of taking parameters.
        _grid = grid;
        _size = size;
        _scaleMultiplier = scaleMultiplier;
        _perVertexAmbientOcclusion = perVertexAmbientOcclusion;

        // faces contains only non-null merged rectangles, so its count is exactly the number of
        // quads to emit.
        var faces = GenerateFaces();
        var quadCount = faces.Count;
        InitializeArrays(quadCount);
        
        // The cursors restart at zero because the arrays were just reallocated for this face
        // count.
        _vertexIndex = 0;
        _triangleIndex = 0;

        // Создание вершин, UV-развёртки и нормалей
        for (var i = 0; i < quadCount; i++)
        {
            var face = faces[i];
            CreateSlice(face);
        }

        // Each face wrote exactly 4 vertices and 6 indices, so all arrays are filled completely.
        // Faces[i] owns vertices 4i to 4i+3 and indices 6i to 6i+5.
        return new VoxelMeshingResult
        {
            Vertices = _vertices,
            Colors = _colors,
            Triangles = _triangles,
            Normals = _normals,
            Uvs = _uvs,
            Faces = faces.ToArray()
        };
    }

    /// <summary>
    /// Returns null for a null result or for one without vertices.
    /// </summary>
    public Mesh GenerateMesh(VoxelMeshingResult result)
    {
        if (result?.Vertices == null)
        {
            return null;
        }
        
        // Object initializers assign in the listed order, so indexFormat is set before triangles.
        // For example, 70000 vertices is more than 64000 and selects UInt32, so indices above
        // 65535 can be stored.
        var mesh = new Mesh
        {
            indexFormat = result.Vertices.Length > MaxVertexCount ? IndexFormat.UInt32 : IndexFormat.UInt16,
            vertices = result.Vertices,
            colors32 = result.Colors,
            triangles = result.Triangles,
            normals = result.Normals,
            uv = result.Uvs
        };

        // Bounds are computed from the vertex positions assigned above.
        mesh.RecalculateBounds();

        return mesh;
    }

    /// <summary>
    /// Greedily grows a Left or Right face from (x,y,z). It first extends along +y while cells
    /// match, then along +z one full column at a time, stopping at the first column that contains
    /// any non-matching cell. Size holds (height along y, depth along z). Returns null when this
    /// side of the start cell is not visible, including when an earlier face has already cleared
    /// it.
    /// </summary>
    private Face GenerateOptimalFaceX(int x, int y, int z, bool left, VisibilityData[] tab, Vector3Int size)
    {
        var data = tab[Index(x, y, z)];
        var side = left ? Side.Left : Side.Right;
        // The start cell's whole occlusion byte for this side is the merge key: neighbours join
        // only if their byte is identical.
        var ambientOcclusion = data.GetAmbientOcclusion(side);
        
        if ((data.Visibility & (byte)side) == 0)
        {
            return null;
        }
        
        var h = 1;
        var d = 1;
        
        // Example: starting at y=2, if y=3 and y=4 match and y=5 does not, h ends at 3.
        for (var i = y + 1; i < size.y; i++)
        {
            if (!IsCorrect(x, i, z, side, tab, ambientOcclusion))
            {
                break;
            }
            
            h++;
        }
        
        // goto leaves both loops at once, so d counts only columns whose entire range y..y+h-1
        // matched.
        for (var j = z + 1; j < size.z; j++)
        {
            for (var i = y; i < y + h; i++)
            {
                if (!IsCorrect(x, i, j, side, tab, ambientOcclusion))
                {
                    goto end; 
                }
            }
            
            d++;
        }
        
        // Clamping happens after measuring. A run of 300 cells becomes a 256-cell face, and the 44
        // cells beyond it keep their visibility bit and start their own face later in
        // GenerateFaces.
        end:

        h = ClampFaceSize(h);
        d = ClampFaceSize(d);
        
        // Clearing the side bit on every covered cell makes IsCorrect reject these cells
        // afterwards, so faces never overlap. The array element is modified in place rather than
        // through a copy, which matters because VisibilityData is a struct.
        for (var i = y; i < y + h; i++)
        {
            for (var j = z; j < z + d; j++)
            {
                tab[Index(x, i, j)].ClearSide(side);
            }
        }
        
        return new Face
        {
            Position = new Vector3Int(x, y, z),
            Size = new Vector2Int(h, d),
            Side = side,
            AmbientOcclusion = ambientOcclusion
        };
    }
    
    /// <summary>
    /// Same greedy growth as GenerateOptimalFaceX, applied to Down and Up faces. It extends along
    /// +x, then along +z one full x row at a time. Size holds (width along x, depth along z).
    /// </summary>
    private Face GenerateOptimalFaceY(int x, int y, int z, bool down, VisibilityData[] tab, Vector3Int size)
    {
        var data = tab[Index(x, y, z)];
        var side = down ? Side.Down : Side.Up;
        var ambientOcclusion = data.GetAmbientOcclusion(side);
        
        if ((data.Visibility & (byte)side) == 0)
        {
            return null;
        }
        
        var w = 1;
        var d = 1;
        
        for (var i = x + 1; i < size.x; i++)
        {
            if (!IsCorrect(i, y, z, side, tab, ambientOcclusion))
            {
                break;
            }
            
            w++;
        }
        
        for (var j = z + 1; j < size.z; j++)
        {
            for (var i = x; i < x + w; i++)
            {
                if (!IsCorrect(i, y, j, side, tab, ambientOcclusion))
                {
                    goto end; 
                }
            }
            
            d++;
        }
        
        end:

        w = ClampFaceSize(w);
        d = ClampFaceSize(d);
        
        // The cleared area is x..x+w-1 by z..z+d-1, the same rectangle that CreateVertsY later
        // spans.
        for (var i = x; i < x + w; i++)
        {
            for (var j = z; j < z + d; j++)
            {
                tab[Index(i, y, j)].ClearSide(side);
            }
        }
        
        return new Face
        {
            Position = new Vector3Int(x, y, z),
            Size = new Vector2Int(w, d),
            Side = side,
            AmbientOcclusion = ambientOcclusion
        };
    }
    
    /// <summary>
    /// Same scheme for Back and Forward faces. It extends along +x, then along +y one full x row at
    /// a time. Size holds (width along x, height along y).
    /// </summary>
    private Face GenerateOptimalFaceZ(int x, int y, int z, bool back, VisibilityData[] tab, Vector3Int size)
    {
        var data = tab[Index(x, y, z)];
        var side = back ? Side.Back : Side.Forward;
        var ambientOcclusion = data.GetAmbientOcclusion(side);
        
        if ((data.Visibility & (byte)side) == 0)
        {
            return null;
        }
        
        var w = 1;
        var h = 1;
        
        for (var i = x + 1; i < size.x; i++)
        {
            if (!IsCorrect(i, y, z, side, tab, ambientOcclusion))
            {
                break;
            }
            
            w++;
        }
        
        for (var j = y + 1; j < size.y; j++)
        {
            for (var i = x; i < x + w; i++)
            {
                if (!IsCorrect(i, j, z, side, tab, ambientOcclusion))
                {
                    goto end; 
                }
            }
            
            h++;
        }
        
        end:

        w = ClampFaceSize(w);
        h = ClampFaceSize(h);
        
        for (var i = x; i < x + w; i++)
        {
            for (var j = y; j < y + h; j++)
            {
                tab[Index(i, j, z)].ClearSide(side);
            }
        }
        
        return new Face
        {
            Position = new Vector3Int(x, y, z),
            Size = new Vector2Int(w, h),
            Side = side,
            AmbientOcclusion = ambientOcclusion
        };
    }

    /// <summary>
    /// A cell can join a face when this side is still visible on it and its occlusion byte equals
    /// the start cell's. Value is not compared, so adjacent solid cells with different values
    /// merge. Empty cells never match, because CalculateVisibility sets no bits on them.
    /// </summary>
    private bool IsCorrect(int x, int y, int z, Side side, VisibilityData[] tab, byte ambientOcclusion)
    {
        var data = tab[Index(x, y, z)];

        if ((data.Visibility & (byte)side) == 0)
        {
            return false;
        }

        var dataAmbientOcclusion = data.GetAmbientOcclusion(side);

        if (dataAmbientOcclusion != ambientOcclusion)
        {
            return false;
        }

        return true;
    }

    private int ClampFaceSize(int size)
    {
        // Example: 300 becomes 256, while 12 stays 12.
        return Mathf.Min(size, MaxFaceSize);
    }
    
    /// <summary>
    /// Maps each side to a slot 0–5 for its 8-bit occlusion field in VisibilityData. Any unlisted
    /// value falls back to slot 0, which it shares with Left.
    /// </summary>
    public static int SideToIndex(Side side)
    {
        switch (side)
        {
            case Side.Left:
                return 0;
            case Side.Right:
                return 1;
            case Side.Down:
                return 2;
            case Side.Up:
                return 3;
            case Side.Back:
                return 4;
            case Side.Forward:
                return 5;
            default: return 0;
        }
    }
    
    /// <summary>
    /// Visits cells with x outermost and z innermost, trying all six sides on each solid cell that
    /// still has a visible side. A side already covered by an earlier face returns null, and the
    /// nulls are removed at the end.
    /// </summary>
    private List<Face> GenerateFaces()
    {
        var faces = new List<Face>();
        var tab = CalculateVisibility();
        
        for (var i = 0; i < _size.x; i++)
        {
            for (var j = 0; j < _size.y; j++)
            {
                for (var k = 0; k < _size.z; k++)
                {
                    // data is a copy taken before the six calls below. It is used only to skip
                    // cells that have nothing left to emit.
                    var data = tab[Index(i, j, k)];

                    if (data.Visibility == 0 || data.Value == 0)
                    {
                        continue;
                    }
                    
                    // Each call clears bits for its own side only, so the six calls on one cell do
                    // not affect each other.
                    faces.Add(GenerateOptimalFaceX(i, j, k, true, tab, _size));
                    faces.Add(GenerateOptimalFaceX(i, j, k, false, tab, _size));
                    faces.Add(GenerateOptimalFaceY(i, j, k, true, tab, _size));
                    faces.Add(GenerateOptimalFaceY(i, j, k, false, tab, _size));
                    faces.Add(GenerateOptimalFaceZ(i, j, k, true, tab, _size));
                    faces.Add(GenerateOptimalFaceZ(i, j, k, false, tab, _size));
                }
            }
        }
        
        return faces.FindAll(x => x != null);
    }

    /// <summary>
    /// Builds one VisibilityData per grid entry. It first sets visible-side bits on solid cells,
    /// then, if occlusion is enabled, computes the 2-bit value of each corner of each visible side.
    /// </summary>
    private VisibilityData[] CalculateVisibility()
    {
        var tab = new VisibilityData[_grid.Length];

        // The constructor is needed here rather than default initialisation. It sets every
        // occlusion bit to 1, so each side byte reads 255 unless computed, whereas default values
        // would leave them at 0.
        for (var i = 0; i < tab.Length; i++)
        {
            tab[i] = new VisibilityData(0, 0);
        }
        
        for (var i = 0; i < _size.x; i++)
        {
            for (var j = 0; j < _size.y; j++)
            {
                for (var k = 0; k < _size.z; k++)
                {
                    var index = Index(i, j, k);
                    var value = _grid[index];

                    // Bytes are unsigned, so this test skips exactly the zero (empty) cells.
                    if (value <= 0)
                    {
                        continue;
                    }
                    
                    // ref is required because VisibilityData is a struct, and changes made through
                    // a copy would be lost.
                    ref var data = ref tab[index];
                    data.Value = value;

                    // Проверка соседних элементов
                    if (i <= 0 || _grid[Index(i - 1, j, k)] == 0)
                    {
                        // A side is visible when the neighbour in that direction is outside the
                        // grid or empty, so solid cells on the boundary always show their outer
                        // faces. The bounds test runs first, so Index is never called with -1 or
                        // with size.
                        data.SetSide(Side.Left);
                    }

                    if (i + 1 >= _size.x || _grid[Index(i + 1, j, k)] == 0)
                    {
                        data.SetSide(Side.Right);
                    }

                    if (j <= 0 || _grid[Index(i, j - 1, k)] == 0)
                    {
                        data.SetSide(Side.Down);
                    }

                    if (j + 1 >= _size.y || _grid[Index(i, j + 1, k)] == 0)
                    {
                        data.SetSide(Side.Up);
                    }

                    if (k <= 0 || _grid[Index(i, j, k - 1)] == 0)
                    {
                        data.SetSide(Side.Back);
                    }

                    if (k + 1 >= _size.z || _grid[Index(i, j, k + 1)] == 0)
                    {
                        data.SetSide(Side.Forward);
                    }
                }
            }
        }

        // Without occlusion the table is complete at this point, and every occlusion byte stays
        // 255.
        if (!_perVertexAmbientOcclusion)
        {
            return tab;
        }
        
        for (var i = 0; i < _size.x; i++)
        {
            for (var j = 0; j < _size.y; j++)
            {
                for (var k = 0; k < _size.z; k++)
                {
                    var index = Index(i, j, k);
                    
                    if (_grid[index] <= 0)
                    {
                        continue;
                    }
                    
                    ref var data = ref tab[index];
                    // For each visible side, slots 0–3 follow the corner order of the matching
                    // CreateVerts method. Each corner samples two edge neighbours and one diagonal
                    // neighbour in the layer that the side faces.
                    var p = new Vector3Int(i, j, k);

                    if ((data.Visibility & (byte)Side.Left) != 0)
                    {
                        // Left slots are, in order: low y/low z, high y/low z, high y/high z and
                        // low y/high z, all in layer x-1. Example: if only (-1,-1,0) is solid,
                        // slot 0 gets 3-1 = 2.
                        data.SetAmbientOcclusion(Side.Left, 0, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, -1, 0), new Vector3Int(-1, 0, -1), new Vector3Int(-1, -1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Left, 1, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 1, 0), new Vector3Int(-1, 0, -1), new Vector3Int(-1, 1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Left, 2, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 0, 1), new Vector3Int(-1, 1, 0), new Vector3Int(-1, 1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Left, 3, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, -1, 0), new Vector3Int(-1, 0, 1), new Vector3Int(-1, -1, 1),
                                _grid, _size));
                    }
                    
                    if ((data.Visibility & (byte)Side.Right) != 0)
                    {
                        data.SetAmbientOcclusion(Side.Right, 0, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, -1, 0), new Vector3Int(1, 0, -1), new Vector3Int(1, -1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Right, 1, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 1, 0), new Vector3Int(1, 0, -1), new Vector3Int(1, 1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Right, 2, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 0, 1), new Vector3Int(1, 1, 0), new Vector3Int(1, 1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Right, 3, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, -1, 0), new Vector3Int(1, 0, 1), new Vector3Int(1, -1, 1),
                                _grid, _size));
                    }
                    
                    // Down and Up sample layer y-1 or y+1. Their slots run low x/low z, high x/low
                    // z, high x/high z, low x/high z, matching CreateVertsY.
                    if ((data.Visibility & (byte)Side.Down) != 0)
                    {
                        data.SetAmbientOcclusion(Side.Down, 0, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, -1, 0), new Vector3Int(0, -1, -1), new Vector3Int(-1, -1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Down, 1, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, -1, 0), new Vector3Int(0, -1, -1), new Vector3Int(1, -1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Down, 2, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, -1, 0), new Vector3Int(0, -1, 1), new Vector3Int(1, -1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Down, 3, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, -1, 0), new Vector3Int(0, -1, 1), new Vector3Int(-1, -1, 1),
                                _grid, _size));
                    }
                    
                    if ((data.Visibility & (byte)Side.Up) != 0)
                    {
                        data.SetAmbientOcclusion(Side.Up, 0, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 1, 0), new Vector3Int(0, 1, -1), new Vector3Int(-1, 1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Up, 1, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 1, 0), new Vector3Int(0, 1, -1), new Vector3Int(1, 1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Up, 2, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 1, 0), new Vector3Int(0, 1, 1), new Vector3Int(1, 1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Up, 3, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 1, 0), new Vector3Int(0, 1, 1), new Vector3Int(-1, 1, 1),
                                _grid, _size));
                    }
                    
                    // Back and Forward sample layer z-1 or z+1. Their slots run low x/low y, high
                    // x/low y, high x/high y, low x/high y, matching CreateVertsZ.
                    if ((data.Visibility & (byte)Side.Back) != 0)
                    {
                        data.SetAmbientOcclusion(Side.Back, 0, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 0, -1), new Vector3Int(0, -1, -1), new Vector3Int(-1, -1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Back, 1, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 0, -1), new Vector3Int(0, -1, -1), new Vector3Int(1, -1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Back, 2, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 0, -1), new Vector3Int(0, 1, -1), new Vector3Int(1, 1, -1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Back, 3, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 0, -1), new Vector3Int(0, 1, -1), new Vector3Int(-1, 1, -1),
                                _grid, _size));
                    }
                    
                    if ((data.Visibility & (byte)Side.Forward) != 0)
                    {
                        data.SetAmbientOcclusion(Side.Forward, 0, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 0, 1), new Vector3Int(0, -1, 1), new Vector3Int(-1, -1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Forward, 1, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 0, 1), new Vector3Int(0, -1, 1), new Vector3Int(1, -1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Forward, 2, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(1, 0, 1), new Vector3Int(0, 1, 1), new Vector3Int(1, 1, 1),
                                _grid, _size));
                        data.SetAmbientOcclusion(Side.Forward, 3, 
                            CalculateVertexAmbientOcclusion(
                                p, new Vector3Int(-1, 0, 1), new Vector3Int(0, 1, 1), new Vector3Int(-1, 1, 1),
                                _grid, _size));
                    }
                }
            }
        }
        
        return tab;
    }

    /// <summary>
    /// Each face becomes one quad with 4 vertices and two triangles (6 indices). For example, 10
    /// faces give 40 vertices and 60 indices. Colours are allocated only when occlusion is on, so
    /// they are null otherwise, also after an earlier call with occlusion.
    /// </summary>
    private void InitializeArrays(int quadCount)
    {
        var vertsLength = quadCount * 4;
        var triLength = quadCount * 2 * 3;

        _vertices = new Vector3[vertsLength];
        _triangles = new int[triLength];
        _normals = new Vector3[vertsLength];
        _uvs = new Vector2[vertsLength];
        _colors = null;
        
        if (_perVertexAmbientOcclusion)
        {
            _colors = new Color32[vertsLength];
        }
    }
    
    /// <summary>
    /// Flattens coordinates with x fastest, then y, then z. Example: for size (4,3,2), cell (1,2,1)
    /// gives 1 + 2*4 + 1*12 = 21. There is no bounds check, so callers test the ranges first.
    /// </summary>
    private int Index(int x, int y, int z)
    {
        return x + y * _size.x + z * _size.x * _size.y;
    }

    /// <summary>
    /// Every quad gets the full 0–1 UV square whatever its size, so a merged 4×2 face stretches one
    /// UV square across the whole face.
    /// </summary>
    private void CreateUVs()
    {
        _uvs[_vertexIndex] = new Vector2(0f, 0f);
        _uvs[_vertexIndex + 1] = new Vector2(1f, 0f);
        _uvs[_vertexIndex + 2] = new Vector2(1f, 1f);
        _uvs[_vertexIndex + 3] = new Vector2(0f, 1f);
    }
    
    /// <summary>
    /// All four vertices of a quad share the face normal, which gives flat shading per face.
    /// </summary>
    private void CreateNormals(Vector3 normal)
    {
        _normals[_vertexIndex] = normal;
        _normals[_vertexIndex + 1] = normal;
        _normals[_vertexIndex + 2] = normal;
        _normals[_vertexIndex + 3] = normal;
    }

    /// <summary>
    /// Places a quad in the plane x, spanning height along y and depth along z, with vertices
    /// ordered (y,z), (y+h,z), (y+h,z+d), (y,z+d). The occlusion slots 0–3 follow this order.
    /// Scaling happens after the size is added: y=2 and height=3 at scale 0.2 give 0.4 and 1.0.
    /// </summary>
    private void CreateVertsX(float x, float y, float z, float height, float depth, byte ambientOcclusion)
    {
        _vertices[_vertexIndex] = new Vector3(x, y, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 1] = new Vector3(x, y + height, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 2] = new Vector3(x, y + height, z + depth) * _scaleMultiplier;
        _vertices[_vertexIndex + 3] = new Vector3(x, y, z + depth) * _scaleMultiplier;
        CreateAmbientOcclusion(ambientOcclusion);
    }

    /// <summary>
    /// Quad in the plane y, spanning width along x and depth along z, in the same corner order as
    /// the Down and Up occlusion slots.
    /// </summary>
    private void CreateVertsY(float x, float y, float z, float width, float depth, byte ambientOcclusion)
    {
        _vertices[_vertexIndex] = new Vector3(x, y, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 1] = new Vector3(x + width, y, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 2] = new Vector3(x + width, y, z + depth) * _scaleMultiplier;
        _vertices[_vertexIndex + 3] = new Vector3(x, y, z + depth) * _scaleMultiplier;
        CreateAmbientOcclusion(ambientOcclusion);
    }

    /// <summary>
    /// Quad in the plane z, spanning width along x and height along y, in the same corner order as
    /// the Back and Forward occlusion slots.
    /// </summary>
    private void CreateVertsZ(float x, float y, float z, float width, float height, byte ambientOcclusion)
    {
        _vertices[_vertexIndex] = new Vector3(x, y, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 1] = new Vector3(x + width, y, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 2] = new Vector3(x + width, y + height, z) * _scaleMultiplier;
        _vertices[_vertexIndex + 3] = new Vector3(x, y + height, z) * _scaleMultiplier;
        CreateAmbientOcclusion(ambientOcclusion);
    }
    
    /// <summary>
    /// The Left face lies on the voxel's low-x plane, so x is used unchanged. Both triangles share
    /// the 0–2 diagonal. The index order sets the winding, which decides the direction the
    /// triangles face, and it is mirrored in CreateRightSlice because the same vertex layout is
    /// seen from the other side.
    /// </summary>
    private void CreateLeftSlice(float x, float y, float z, float height, float depth, byte ambientOcclusion)
    {
        CreateVertsX(x, y, z, height, depth, ambientOcclusion);

        _triangles[_triangleIndex + 0] = _vertexIndex + 3;
        _triangles[_triangleIndex + 1] = _vertexIndex + 2;
        _triangles[_triangleIndex + 2] = _vertexIndex + 0;
        _triangles[_triangleIndex + 3] = _vertexIndex + 1;
        _triangles[_triangleIndex + 4] = _vertexIndex + 0;
        _triangles[_triangleIndex + 5] = _vertexIndex + 2;
        
        CreateNormals(Vector3.left);
    }

    private void CreateRightSlice(float x, float y, float z, float height, float depth, byte ambientOcclusion)
    {
        // The Right face sits on the far plane x+1. For example, a voxel at x=5 gets its right
        // quad at x=6 before scaling.
        CreateVertsX(x + 1, y, z, height, depth, ambientOcclusion);

        // Here the two triangles share the 1–3 diagonal instead of 0–2.
        _triangles[_triangleIndex + 0] = _vertexIndex + 0;
        _triangles[_triangleIndex + 1] = _vertexIndex + 1;
        _triangles[_triangleIndex + 2] = _vertexIndex + 3;
        _triangles[_triangleIndex + 3] = _vertexIndex + 2;
        _triangles[_triangleIndex + 4] = _vertexIndex + 3;
        _triangles[_triangleIndex + 5] = _vertexIndex + 1;
        
        CreateNormals(Vector3.right);
    }

    /// <summary>
    /// The Down face lies on the voxel's low-y plane, with triangles sharing the 0–2 diagonal.
    /// </summary>
    private void CreateDownSlice(float x, float y, float z, float width, float depth, byte ambientOcclusion)
    {
        CreateVertsY(x, y, z, width, depth, ambientOcclusion);

        _triangles[_triangleIndex + 0] = _vertexIndex + 3;
        _triangles[_triangleIndex + 1] = _vertexIndex + 0;
        _triangles[_triangleIndex + 2] = _vertexIndex + 2;
        _triangles[_triangleIndex + 3] = _vertexIndex + 1;
        _triangles[_triangleIndex + 4] = _vertexIndex + 2;
        _triangles[_triangleIndex + 5] = _vertexIndex + 0;
        
        CreateNormals(Vector3.down);
    }

    private void CreateUpSlice(float x, float y, float z, float width, float depth, byte ambientOcclusion)
    {
        // The Up face sits on plane y+1, with winding opposite to CreateDownSlice and triangles
        // sharing the 1–3 diagonal.
        CreateVertsY(x, y + 1, z, width, depth, ambientOcclusion);

        _triangles[_triangleIndex + 0] = _vertexIndex + 0;
        _triangles[_triangleIndex + 1] = _vertexIndex + 3;
        _triangles[_triangleIndex + 2] = _vertexIndex + 1;
        _triangles[_triangleIndex + 3] = _vertexIndex + 2;
        _triangles[_triangleIndex + 4] = _vertexIndex + 1;
        _triangles[_triangleIndex + 5] = _vertexIndex + 3;
        
        CreateNormals(Vector3.up);
    }

    private void CreateBackSlice(float x, float y, float z, float width, float height, byte ambientOcclusion)
    {
        // The Back face lies on the voxel's low-z plane, with triangles sharing the 0–2 diagonal.
        CreateVertsZ(x, y, z, width, height, ambientOcclusion);

        _triangles[_triangleIndex + 0] = _vertexIndex + 0;
        _triangles[_triangleIndex + 1] = _vertexIndex + 3;
        _triangles[_triangleIndex + 2] = _vertexIndex + 2;
        _triangles[_triangleIndex + 3] = _vertexIndex + 2;
        _triangles[_triangleIndex + 4] = _vertexIndex + 1;
        _triangles[_triangleIndex + 5] = _vertexIndex + 0;

        CreateNormals(Vector3.back);
    }

    private void CreateForwardSlice(float x, float y, float z, float width, float height, byte ambientOcclusion)
    {
        // The Forward face sits on plane z+1, with winding opposite to CreateBackSlice.
        CreateVertsZ(x, y, z + 1, width, height, ambientOcclusion);

        _triangles[_triangleIndex + 0] = _vertexIndex + 1;
        _triangles[_triangleIndex + 1] = _vertexIndex + 2;
        _triangles[_triangleIndex + 2] = _vertexIndex + 0;
        _triangles[_triangleIndex + 3] = _vertexIndex + 3;
        _triangles[_triangleIndex + 4] = _vertexIndex + 0;
        _triangles[_triangleIndex + 5] = _vertexIndex + 2;

        CreateNormals(Vector3.forward);
    }

    /// <summary>
    /// Dispatches on the side. Size.x and Size.y mean height and depth for X faces, width and depth
    /// for Y faces, and width and height for Z faces, which is how the GenerateOptimalFace methods
    /// store them.
    /// </summary>
    private void CreateSlice(Face face)
    {
        var position = face.Position;
        var size = face.Size;
        var ambientOcclusion = face.AmbientOcclusion;

        switch (face.Side)
        {
            case Side.Left:
                CreateLeftSlice(position.x, position.y, position.z, size.x, size.y, ambientOcclusion);
                break;
            case Side.Right:
                CreateRightSlice(position.x, position.y, position.z, size.x, size.y, ambientOcclusion);
                break;
            case Side.Down:
                CreateDownSlice(position.x, position.y, position.z, size.x, size.y, ambientOcclusion);
                break;
            case Side.Up:
                CreateUpSlice(position.x, position.y, position.z, size.x, size.y, ambientOcclusion);
                break;
            case Side.Back:
                CreateBackSlice(position.x, position.y, position.z, size.x, size.y, ambientOcclusion);
                break;
            case Side.Forward:
                CreateForwardSlice(position.x, position.y, position.z, size.x, size.y, ambientOcclusion);
                break;
        }
        
        // UVs and colours are written at the current _vertexIndex, so the counters must advance
        // only after the slice and its UVs are written.
        CreateUVs();

        _vertexIndex += 4;
        _triangleIndex += 6;
    }
    
    /// <summary>
    /// Writes one grey colour per quad corner from the face's packed occlusion byte, in the same
    /// 0–3 order as the vertices just written. It returns immediately when occlusion is off, in
    /// which case _colors is null.
    /// </summary>
    private void CreateAmbientOcclusion(byte ambientOcclusion)
    {
        if (!_perVertexAmbientOcclusion)
        {
            return;
        }
        
        _colors[_vertexIndex + 0] = GenerateAmbientOcclusionColor(GetAmbientOcclusion(0, ambientOcclusion));
        _colors[_vertexIndex + 1] = GenerateAmbientOcclusionColor(GetAmbientOcclusion(1, ambientOcclusion));
        _colors[_vertexIndex + 2] = GenerateAmbientOcclusionColor(GetAmbientOcclusion(2, ambientOcclusion));
        _colors[_vertexIndex + 3] = GenerateAmbientOcclusionColor(GetAmbientOcclusion(3, ambientOcclusion));
    }

    /// <summary>
    /// Per-cell state. Visibility holds one bit per side, using the Side values as masks, and Value
    /// is the grid byte. AmbientOcclusion packs 8 bits per side at SideToIndex*8, with 2 bits per
    /// vertex, using 48 of its 64 bits.
    /// </summary>
    private struct VisibilityData
    {
        public byte Visibility;
        public byte Value;
        public ulong AmbientOcclusion;

        public VisibilityData(byte visibility, byte value)
        {
            Visibility = visibility;
            Value = value;
            AmbientOcclusion = ulong.MaxValue;
        }
        
        public void SetSide(Side side)
        {
            Visibility |= (byte)side;
        }
        
        public void ClearSide(Side side)
        {
            Visibility &= (byte)~(byte)side;
        }
        
        public void SetAmbientOcclusion(Side side, int vertexIndex, byte value)
        {
            // Example: Up is slot 3, so vertex 2 occupies bits 28–29. value must be 0–3, because
            // only two bits are cleared and any higher bits would spill into the next vertex or
            // side.
            var index = SideToIndex(side) * 8 + vertexIndex * 2;
            AmbientOcclusion &= ~((ulong)3 << index);
            AmbientOcclusion |= (ulong)value << index;
        }
        
        /// <summary>
        /// Replaces all four vertex values of one side at once with a single byte.
        /// </summary>
        public void SetAmbientOcclusion(Side side, byte value)
        {
            var index = SideToIndex(side) * 8;
            AmbientOcclusion &= ~((ulong)255 << index);
            AmbientOcclusion |= (ulong)value << index;
        }
        
        public byte GetAmbientOcclusion(Side side, int vertexIndex)
        {
            var index = SideToIndex(side) * 8 + vertexIndex * 2;
            return (byte)((AmbientOcclusion >> index) & 3);
        }
        
        /// <summary>
        /// Returns the whole byte for a side, which the face generators use as the merge key.
        /// </summary>
        public byte GetAmbientOcclusion(Side side)
        {
            var index = SideToIndex(side) * 8;
            return (byte)((AmbientOcclusion >> index) & 255);
        }
    }
    
    /// <summary>
    /// Extracts the two bits for vertexIndex from a side byte. Example: 0xE4 yields 0, 1, 2 and 3
    /// for vertices 0–3, and 255 yields 3 for every vertex.
    /// </summary>
    private byte GetAmbientOcclusion(int vertexIndex, byte value)
    {
        var index = vertexIndex * 2;
        return (byte)((value & (3 << index)) >> index);
    }

    /// <summary>
    /// Maps 0–3 to grey levels 0, 1/3, 2/3 and 1, so 3 (no occluders) is white and 0 is black. The
    /// Color converts implicitly to Color32, with alpha 255.
    /// </summary>
    private Color32 GenerateAmbientOcclusionColor(byte ao)
    {
        var value = ao / 3f;
        return new Color(value, value, value);
    }
    
    /// <summary>
    /// Reads the neighbours of p at the two edge offsets and the diagonal offset. Any position
    /// outside the grid counts as empty, so faces on the grid boundary are lit as if the space
    /// beyond them were open.
    /// </summary>
    private byte CalculateVertexAmbientOcclusion(Vector3Int p, Vector3Int s1, Vector3Int s2, 
        Vector3Int c, byte[] grid, Vector3Int size)
    {
        var side1 = (byte)0;
        var side2 = (byte)0;
        var corner = (byte)0;
        
        if (p.x + s1.x >= 0 && p.x + s1.x < size.x && 
            p.y + s1.y >= 0 && p.y + s1.y < size.y && 
            p.z + s1.z >= 0 && p.z + s1.z < size.z)
        {
            side1 = grid[Index(p.x + s1.x, p.y + s1.y, p.z + s1.z)];
        }
        
        if (p.x + s2.x >= 0 && p.x + s2.x < size.x && 
            p.y + s2.y >= 0 && p.y + s2.y < size.y && 
            p.z + s2.z >= 0 && p.z + s2.z < size.z)
        {
            side2 = grid[Index(p.x + s2.x, p.y + s2.y, p.z + s2.z)];
        }
        
        if (p.x + c.x >= 0 && p.x + c.x < size.x && 
            p.y + c.y >= 0 && p.y + c.y < size.y && 
            p.z + c.z >= 0 && p.z + c.z < size.z)
        {
            corner = grid[Index(p.x + c.x, p.y + c.y, p.z + c.z)];
        }

        return CalculateVertexAmbientOcclusionInternal(side1, side2, corner);
    }

    /// <summary>
    /// Returns 0 when both edge neighbours are solid, whatever the corner holds. Otherwise it
    /// returns 3 minus the number of solid neighbours: none gives 3, corner only gives 2, one edge
    /// gives 2, and one edge plus the corner gives 1.
    /// </summary>
    private byte CalculateVertexAmbientOcclusionInternal(byte side1, byte side2, byte corner)
    {
        if (side1 > 0 && side2 > 0) 
        {
            return 0; 
        }
        
        return (byte)(3 - ((side1 > 0 ? 1 : 0) + (side2 > 0 ? 1 : 0) + (corner > 0 ? 1 : 0)));
    }
    
    /// <summary>
    /// Plain container filled by GenerateMeshData. Vertices, Normals, Uvs and Colors hold four
    /// entries per face, and Colors is null when occlusion is off. Triangles holds six indices per
    /// face, and Faces lists the merged faces in emission order.
    /// </summary>
    public class VoxelMeshingResult
    {
        public Vector3[] Vertices;
        public Color32[] Colors;
        public int[] Triangles;
        public Vector3[] Normals;
        public Vector2[] Uvs;
        public Face[] Faces;
    }
}
