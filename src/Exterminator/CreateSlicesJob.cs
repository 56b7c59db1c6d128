/*
 * Turns each merged face record into one quad of a single mesh: four vertices, four normals, four
 * 3D texture coordinates and six triangle indices. Execute runs once per face and derives that
 * face's output slots from its index, CreateSlice picks the builder for the face's side, and each
 * builder calls one vertex helper, writes two triangles, then fills normals and UVs for the same
 * slots. The two private index fields are the only state the helpers share.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Exterminator {

    [BurstCompile]
    public struct CreateSlicesJob : IJobParallelFor {
        
        /// <summary>
        /// Grid cell counts per axis; the UV helpers divide by them, so each must be nonzero, and a
        /// coordinate equal to the count maps to 1.
        /// </summary>
        public Vector3Int GridSize;
        /// <summary>
        /// World units per cell: corner coordinate 3 with a multiplier of 0.5 lands at 1.5.
        /// </summary>
        public float ScaleMultiplier;
        
        /// <summary>
        /// Position is the lowest-coordinate cell of the quad and Size its extent along the two
        /// in-plane axes, whose meaning depends on Side.
        /// </summary>
        [ReadOnly] public NativeArray<FractureFace> Faces;
        
        /// <summary>
        /// The restriction is lifted because iteration i writes slots 4*i to 4*i+3, not slot i;
        /// those blocks never overlap. This array, Normals and Uvs each need at least 4 *
        /// Faces.Length entries.
        /// </summary>
        [NativeDisableParallelForRestriction] public NativeArray<Vector3> Vertices;
        /// <summary>
        /// Needs 6 * Faces.Length entries; stored values are indices into the whole Vertices array,
        /// so all quads form one mesh.
        /// </summary>
        [NativeDisableParallelForRestriction] public NativeArray<int> Triangles;
        [NativeDisableParallelForRestriction] public NativeArray<Vector3> Normals;
        [NativeDisableParallelForRestriction] public NativeArray<Vector3> Uvs;

        private int _vertexIndex;
        private int _triangleIndex;
        
        /// <summary>
        /// Both indices are recomputed on every call, so nothing carries over from another face;
        /// face 5 owns vertex slots 20 to 23 and triangle slots 30 to 35.
        /// </summary>
        public void Execute(int index) {
            _vertexIndex = 4 * index;
            _triangleIndex = 6 * index;
            
            CreateSlice(Faces[index]);
        }
        
        /// <summary>
        /// Size.x and Size.y become height and depth along y and z for Left and Right, width and
        /// depth along x and z for Down and Up, and width and height along x and y for Back and
        /// Forward. A Side outside these six writes nothing.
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
        /// Normalises the quad's corners to 0..1 of the grid in the same corner order as
        /// CreateVertsX, so each UV pairs with its vertex. With GridSize (10,8,4), x 4.5, y 2 and
        /// height 2, pos.x is 0.45, pos.y is 0.25 and the y span is 0.25.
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
        /// Here the quad spans x and z while pos.y stays fixed.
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
        /// Here the quad spans x and y with pos.z fixed.
        /// </summary>
        private void CreateUVsZ(float x, float y, float z, float width, float height) {
            Vector3 pos = new Vector3(x / GridSize.x, y / GridSize.y, z / GridSize.z);
            Vector2 size = new Vector2(width / GridSize.x, height / GridSize.y);
            
            Uvs[_vertexIndex + 0] = pos;
            Uvs[_vertexIndex + 1] = new Vector3(pos.x + size.x, pos.y, pos.z);
            Uvs[_vertexIndex + 2] = new Vector3(pos.x + size.x, pos.y + size.y, pos.z);
            Uvs[_vertexIndex + 3] = new Vector3(pos.x, pos.y + size.y, pos.z);
        }
        /// <summary>
        /// All four corners share one normal, giving flat shading per quad.
        /// </summary>
        private void CreateNormals(Vector3 normal) {
            Normals[_vertexIndex + 0] = normal;
            Normals[_vertexIndex + 1] = normal;
            Normals[_vertexIndex + 2] = normal;
            Normals[_vertexIndex + 3] = normal;
        }
        /// <summary>
        /// Corner 0 is the cell corner, 1 steps up by height, 2 up and deep, 3 deep only. Example:
        /// x 2, y 3, z 0, height 2, depth 1, scale 0.5 gives (1,1.5,0), (1,2.5,0), (1,2.5,0.5),
        /// (1,1.5,0.5).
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
        /// <summary>
        /// Corner 1 steps along x by width, 3 along z by depth, 2 along both.
        /// </summary>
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
        /// <summary>
        /// Corner 1 steps along x by width, 3 along y by height, 2 along both.
        /// </summary>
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
            
            // Triangles 3-2-0 and 1-0-2 both wind clockwise seen from negative x, the normal's
            // side, which Unity's default culling renders as front; reordering a triangle's
            // indices can flip it away from the viewer.
            Triangles[triangle0] = _vertexIndex + 3;
            Triangles[triangle1] = _vertexIndex + 2;
            Triangles[triangle2] = _vertexIndex + 0;
            Triangles[triangle3] = _vertexIndex + 1;
            Triangles[triangle4] = _vertexIndex + 0;
            Triangles[triangle5] = _vertexIndex + 2;
            
            CreateNormals(Vector3.left);
            // The UV x uses the cell centre, x + 0.5, so the left and right faces of one cell
            // sample the same depth in the texture even though their vertices lie one cell apart.
            CreateUVsX(x + 0.5f, y, z, height, depth);
        }
        private void CreateRightSlice(float x, float y, float z, float height, float depth) {
            var triangle0 = _triangleIndex;
            var triangle1 = _triangleIndex + 1;
            var triangle2 = _triangleIndex + 2;
            var triangle3 = _triangleIndex + 3;
            var triangle4 = _triangleIndex + 4;
            var triangle5 = _triangleIndex + 5;
            
            // The right face lies on the cell's far boundary, hence x + 1.
            CreateVertsX(x + 1, y, z, height, depth);
            
            // Split along diagonal 1-3; both triangles wind clockwise seen from positive x.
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
            
            // Both triangles wind clockwise seen from below.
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
            
            // Up face on the far y boundary; UVs still use y + 0.5.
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
            
            // Both triangles wind clockwise seen from negative z.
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
            
            // Forward face on z + 1; its triangles wind clockwise seen from positive z.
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
