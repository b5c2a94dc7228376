/*
 * Finds how far each cage vertex near the selection lies from it along cage edges, with a Dijkstra
 * search. Every selected vertex starts at distance zero, and each edge counts as the straight-line
 * distance between its two end positions. An empty selection gives an empty result.
 */
using System.Collections.Generic;

namespace SubDivWrapper
{
    /// <summary>
    /// Neighbourhood searches over the cage.
    /// </summary>
    internal static unsafe class ModifySubdiv
    {
        /// <summary>
        /// For each unselected vertex whose distance along cage edges from the selection is within
        /// distance, that distance.
        /// </summary>
        internal static Dictionary<int, float> FindProportion(SubDivBodyWrapperData data, double distance, HashSet<int> selectedVertexIds)
        {
            Subdivision* subDiv = data.SubDiv();
            var p = stackalloc double[3];
            var q = stackalloc double[3];
            var best = new Dictionary<int, double>();
            var queue = new PriorityQueue<int, double>();
            foreach (int v in selectedVertexIds)
            {
                best[v] = 0;
                queue.Enqueue(v, 0);
            }
            while (queue.TryDequeue(out int v, out double d))
            {
                // A vertex can be queued more than once, so an entry whose distance has since been
                // beaten is stale and is skipped.
                if (d > best[v])
                    continue;
                subDiv->GetPosition(v, p);
                for (int i = 0; i < subDiv->GetVertexNumEdges(v); i++)
                {
                    int e = subDiv->GetVertexEdge(v, i);
                    // Takes whichever end of the edge is not v.
                    int w = subDiv->GetEdgeVertex(e, 0) == v ? subDiv->GetEdgeVertex(e, 1) : subDiv->GetEdgeVertex(e, 0);
                    subDiv->GetPosition(w, q);
                    double next = d + System.Math.Sqrt((p[0] - q[0]) * (p[0] - q[0]) + (p[1] - q[1]) * (p[1] - q[1]) + (p[2] - q[2]) * (p[2] - q[2]));
                    // Paths longer than distance are never recorded, which bounds the search. For
                    // example, with distance 1 and two edges of 0.6 in a row, the second
                    // neighbour's 1.2 is dropped.
                    if (next <= distance && (!best.TryGetValue(w, out double known) || next < known))
                    {
                        best[w] = next;
                        queue.Enqueue(w, next);
                    }
                }
            }
            var result = new Dictionary<int, float>();
            // Selected vertices keep 0 in best and are left out, and the distances are narrowed to
            // float.
            foreach (var pair in best)
                if (!selectedVertexIds.Contains(pair.Key))
                    result.Add(pair.Key, (float)pair.Value);
            return result;
        }
    }
}
