using System;
using System.Collections.Generic;
using System.Linq;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;
using Speckle.DoubleNumerics;

namespace AlnoVel.Geometry
{
    /// <summary>
    /// Utility to group coplanar connected triangles and extract boundary edges.
    /// </summary>
    public static class TriangleGrouping
    {
        public class TriangleGroup
        {
            public Vector3 AverageNormal;
            public List<List<int>> OuterLoops = new List<List<int>>();
            public List<Triangle> Triangles = new List<Triangle>();
        }

        /// <summary>
        /// Group coplanar, edge-connected triangles (robust version).
        /// For each coplanar group in triangles, find boundary edges whose boundary loops are closed.
        /// Winding for each loop is computed and corrected to orient CCW when treated as a 2D polygon
        /// projected using the dimension of maximal normal magnitude.
        ///
        /// vertices: indexed vertex position list
        /// triangles: triangle indices referencing vertices
        /// angleToleranceDeg: tolerated angle between triangle normals (in degrees)
        /// planeDistanceTolerance: tolerated distance of other triangle vertices from the
        /// plane defined by a seed triangle's normal
        ///
        /// Returns list of TriangleGroup where OuterLoops contains index loops (each loop is a closed polygon
        /// using the original vertex indices, in CCW winding when projected).
        /// </summary>
        public static List<TriangleGroup> GroupCoplanarConnectedTriangles(
            IList<Vector3> vertices,
            IList<Triangle> triangles,
            double angleToleranceDeg = 3.0,
            double planeDistanceTolerance = 1e-4f
        )
        {
            if (vertices == null) throw new ArgumentNullException(nameof(vertices));
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));

            // Every per-triangle array below is indexed by the triangle's position in the input
            // list.
            var count = triangles.Count;

            var triNormals = new Vector3[count];
            var triPlaneD = new double[count]; // plane equation constant for each triangle
            var degenerate = new bool[count];

            // Compute normals and plane distance constants
            for (int t = 0; t < count; t++)
            {
                var tri = triangles[t];
                var v0 = vertices[tri.A];
                var v1 = vertices[tri.B];
                var v2 = vertices[tri.C];

                // Normal via cross product of edges
                var normal = Vector3.Cross(v1 - v0, v2 - v0);
                // Dividing by the length below makes the normal unit length.
                var length = normal.Length();

                // Degenerate triangle check (extremely small area)
                if (length <= 1e-9f)
                {
                    // Degenerate triangles are left out of the edge map, the adjacency and the
                    // groups, so they appear in no output group.
                    degenerate[t] = true;
                    triNormals[t] = Vector3.Zero;
                    triPlaneD[t] = 0.0;
                    continue;
                }

                normal /= length;

                triNormals[t] = normal;
                // plane equation: dot(normal, X) + d = 0
                triPlaneD[t] = -Vector3.Dot(normal, v0);
            }

            // Map from edge key to triangles incident to that edge
            var edgeMap = new Dictionary<EdgeKey, List<int>>();
            for (int t = 0; t < count; t++)
            {
                // Only non-degenerate triangles register edges, so they cannot link neighbours.
                if (degenerate[t]) continue;
                var tri = triangles[t];
                AddEdge(edgeMap, new EdgeKey(tri.A, tri.B), t);
                AddEdge(edgeMap, new EdgeKey(tri.B, tri.C), t);
                AddEdge(edgeMap, new EdgeKey(tri.C, tri.A), t);
            }

            // compute adjacency between coplanar triangles (neighbors across edges)
            var adjacency = new List<int>[count];
            for (int i = 0; i < count; i++)
                adjacency[i] = new List<int>();

            // Turns the tolerance into a dot-product limit; at 3 degrees this is about 0.9986.
            double cosThreshold = Math.Cos(angleToleranceDeg * Math.PI / 180.0);

            // For each edge that is shared by two triangles, check whether those triangles are coplanar.
            foreach (var kvp in edgeMap)
            {
                // Edges shared by more than two triangles are compared in every pair.
                var tris_involved = kvp.Value;
                for (int i = 0; i < tris_involved.Count; i++)
                {
                    for (int j = i + 1; j < tris_involved.Count; j++)
                    {
                        int tA = tris_involved[i];
                        int tB = tris_involved[j];
                        if (degenerate[tA] || degenerate[tB]) continue;

                        // The check measures B's corners against A's plane only, and each pair is
                        // tested once, in list order.
                        if (AreTrianglesCoplanar(vertices, triangles, tA, tB, triNormals, triPlaneD, cosThreshold, planeDistanceTolerance))
                        {
                            // they are coplanar across this edge — connect them
                            adjacency[tA].Add(tB);
                            adjacency[tB].Add(tA);
                        }
                    }
                }
            }

            // BFS / DFS to find connected components (coplanar-connected groups)
            var visited = new bool[count];
            var groupsAsIndices = new List<List<int>>();

            for (int t = 0; t < count; t++)
            {
                if (degenerate[t] || visited[t]) continue;

                // The walk is breadth-first; marking on enqueue keeps a triangle from being queued
                // twice.
                var queue = new Queue<int>();
                var group = new List<int>();
                queue.Enqueue(t);
                visited[t] = true;

                while (queue.Count > 0)
                {
                    int ct = queue.Dequeue();
                    group.Add(ct);
                    var neigh = adjacency[ct];
                    for (int n = 0; n < neigh.Count; n++)
                    {
                        int nb = neigh[n];
                        if (!visited[nb])
                        {
                            visited[nb] = true;
                            queue.Enqueue(nb);
                        }
                    }
                }

                if (group.Count > 0)
                    groupsAsIndices.Add(group);
            }

            // Convert low-level groups to TriangleGroup with boundary loops
            var result = new List<TriangleGroup>();

            foreach (var groupIdxList in groupsAsIndices)
            {
                var tg = new TriangleGroup();

                // Collect the triangles of the group
                foreach (var tIdx in groupIdxList)
                {
                    tg.Triangles.Add(triangles[tIdx]);
                }

                // Determine the average normal for the group
                var averageNormal = Vector3.Zero;
                foreach (var tIdx in groupIdxList)
                {
                    averageNormal += triNormals[tIdx];
                }

                // Opposite-facing normals can cancel out, so a near-zero sum falls back to +Z.
                if (averageNormal.LengthSquared() > VectorExtensions.EpsilonCoarse)
                    averageNormal = Vector3.Normalize(averageNormal);
                else
                    averageNormal = Vector3.UnitZ;

                tg.AverageNormal = averageNormal;

                // Build edge incidence for triangles in this group:
                // edgeKey -> list of triangle indices (original indices)
                var localEdgeMap = new Dictionary<EdgeKey, List<int>>();
                foreach (var tIdx in groupIdxList)
                {
                    var tri = triangles[tIdx];
                    AddEdge(localEdgeMap, new EdgeKey(tri.A, tri.B), tIdx);
                    AddEdge(localEdgeMap, new EdgeKey(tri.B, tri.C), tIdx);
                    AddEdge(localEdgeMap, new EdgeKey(tri.C, tri.A), tIdx);
                }

                // Boundary edges are those that belong to exactly one triangle in the group
                var boundaryEdges = new HashSet<EdgeKey>();
                foreach (var kv in localEdgeMap)
                {
                    // Edges used once within the group form its outline; edges used twice or more
                    // are internal.
                    if (kv.Value.Count == 1)
                    {
                        boundaryEdges.Add(kv.Key);
                    }
                }

                // Build boundary adjacency map from boundary edges (undirected)
                var boundaryAdj = new Dictionary<int, List<int>>();

                foreach (var e in boundaryEdges)
                {
                    if (!boundaryAdj.TryGetValue(e.A, out var listA))
                    {
                        listA = new List<int>();
                        boundaryAdj[e.A] = listA;
                    }
                    listA.Add(e.B);

                    if (!boundaryAdj.TryGetValue(e.B, out var listB))
                    {
                        listB = new List<int>();
                        boundaryAdj[e.B] = listB;
                    }
                    listB.Add(e.A);
                }

                // Both inner and outer outlines land in OuterLoops, with no distinction between
                // them.
                var loops = BuildBoundaryLoops(boundaryEdges, boundaryAdj);

                // Post-process: compute winding for each loop (2D projection) and reverse if CW
                foreach (var loop in loops)
                {
                    // Loops of fewer than three vertices have no area and keep their traversal
                    // order.
                    if (loop.Count < 3) continue;
                    bool isCCW = IsLoopWindingConsistent(loop, vertices, tg.AverageNormal);
                    if (!isCCW)
                        loop.Reverse();
                }

                tg.OuterLoops.AddRange(loops);

                result.Add(tg);
            }

            return result;
        }

        #region helper types & functions

        /// <summary>
        /// An undirected edge key: the constructor stores the smaller index in A, so (3,7) and
        /// (7,3) are equal.
        /// </summary>
        private struct EdgeKey : IEquatable<EdgeKey>
        {
            public int A;
            public int B;

            public EdgeKey(int a, int b)
            {
                if (a <= b) { A = a; B = b; }
                else { A = b; B = a; }
            }

            public bool Equals(EdgeKey other) => A == other.A && B == other.B;
            public override bool Equals(object obj) => obj is EdgeKey && Equals((EdgeKey)obj);
            /// <summary>
            /// Multiplies by two large constants and XORs the results; the multiplication can
            /// overflow in unchecked arithmetic without harm.
            /// </summary>
            public override int GetHashCode() => (A * 73856093) ^ (B * 19349663);
        }

        /// <summary>
        /// Build closed boundary loops from boundaryEdges using boundaryAdj adjacency.
        /// boundaryAdj must contain adjacency lists for all vertices used by the boundary edges.
        /// Returns a list of loops; each loop is a list of vertex indices in traversal order (open loop representation).
        /// </summary>
        private static List<List<int>> BuildBoundaryLoops(
            HashSet<EdgeKey> boundaryEdges,
            Dictionary<int, List<int>> boundaryAdj)
        {
            var remainingEdges = new HashSet<EdgeKey>(boundaryEdges);
            // Works on copies of the adjacency lists so removing edges leaves the caller's map
            // unchanged.
            var adj = boundaryAdj.ToDictionary(kv => kv.Key, kv => new List<int>(kv.Value));

            var loops = new List<List<int>>();

            // First, extract open loops: start at vertices with degree == 1
            var endpoints = adj.Keys.Where(k => adj[k].Count == 1).ToList();
            foreach (var start in endpoints)
            {
                // An earlier walk may already have used up this endpoint.
                if (!adj.ContainsKey(start)) continue;

                var loop = new List<int> { start };
                int cur = start;

                while (true)
                {
                    if (!adj.TryGetValue(cur, out var neighbors) || neighbors.Count == 0)
                        break;

                    // Where a vertex has several boundary neighbours, the first one left in its
                    // list is taken.
                    int next = neighbors[0];

                    RemoveUndirectedEdge(cur, next);

                    loop.Add(next);
                    cur = next;
                }

                // Always true here, so open chains are added even when they are not closed.
                if (loop.Count > 0)
                    loops.Add(loop);
            }

            // Then, extract closed loops from remaining edges
            while (remainingEdges.Count > 0)
            {
                var e = remainingEdges.First();
                int start = e.A;
                int next = e.B;

                var loop = new List<int> { start, next };

                RemoveUndirectedEdge(start, next);

                int cur = next;
                while (true)
                {
                    if (!adj.TryGetValue(cur, out var neighbors) || neighbors.Count == 0)
                        break;

                    int nxt = neighbors[0];

                    RemoveUndirectedEdge(cur, nxt);

                    // Reaching the start again closes the loop without adding the start twice, so
                    // the loop lists each vertex once.
                    if (nxt == loop[0])
                        break;

                    loop.Add(nxt);
                    cur = nxt;
                }

                loops.Add(loop);
            }

            return loops;

            // local functions capture adj and remainingEdges
            void RemoveUndirectedEdge(int u, int v)
            {
                // Removing from remainingEdges as well keeps the outer while loop from ending up
                // with edges that are never walked.
                var ek = new EdgeKey(u, v);
                remainingEdges.Remove(ek);

                if (adj.TryGetValue(u, out var listU))
                {
                    for (int i = 0; i < listU.Count; i++)
                    {
                        if (listU[i] == v) { listU.RemoveAt(i); break; }
                    }
                    // A vertex with no edges left is removed from the map so the lookups above
                    // stop there.
                    if (listU.Count == 0) adj.Remove(u);
                }

                if (adj.TryGetValue(v, out var listV))
                {
                    for (int i = 0; i < listV.Count; i++)
                    {
                        if (listV[i] == u) { listV.RemoveAt(i); break; }
                    }
                    if (listV.Count == 0) adj.Remove(v);
                }
            }
        }

        private static void AddEdge(Dictionary<EdgeKey, List<int>> dict, EdgeKey key, int triIndex)
        {
            if (!dict.TryGetValue(key, out var list))
            {
                list = new List<int>();
                dict[key] = list;
            }
            list.Add(triIndex);
        }

        /// <summary>
        /// Returns true if triangles tA and tB are connected via an edge and "coplanar".
        /// Coplanar tests:
        /// 1) Normals must be nearly parallel  (dot(nA, nB) >= angleThreshold)
        /// 2) All three vertices of triangle tB must lie within planeDistanceTolerance of the plane that triangle tA defines.
        /// </summary>
        private static bool AreTrianglesCoplanar(
            IList<Vector3> vertices,
            IList<Triangle> triangles,
            int tA,
            int tB,
            IList<Vector3> triNormals,
            double[] triPlaneD,
            double angleThreshold,
            double planeDistanceTolerance)
        {
            var normalA = triNormals[tA];
            var normalB = triNormals[tB];

            // Degenerate normals are not coplanar
            if (normalA == Vector3.Zero || normalB == Vector3.Zero)
                return false;

            // Check angle between normals
            if (Vector3.Dot(normalA, normalB) < angleThreshold)
                return false;

            // Plane of triangle A: dot(normalA, X) + planeD = 0
            var planeD = triPlaneD[tA];

            var triB = triangles[tB];
            for (int v = 0; v < 3; v++)
            {
                // A tolerance in the same length units as the vertices; any corner beyond it fails
                // the check.
                var vertexIdx = triB[v];
                var vertex = vertices[vertexIdx];
                double dot = Vector3.Dot(normalA, vertex) + planeD;
                if (Math.Abs(dot) > planeDistanceTolerance)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compute signed area of a loop in 2D projection (dropping axis of triangle group's normal with max magnitude).
        /// Returns true if the loop is CCW when projected (positive area), false otherwise.
        /// </summary>
        private static bool IsLoopWindingConsistent(List<int> loop, IList<Vector3> vertices, Vector3 normal)
        {
            // Project out the axis with the largest magnitude of the normal
            var n = new Vector3(Math.Abs(normal.X), Math.Abs(normal.Y), Math.Abs(normal.Z));
            // Dropping the axis where the normal is largest keeps the projection from collapsing;
            // ties prefer the lower axis.
            int dropAxis = 0; // 0 -> x, 1 -> y, 2 -> z
            if (n.Y > n.X) dropAxis = 1;
            if (n.Z > n.Get(dropAxis)) dropAxis = 2;

            // Build projected 2D points
            var projected = new List<Vector2>(loop.Count);
            foreach (var vi in loop)
            {
                var v = vertices[vi];
                if (dropAxis == 0)
                {
                    projected.Add(v.ToYZ());
                }
                else if (dropAxis == 1)
                {
                    projected.Add(v.ToXZ());
                }
                else
                {
                    projected.Add(v.ToXY());
                }
            }

            // compute signed area — positive for CCW in right-handed 2D basis
            double area = 0.0;
            for (int i = 0; i < projected.Count; i++)
            {
                var a = projected[i];
                var b = projected[(i + 1) % projected.Count];
                // Shoelace formula. For example (0,0),(1,0),(0,1) gives 0 + 1 + 0 = 1, an area of
                // 0.5, so the loop counts as counter-clockwise.
                area += (a.X * b.Y - b.X * a.Y);
            }
            area *= 0.5;
            // A zero area counts as not counter-clockwise, so degenerate loops get reversed.
            return area > 0.0;
        }

        /// <summary>
        /// Any index other than 0 or 1 returns Z.
        /// </summary>
        private static double Get(this Vector3 v, int i)
        {
            switch (i)
            {
                case 0: return v.X;
                case 1: return v.Y;
                default: return v.Z;
            }
        }

        #endregion
    }
}
