/*
 * Greedy-merges visible cell sides of a voxel grid into rectangles, one parallel iteration per
 * slice across the chosen axis. Execute scans the slice for cells with any side bit and a nonzero
 * Value and tries both sides facing along the axis; a side-specific method grows a rectangle from
 * that cell, clears the side bit on every covered cell so later scans skip them, and appends a
 * face to the slice's block of Faces while counting it in Counters. Counters must start at zero
 * for every slice, since the job only increments them.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Exterminator {

    [BurstCompile]
    public struct GenerateOptimalFacesParallelJob : IJobParallelFor {

        /// <summary>
        /// Axis that slices are cut across; Execute's index is the coordinate along this axis.
        /// </summary>
        public enum FaceDirection {
            X, Y, Z
        }
        
        private const int MaxFaceSize = 256;

        public FaceDirection Direction;
        
        /// <summary>
        /// Grid dimensions in cells; positions are cast to byte, so coordinates above 255 would
        /// wrap.
        /// </summary>
        public Vector3Int Size;
        /// <summary>
        /// Faces slots reserved per slice: slice i writes from i times this onward, so it must be
        /// at least the largest face count any slice can produce.
        /// </summary>
        public int IndexToOffsetMultiplier;
        
        /// <summary>
        /// Each iteration only reads and clears cells in its own plane, where x, y or z equals
        /// index, so parallel writes never touch the same element.
        /// </summary>
        [NativeDisableParallelForRestriction] public NativeArray<FractureVisibilityData> Visibility;
        /// <summary>
        /// Face count per slice; iteration i reads and writes only element i, which the default
        /// parallel rule allows.
        /// </summary>
        public NativeArray<int> Counters;
        /// <summary>
        /// Slice i fills its block from the start; entries past its count are left untouched.
        /// </summary>
        [NativeDisableParallelForRestriction] public NativeArray<FractureFace> Faces;
        
        public void Execute(int index) {
            switch (Direction) {
                case FaceDirection.X: {
                    for (int y = 0; y < Size.y; y++) {
                        for (int z = 0; z < Size.z; z++) {
                            FractureVisibilityData data = Visibility[Index(index, y, z)];
                            
                            // Cells with no visible side or a zero Value never start a face;
                            // growth in IsCorrect tests only the side bit, so such a cell can
                            // still be absorbed into a neighbour's rectangle.
                            if (data.Visibility == 0 || data.Value == 0)
                                continue;
                            
                            // Both directions are tried; each call rereads the cell, and a side
                            // already consumed by an earlier rectangle finds its bit cleared and
                            // returns.
                            GenerateOptimalFaceX(index, y, z, true, index);
                            GenerateOptimalFaceX(index, y, z, false, index);
                        }
                    }
                    break;
                }
                case FaceDirection.Y: {
                    for (int x = 0; x < Size.x; x++) {
                        for (int z = 0; z < Size.z; z++) {
                            FractureVisibilityData data = Visibility[Index(x, index, z)];
                            
                            if (data.Visibility == 0 || data.Value == 0)
                                continue;
                            
                            GenerateOptimalFaceY(x, index, z, true, index);
                            GenerateOptimalFaceY(x, index, z, false, index);
                        }
                    }
                    break;
                }
                case FaceDirection.Z: {
                    for (int x = 0; x < Size.x; x++) {
                        for (int y = 0; y < Size.y; y++) {
                            FractureVisibilityData data = Visibility[Index(x, y, index)];
                            
                            if (data.Visibility == 0 || data.Value == 0)
                                continue;
                            
                            GenerateOptimalFaceZ(x, y, index, true, index);
                            GenerateOptimalFaceZ(x, y, index, false, index);
                        }
                    }
                    break;
                }
                
            }
        }

        /// <summary>
        /// Grows first along y while the side bit holds, then adds whole z columns while every cell
        /// of that height has the bit. Example: bits at y 0..2 for z 0 and y 0..1 for z 1, starting
        /// at y 0, z 0: height becomes 3, the z 1 column fails at y 2, so depth stays 1.
        /// </summary>
        private void GenerateOptimalFaceX(int x, int y, int z, bool left, int index) {
            FractureVisibilityData data = Visibility[Index(x, y, z)];
            
            Side side = left ? Side.Left : Side.Right;
            if ((data.Visibility & (byte)side) == 0)
                return;
            
            byte height = 1;
            byte depth = 1;

            for (int yy = y + 1; yy < Size.y; yy++) {
                if (!IsCorrect(x, yy, z, side))
                    break;
                height++;
            }

            bool expand = true;
            for (int zz = z + 1; zz < Size.z && expand; zz++) {
                for (int yy = y; yy < y + height; yy++) {
                    if (!IsCorrect(x, yy, zz, side)) {
                        expand = false;
                        break;
                    }
                }
                if (expand)
                    depth++;
            }
    
            height = ClampFaceSize(height);
            depth = ClampFaceSize(depth);

            // Clearing the bit marks these cells as covered so no later start or growth reuses
            // them; without it overlapping quads would be emitted.
            for (int yy = y; yy < y + height; yy++) {
                for (int zz = z; zz < z + depth; zz++) {
                    int index2 = Index(x, yy, zz);
                    FractureVisibilityData data2 = Visibility[index2];
                    data2.ClearSide(side);
                    Visibility[index2] = data2;
                }
            }

            // The count so far is this slice's next free slot within its block.
            int offset = Counters[index];

            Faces[IndexToOffsetMultiplier * index + offset] = new FractureFace {
                Position = new byte3((byte)x, (byte)y, (byte)z),
                Size = new byte2(height, depth),
                Side = side
            };

            Counters[index] = offset + 1;
        }
        /// <summary>
        /// Same scheme in the xz plane: width along x first, then depth along z.
        /// </summary>
        private void GenerateOptimalFaceY(int x, int y, int z, bool down, int index) {
            FractureVisibilityData data = Visibility[Index(x, y, z)];
            Side side = down ? Side.Down : Side.Up;

            if ((data.Visibility & (byte)side) == 0)
                return;

            byte width = 1;
            byte depth = 1;

            for (int xx = x + 1; xx < Size.x; xx++) {
                if (!IsCorrect(xx, y, z, side))
                    break;
                width++;
            }

            bool expand = true;
            for (int zz = z + 1; zz < Size.z && expand; zz++) {
                for (int xx = x; xx < x + width; xx++) {
                    if (!IsCorrect(xx, y, zz, side)) {
                        expand = false;
                        break;
                    }
                }
                if (expand)
                    depth++;
            }

            width = ClampFaceSize(width);
            depth = ClampFaceSize(depth);
            
            for (int xx = x; xx < x + width; xx++) {
                for (int zz = z; zz < z + depth; zz++) {
                    int index2 = Index(xx, y, zz);
                    
                    FractureVisibilityData data2 = Visibility[index2];
                    data2.ClearSide(side);
                    Visibility[index2] = data2;
                }
            }

            int counter = Counters[index];

            Faces[IndexToOffsetMultiplier * index + counter] = new FractureFace {
                Position = new byte3((byte)x, (byte)y, (byte)z),
                Size = new byte2(width, depth),
                Side = side
            };

            Counters[index] = counter + 1;
        }
        /// <summary>
        /// Same scheme in the xy plane: width along x first, then height along y.
        /// </summary>
        private void GenerateOptimalFaceZ(int x, int y, int z, bool back, int index) {
            FractureVisibilityData data = Visibility[Index(x, y, z)];
            
            Side side = back ? Side.Back : Side.Forward;
            if ((data.Visibility & (byte)side) == 0)
                return;
       
            byte width = 1;
            byte height = 1;

            for (int xx = x + 1; xx < Size.x; xx++) {
                if (!IsCorrect(xx, y, z, side))
                    break;
                width++;
            }

            bool expand = true;
            for (int yy = y + 1; yy < Size.y && expand; yy++) {
                for (int xx = x; xx < x + width; xx++) {
                    if (!IsCorrect(xx, yy, z, side)) {
                        expand = false;
                        break;
                    }
                }
                if (expand)
                    height++;
            }

            width = ClampFaceSize(width);
            height = ClampFaceSize(height);
            
            for (int xx = x; xx < x + width; xx++) {
                for (int yy = y; yy < y + height; yy++) {
                    int index2 = Index(xx, yy, z);
                    
                    FractureVisibilityData data2 = Visibility[index2];
                    data2.ClearSide(side);
                    Visibility[index2] = data2;
                }
            }

            int counter = Counters[index];

            Faces[IndexToOffsetMultiplier * index + counter] = new FractureFace {
                Position = new byte3((byte)x, (byte)y, (byte)z),
                Size = new byte2(width, height),
                Side = side
            };

            Counters[index] = counter + 1;
        }
        
        /// <summary>
        /// x varies fastest: with Size (4,3,2), cell (1,2,1) maps to 1 + 8 + 12 = 21.
        /// </summary>
        private int Index(int x, int y, int z) => x + y * Size.x + z * Size.x * Size.y;
        /// <summary>
        /// True when the cell still has the given side bit set, meaning it can join the rectangle.
        /// </summary>
        private bool IsCorrect(int x, int y, int z, Side side) {
            if ((Visibility[Index(x, y, z)].Visibility & (byte)side) == 0)
                return false;
            return true;
        }
        private byte ClampFaceSize(byte size) => (byte)Mathf.Min(size, MaxFaceSize);
        
    }
    
}
