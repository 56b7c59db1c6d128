/*
 * Builds one mesh quad per merged face, running one parallel iteration per grid slice rather than
 * per face. Faces arrive in fixed-size blocks, one per slice, and Counters must already hold
 * running face totals, as PrepareMeshDataJob leaves them; from these each slice finds where its
 * faces sit in its block and which global face numbers, and so which vertex and triangle slots, it
 * owns. Inside the loop the two private indices are reset per face before the side-specific
 * builders read them.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Exterminator {

    [BurstCompile]
    public struct CreateSlicesJob2 : IJobParallelFor {
        
        /// <summary>
        /// Grid cell counts, used to scale UVs into 0..1; each component must be nonzero.
        /// </summary>
        public Vector3Int GridSize;
        /// <summary>
        /// Multiplies cell coordinates into vertex positions.
        /// </summary>
        public float ScaleMultiplier;
        /// <summary>
        /// Stride between slice blocks in Faces; must match the value used when the faces were
        /// generated, or faces are read from the wrong block.
        /// </summary>
        public int IndexToOffsetMultiplier;
        
        /// <summary>
        /// Inclusive running totals: Counters[i] is the number of faces in slices 0 to i, so the
        /// difference with the previous element is slice i's own count.
        /// </summary>
        [ReadOnly] public NativeArray<int> Counters;
        [ReadOnly] public NativeArray<FractureFace> Faces;
        
        /// <summary>
        /// The lists must already be sized to the total, four entries per face here and in Normals
        /// and Uvs and six in Triangles; the job only writes by index and never adds. Slices write
        /// disjoint slot ranges, which is why the parallel restriction can be lifted.
        /// </summary>
        [NativeDisableParallelForRestriction] public NativeList<Vector3> Vertices;
        [NativeDisableParallelForRestriction] public NativeList<int> Triangles;
        [NativeDisableParallelForRestriction] public NativeList<Vector3> Normals;
        [NativeDisableParallelForRestriction] public NativeList<Vector3> Uvs;

        /// <summary>
        /// Set per face inside Execute's loop and read by every helper below.
        /// </summary>
        private int _vertexIndex;
        private int _triangleIndex;
        
        public void Execute(int index) {
            // Example: face counts [3,2,4] prefix-summed to [3,5,9]; slice 1 gets offset 3 and
            // count 5, so it builds global faces 3 and 4. A slice with no faces has offset equal
            // to count and skips the loop.
            int offset = index > 0 ? Counters[index - 1] : 0;
            int count = Counters[index];
            
            for (int i = offset; i < count; i++) {
                // Global face i owns vertex slots 4*i to 4*i+3 and triangle slots 6*i to 6*i+5;
                // face 3 takes vertices 12 to 15.
                _vertexIndex = 4 * i;
                _triangleIndex = 6 * i;

                // i - offset is the face's position within its own slice, added to the block
                // start; with a stride of 100, slice 1 reads Faces[100] and Faces[101].
                CreateSlice(Faces[IndexToOffsetMultiplier * index + i - offset]);
            }
        }
        
        /// <summary>
        /// Routes the two Size bytes to the in-plane extents of each axis; a Side outside the six
        /// cases writes nothing to that face's slots.
        /// </summary>
        private void CreateSlice(FractureFace face) {
            byte3 position = face.Position;
            byte2 size = face.Size;
            
            switch (face.Side) {
                case Side.Left:
                    CreateLeftSlice(position.x, position.y, position.z, size.x, size.y);
                    break;
                case Side.Right:
                    CreateRightSlice(position.x, position.y, position.z, size.x, size.y);
                    break;
                case Side.Down:
                    CreateDownSlice(position.x, position.y, position.z, size.x, size.y);
                    break;
                case Side.Up:
                    CreateUpSlice(position.x, position.y, position.z, size.x, size.y);
                    break;
                case Side.Back:
                    CreateBackSlice(position.x, position.y, position.z, size.x, size.y);
                    break;
                case Side.Forward:
                    CreateForwardSlice(position.x, position.y, position.z, size.x, size.y);
                    break;
            }
        }

        /// <summary>
        /// UV corners follow CreateVertsX's order; the normalised x stays fixed, and the
        /// cell-centre argument gives left and right faces of one cell the same UV x.
        /// </summary>
        private void CreateUVsX(float x, float y, float z, float height, float depth) {
            Vector3 pos = new Vector3(x / GridSize.x, y / GridSize.y, z / GridSize.z);
            Vector2 size = new Vector2(height / GridSize.y, depth / GridSize.z);
            
            Uvs[_vertexIndex + 0] = pos;
            Uvs[_vertexIndex + 1] = new Vector3(pos.x, pos.y + size.x, pos.z);
            Uvs[_vertexIndex + 2] = new Vector3(pos.x, pos.y + size.x, pos.z + size.y);
            Uvs[_vertexIndex + 3] = new Vector3(pos.x, pos.y, pos.z + size.y);
        }
        /// <summary>
        /// Spans x and z, y fixed.
        /// </summary>
        private void CreateUVsY(float x, float y, float z, float width, float depth) {
            Vector3 pos = new Vector3(x / GridSize.x, y / GridSize.y, z / GridSize.z);
            Vector2 size = new Vector2(width / GridSize.x, depth / GridSize.z);
            
            Uvs[_vertexIndex + 0] = pos;
            Uvs[_vertexIndex + 1] = new Vector3(pos.x + size.x, pos.y, pos.z);
            Uvs[_vertexIndex + 2] = new Vector3(pos.x + size.x, pos.y, pos.z + size.y);
            Uvs[_vertexIndex + 3] = new Vector3(pos.x, pos.y, pos.z + size.y);
        }
        /// <summary>
        /// Spans x and y, z fixed.
        /// </summary>
        private void CreateUVsZ(float x, float y, float z, float width, float height) {
            Vector3 pos = new Vector3(x / GridSize.x, y / GridSize.y, z / GridSize.z);
            Vector2 size = new Vector2(width / GridSize.x, height / GridSize.y);
            
            Uvs[_vertexIndex + 0] = pos;
            Uvs[_vertexIndex + 1] = new Vector3(pos.x + size.x, pos.y, pos.z);
            Uvs[_vertexIndex + 2] = new Vector3(pos.x + size.x, pos.y + size.y, pos.z);
            Uvs[_vertexIndex + 3] = new Vector3(pos.x, pos.y + size.y, pos.z);
        }
        private void CreateNormals(Vector3 normal) {
            Normals[_vertexIndex + 0] = normal;
            Normals[_vertexIndex + 1] = normal;
            Normals[_vertexIndex + 2] = normal;
            Normals[_vertexIndex + 3] = normal;
        }
        /// <summary>
        /// Quad in the plane at x, extended by height along y and depth along z, every coordinate
        /// multiplied by ScaleMultiplier.
        /// </summary>
        private void CreateVertsX(float x, float y, float z, float height, float depth) {
            var index0 = _vertexIndex;
            var index1 = _vertexIndex + 1;
            var index2 = _vertexIndex + 2;
            var index3 = _vertexIndex + 3;
            
            Vertices[index0] = new Vector3(x * ScaleMultiplier, y * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index1] = new Vector3(x * ScaleMultiplier, (y + height) * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index2] = new Vector3(x * ScaleMultiplier, (y + height) * ScaleMultiplier, (z + depth) * ScaleMultiplier);
            Vertices[index3] = new Vector3(x * ScaleMultiplier, y * ScaleMultiplier, (z + depth) * ScaleMultiplier);
        }
        private void CreateVertsY(float x, float y, float z, float width, float depth) {
            var index0 = _vertexIndex;
            var index1 = _vertexIndex + 1;
            var index2 = _vertexIndex + 2;
            var index3 = _vertexIndex + 3;
            
            Vertices[index0] = new Vector3(x * ScaleMultiplier, y * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index1] = new Vector3((x + width) * ScaleMultiplier, y * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index2] = new Vector3((x + width) * ScaleMultiplier, y * ScaleMultiplier, (z + depth) * ScaleMultiplier);
            Vertices[index3] = new Vector3(x * ScaleMultiplier, y * ScaleMultiplier, (z + depth) * ScaleMultiplier);
        }
        private void CreateVertsZ(float x, float y, float z, float width, float height) {
            var index0 = _vertexIndex;
            var index1 = _vertexIndex + 1;
            var index2 = _vertexIndex + 2;
            var index3 = _vertexIndex + 3;
            
            Vertices[index0] = new Vector3(x * ScaleMultiplier, y * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index1] = new Vector3((x + width) * ScaleMultiplier, y * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index2] = new Vector3((x + width) * ScaleMultiplier, (y + height) * ScaleMultiplier, z * ScaleMultiplier);
            Vertices[index3] = new Vector3(x * ScaleMultiplier, (y + height) * ScaleMultiplier, z * ScaleMultiplier);
        }

        private void CreateLeftSlice(float x, float y, float z, float height, float depth) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            CreateVertsX(x, y, z, height, depth);
            
            // These six indices form two triangles that wind clockwise when viewed from negative
            // x, matching the Vector3.left normal set next.
            Triangles[triangle0] = _vertexIndex + 3;
            Triangles[triangle1] = _vertexIndex + 2;
            Triangles[triangle2] = _vertexIndex + 0;
            Triangles[triangle3] = _vertexIndex + 1;
            Triangles[triangle4] = _vertexIndex + 0;
            Triangles[triangle5] = _vertexIndex + 2;
            
            CreateNormals(Vector3.left);
            // Cell-centre x, as for the right face below, so both sides of a cell map to the same
            // texture depth.
            CreateUVsX(x + 0.5f, y, z, height, depth);
        }
        private void CreateRightSlice(float x, float y, float z, float height, float depth) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            // Far x boundary of the cell.
            CreateVertsX(x + 1, y, z, height, depth);
            
            Triangles[triangle0] = _vertexIndex;
            Triangles[triangle1] = _vertexIndex + 1;
            Triangles[triangle2] = _vertexIndex + 3;
            Triangles[triangle3] = _vertexIndex + 2;
            Triangles[triangle4] = _vertexIndex + 3;
            Triangles[triangle5] = _vertexIndex + 1;
            
            CreateNormals(Vector3.right);
            CreateUVsX(x + 0.5f, y, z, height, depth);
        }
        private void CreateDownSlice(float x, float y, float z, float width, float depth) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            CreateVertsY(x, y, z, width, depth);
            
            // Clockwise from below, matching Vector3.down.
            Triangles[triangle0] = _vertexIndex + 3;
            Triangles[triangle1] = _vertexIndex;
            Triangles[triangle2] = _vertexIndex + 2;
            Triangles[triangle3] = _vertexIndex + 1;
            Triangles[triangle4] = _vertexIndex + 2;
            Triangles[triangle5] = _vertexIndex;
            
            CreateNormals(Vector3.down);
            CreateUVsY(x, y + 0.5f, z, width, depth);
        }
        private void CreateUpSlice(float x, float y, float z, float width, float depth) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            // Far y boundary; winding is clockwise seen from above.
            CreateVertsY(x, y + 1, z, width, depth);
            
            Triangles[triangle0] = _vertexIndex;
            Triangles[triangle1] = _vertexIndex + 3;
            Triangles[triangle2] = _vertexIndex + 1;
            Triangles[triangle3] = _vertexIndex + 2;
            Triangles[triangle4] = _vertexIndex + 1;
            Triangles[triangle5] = _vertexIndex + 3;
            
            CreateNormals(Vector3.up);
            CreateUVsY(x, y + 0.5f, z, width, depth);
        }
        private void CreateBackSlice(float x, float y, float z, float width, float height) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            CreateVertsZ(x, y, z, width, height);
            
            // Clockwise from negative z.
            Triangles[triangle0] = _vertexIndex;
            Triangles[triangle1] = _vertexIndex + 3;
            Triangles[triangle2] = _vertexIndex + 2;
            Triangles[triangle3] = _vertexIndex + 2;
            Triangles[triangle4] = _vertexIndex + 1;
            Triangles[triangle5] = _vertexIndex;
            
            CreateNormals(Vector3.back);
            CreateUVsZ(x, y, z + 0.5f, width, height);
        }
        private void CreateForwardSlice(float x, float y, float z, float width, float height) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            // Far z boundary; winding is clockwise seen from positive z.
            CreateVertsZ(x, y, z + 1, width, height);
            
            Triangles[triangle0] = _vertexIndex + 1;
            Triangles[triangle1] = _vertexIndex + 2;
            Triangles[triangle2] = _vertexIndex + 0;
            Triangles[triangle3] = _vertexIndex + 3;
            Triangles[triangle4] = _vertexIndex + 0;
            Triangles[triangle5] = _vertexIndex + 2;
            
            CreateNormals(Vector3.forward);
            CreateUVsZ(x, y, z + 0.5f, width, height);
        }
        
    }
    
}
