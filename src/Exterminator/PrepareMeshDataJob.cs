/*
 * Turns per-slice face counts into running totals in place and sizes the mesh lists for the total,
 * at four vertices and six indices per face.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Exterminator {

    [BurstCompile]
    public struct PrepareMeshDataJob : IJob {
        
        [NativeDisableParallelForRestriction] public NativeArray<int> Counters;
        
        [NativeDisableParallelForRestriction] public NativeList<Vector3> Vertices;
        [NativeDisableParallelForRestriction] public NativeList<int> Triangles;
        [NativeDisableParallelForRestriction] public NativeList<Vector3> Normals;
        [NativeDisableParallelForRestriction] public NativeList<Vector3> Uvs;

        public void Execute() {
            // Example: counts [3,2,4] become [3,5,9], giving 9 faces, 36 vertices and 54 indices;
            // Counters must be non-empty.
            for (int i = 1; i < Counters.Length; i++) {
                Counters[i] = Counters[i - 1] + Counters[i];
            }
            
            int faces = Counters[Counters.Length - 1];

            int vertices = faces * 4;
            int triangles = faces * 2 * 3;
                
            Vertices.ResizeUninitialized(vertices);
            Triangles.ResizeUninitialized(triangles);
            Normals.ResizeUninitialized(vertices);
            Uvs.ResizeUninitialized(vertices);
        }
        
    }
    
}
