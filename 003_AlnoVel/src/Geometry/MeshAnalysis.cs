using AlnoVel.Geometry.Extensions;
using Speckle.DoubleNumerics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.Geometry
{
    public static class MeshAnalysis
    {
        /// <summary>
        /// Returns a list of Triangles found to be degenerate (zero area) in a mesh
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static List<Triangle> FindDegenerateTriangles(InfraMesh mesh)
        {
            var verts = mesh.Vertices;   //Pointer

            // Uses a 1e-6 tolerance; a triangle index outside the vertex list throws here rather
            // than being reported.
            return mesh.Triangles.Where(tri => GeometryHelper.IsDegenerateTriangle(verts[tri.A], verts[tri.B], verts[tri.C], VectorExtensions.EpsilonCoarse)).ToList();
        }

        /// <summary>
        /// Returns true if the triangles are consistently wound, aka either all Clockwise or all CounterClockwise
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="cwTriangles"></param>
        /// <param name="ccwTriangles"></param>
        /// <param name="degenerateTriangles"></param>
        /// <returns></returns>
        public static bool ValidateWindingOrder(InfraMesh mesh, out List<Triangle> cwTriangles, out List<Triangle> ccwTriangles, out List<Triangle> degenerateTriangles)
        {
            var triangles = mesh.Triangles;     //Pointer
            var verts = mesh.Vertices;   //Pointer
            cwTriangles = new List<Triangle>();
            ccwTriangles = new List<Triangle>();
            degenerateTriangles = new List<Triangle>();

            // Seeded from the first triangle so it is judged against its own normal; the UnitY
            // default is used only when there are no triangles.
            Vector3 previousNormal = Vector3.UnitY;
            if (triangles.Count > 0)
            {
                var first = triangles[0];
                previousNormal = GeometryHelper.CalculateNormal(verts[first.A], verts[first.B], verts[first.C]);
            }

            for (int i = 0; i < triangles.Count; i++)
            {
                var tri = triangles[i];
                var A = verts[tri.A];
                var B = verts[tri.B];
                var C = verts[tri.C];

                // Signed area below the tolerance, including any negative value, is counted as
                // degenerate and skipped without updating previousNormal.
                if (GeometryHelper.CalculateSignedArea(A, B, C) < VectorExtensions.EpsilonCoarse)
                {
                    degenerateTriangles.Add(tri);
                    continue;
                }

                // Each triangle is classified relative to the normal of the last non-degenerate
                // triangle, not a single fixed reference direction.
                var ordering = GeometryHelper.CalculateWindingOrder(A, B, C, previousNormal);

                switch (ordering)
                {
                    case WindingOrder.Clockwise:
                        cwTriangles.Add(triangles[i]);
                        break;
                    case WindingOrder.CounterClockwise:
                        ccwTriangles.Add(triangles[i]);
                        break;
                    default:
                        degenerateTriangles.Add(triangles[i]);
                        break;
                }

                //finally calculate the most recent normal
                previousNormal = GeometryHelper.CalculateNormal(A, B, C);
            }

            // If there are degenerate triangles return false early
            // User should take action to clean and re-validate the mesh
            if(degenerateTriangles.Count > 0)
                return false;

            // Consistent when either list is empty, so a mesh with no triangles is reported as
            // consistent.
            return !(cwTriangles.Count > 0 && ccwTriangles.Count > 0);
        }

        /// <summary>
        /// Analyzes a collection of input triangles and compares their orientation
        /// If orientation is not consistent, the triangle is added to a return collection
        /// To assure validity afterwards, flip all returned triangles
        /// </summary>
        /// <param name="triangles"></param>
        /// <returns></returns>
        public static List<Triangle> FindFlippedTrianglePairs(IList<Triangle> triangles)
        {
            int triCount = triangles.Count;
            var visited = new bool[triCount];
            var flipped = new bool[triCount];
            var flippedList = new List<Triangle>();
            var queue = new Queue<int>();

            // Build adjacency using existing method
            var adjacency = BuildAdjacency(triangles);

            // Restarting from each unvisited triangle covers every disconnected piece of the mesh.
            for (int startTriIndex = 0; startTriIndex < triCount; startTriIndex++)
            {
                if (!visited[startTriIndex])
                {
                    visited[startTriIndex] = true;
                    queue.Enqueue(startTriIndex);

                    while (queue.Count > 0)
                    {
                        var curTriIndex = queue.Dequeue();
                        var curTri = triangles[curTriIndex];
                        var neighbourIndices = adjacency[curTriIndex];
                        foreach (var neighbourIndex in neighbourIndices)
                        {
                            if (!visited[neighbourIndex])
                            {
                                // Compare ordering of shared edge between neighbors, with the current
                                // triangle as it will be once the returned triangles are flipped
                                if (HasSameOrientation(curTri, triangles[neighbourIndex]) == flipped[curTriIndex])
                                {
                                    flipped[neighbourIndex] = true;
                                    flippedList.Add(triangles[neighbourIndex]);
                                }

                                // Marking on enqueue rather than on dequeue keeps each triangle
                                // from being queued twice.
                                visited[neighbourIndex] = true;
                                queue.Enqueue(neighbourIndex);
                            }
                        }
                    }
                }
            }

            return flippedList;
        }

        public static bool HasSameOrientation(Triangle triA, Triangle triB)
        {
            var sharedVertices = new List<int>();

            // Identify two vertices that they share
            for (int i = 0; i < 3; i++)
            {
                int vA = triA[i];
                if (triB.A == vA || triB.B == vA || triB.C == vA)
                    sharedVertices.Add(vA);
            }

            // Should be exactly 2 shared vertices. Otherwise, they don't share a boundary
            if (sharedVertices.Count != 2)
                return true;

            // Find orderings
            int firstIndexA = IndexOf(triA, sharedVertices[0]);
            int secondIndexA = IndexOf(triA, sharedVertices[1]);
            // True when the shared pair appears in cyclic order in triA; for A=1, B=2, C=3 with
            // shared 2 and 3, index 1 then 2 gives true.
            bool isAB = (secondIndexA == (firstIndexA + 1) % 3);

            int firstIndexB = IndexOf(triB, sharedVertices[0]);
            int secondIndexB = IndexOf(triB, sharedVertices[1]);
            bool isBA_inWindingOrder = (secondIndexB == (firstIndexB + 1) % 3);

            // Consistently oriented neighbours traverse their shared edge in opposite directions
            return (isAB != isBA_inWindingOrder);
        }

        private static int IndexOf(Triangle tri, int vertexIndex)
        {
            if (tri.A == vertexIndex) return 0;
            if (tri.B == vertexIndex) return 1;
            return tri.C == vertexIndex ? 2 : -1;
        }

        /// <summary>
        /// Helper method relying on edge-to-edge relationships to find, for any given triangle in a collection, neighbouring triangle indices
        /// Uses the EdgeKey which is tuple-based to find matches
        /// EdgeKey.Min and EdgeKey.Max are calculated so that for any two verts of interest, every instance is found regardless of winding
        /// 
        /// Triangles are processed linearly, so triangle A is compared to triangle B etc etc. Similarly for the resulting collection
        /// </summary>
        /// <param name="triangles"></param>
        /// <returns></returns>
        private static List<int>[] BuildAdjacency(IList<Triangle > triangles)
        {
            var triCount = triangles.Count;
            var adjacency = new List<int>[triCount];
            for (int i = 0; i < triCount; i++)
            {
                adjacency[i] = new List<int>();
            }

            // This dictionary maps an edge (stored as a min-max tuple) to the index of the first triangle that referenced it.
            var edgeDict = new Dictionary<(int min, int max), int>();

            for (int i = 0; i < triCount; i++)
            {
                var tri = triangles[i];
                // Each triangle contributes edges A-B, B-C and C-A.
                var verts = new int[] { tri.A, tri.B, tri.C };

                // Edges: (0->1), (1->2), (2->0)
                for (int j = 0; j < 3; j++)
                {
                    var v0 = verts[j];
                    var v1 = verts[(j + 1) % 3];
                    // The key is ordered by min and max, so edge 5-2 and edge 2-5 map to the same
                    // entry whatever the winding.
                    var key = (Math.Min(v0, v1), Math.Max(v0, v1));

                    if (edgeDict.TryGetValue(key, out var foundTri))
                    {
                        // Only the first triangle to use an edge is stored; a third triangle on a
                        // non-manifold edge links to that first one alone, and a triangle
                        // repeating an edge can list a neighbour twice.
                        adjacency[i].Add(foundTri);
                        adjacency[foundTri].Add(i);
                    }
                    else
                    {
                        edgeDict[key] = i;
                    }
                }
            }

            return adjacency;
        }
    }
}
