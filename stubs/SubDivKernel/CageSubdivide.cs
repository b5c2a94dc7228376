// Stand-in for the native SubD kernel: Catmull-Clark refinement with semi-sharp creases, and limit
// evaluation of vertices, faces and edges.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed unsafe partial class SubDCage
{
    static float ChildCrease(float s) { return s >= Sharp ? Sharp : Math.Max(0f, s - 1f); }

    float EdgeSharpness(int e) { return EdgeFaces(e).Count != 2 ? Sharp : EC[e]; }

    /// <summary>One Catmull-Clark step: old vertices keep their ids, then one edge point per edge
    /// (V + e), then one face point per face (V + E + f); the child quads of a face follow its corners.</summary>
    public bool Subdivide()
    {
        if (F.Count == 0) return false;
        int nv = P.Count, ne = E.Count, nf = F.Count;
        var fp = F.Select(Centroid).ToArray();
        var ep = new double[ne][];
        for (int e = 0; e < ne; e++)
        {
            var mid = Lerp(P[E[e][0]], P[E[e][1]], 0.5);
            var faces = EdgeFaces(e);
            float s = EdgeSharpness(e);
            var smooth = faces.Count == 2 ? Lerp(mid, Lerp(fp[faces[0]], fp[faces[1]], 0.5), 0.5) : mid;
            ep[e] = s >= 1 ? mid : Lerp(smooth, mid, s);
        }
        var vp = new double[nv][];
        for (int v = 0; v < nv; v++)
        {
            var edges = VertexEdges(v);
            var faces = VertexFaces(v);
            var p = P[v];
            double[] smooth = p;
            if (edges.Count > 0 && faces.Count == edges.Count && edges.Count >= 3)
            {
                int n = edges.Count;
                var q = new double[3]; var r = new double[3];
                foreach (int f in faces) q = Add(q, fp[f], 1.0 / n);
                foreach (int e in edges) r = Add(r, Lerp(P[E[e][0]], P[E[e][1]], 0.5), 1.0 / n);
                smooth = Add(Add(Add(new double[3], q, 1.0 / n), r, 2.0 / n), p, (n - 3.0) / n);
            }
            var sharp = edges.Where(e => EdgeSharpness(e) > 0).ToList();
            double[] rule = null;
            double sharpness = 0;
            if (VC[v] > 0 || sharp.Count >= 3 || (faces.Count == 1 && sharp.Count >= 2))
            {
                rule = p;
                sharpness = VC[v] > 0 ? VC[v] : sharp.Average(e => EdgeSharpness(e));
            }
            else if (sharp.Count == 2)
            {
                var a = P[Other(sharp[0], v)]; var b = P[Other(sharp[1], v)];
                rule = Add(Add(Add(new double[3], a, 0.125), b, 0.125), p, 0.75);
                sharpness = sharp.Average(e => EdgeSharpness(e));
            }
            vp[v] = rule == null ? smooth : sharpness >= 1 ? rule : Lerp(smooth, rule, sharpness);
        }
        var creases = new Dictionary<long, float>();
        for (int e = 0; e < ne; e++)
        {
            float s = ChildCrease(EC[e]);
            creases[Key(E[e][0], nv + e)] = s;
            creases[Key(nv + e, E[e][1])] = s;
        }
        var newFaces = new List<int[]>();
        for (int f = 0; f < nf; f++)
        {
            var loop = F[f]; var fe = FaceEdges(f); int n = loop.Length;
            for (int j = 0; j < n; j++)
                newFaces.Add(new[] { loop[j], nv + fe[j], nv + ne + f, nv + fe[(j + n - 1) % n] });
        }
        P = vp.Concat(ep).Concat(fp).ToList();
        VC = VC.Select(ChildCrease).Concat(Enumerable.Repeat(0f, ne + nf)).ToList();
        F = newFaces;
        E.Clear(); EC.Clear(); Marked.Clear();
        SyncEdges(creases);
        return true;
    }

    // ---- limit evaluation, cached per revision ----
    int limitRevision = -1;
    List<SubDCage> levels;
    List<int[]> childOffsets;
    double[][] limit;

    void Refine()
    {
        if (limitRevision == revision) return;
        float maxSemi = EC.Concat(VC).Where(s => s < Sharp).DefaultIfEmpty(0f).Max();
        int depth = Math.Min(4, Math.Max(3, (int)Math.Ceiling(maxSemi)));
        levels = new List<SubDCage> { this };
        childOffsets = new List<int[]>();
        var cur = this;
        for (int l = 0; l < depth && cur.F.Count > 0; l++)
        {
            var offsets = new int[cur.F.Count];
            for (int f = 1; f < cur.F.Count; f++) offsets[f] = offsets[f - 1] + cur.F[f - 1].Length;
            childOffsets.Add(offsets);
            cur = cur.Clone();
            cur.Subdivide();
            levels.Add(cur);
        }
        limit = new double[cur.P.Count][];
        for (int v = 0; v < cur.P.Count; v++) limit[v] = cur.LimitOf(v);
        limitRevision = revision;
    }

    double[] LimitOf(int v)
    {
        var edges = VertexEdges(v); var faces = VertexFaces(v); var p = P[v];
        var sharp = edges.Where(e => EdgeSharpness(e) >= 1).ToList();
        if (VC[v] >= 1 || sharp.Count >= 3 || (faces.Count == 1 && sharp.Count >= 2) || edges.Count == 0) return p;
        if (sharp.Count == 2)
            return Add(Add(Add(new double[3], P[Other(sharp[0], v)], 1.0 / 6), P[Other(sharp[1], v)], 1.0 / 6), p, 4.0 / 6);
        int n = edges.Count;
        if (faces.Count != n || faces.Any(f => F[f].Length != 4)) return p;
        var sum = Add(new double[3], p, n * n);
        foreach (int e in edges) sum = Add(sum, P[Other(e, v)], 4);
        foreach (int f in faces) sum = Add(sum, P[RotateTo(F[f], v)[2]], 1);
        return Add(new double[3], sum, 1.0 / (n * (n + 5)));
    }

    public double[] LimitPosition(int v) { Refine(); return limit[v]; }

    /// <summary>Point of face f's limit surface at (u, v) in the unit square: descends through the child
    /// that holds the parameter, then interpolates the limit points of the last child's corners.</summary>
    public double[] EvaluateFace(int f, double u, double v)
    {
        Refine();
        double[][] c = { new[] { 0.0, 0.0 }, new[] { 1.0, 0.0 }, new[] { 1.0, 1.0 }, new[] { 0.0, 1.0 } };
        int[] corners = F[f];
        for (int l = 0; l + 1 < levels.Count; l++)
        {
            int q = u < 0.5 ? (v < 0.5 ? 0 : 3) : (v < 0.5 ? 1 : 2);
            double[] cq = c[q], a = c[(q + 1) % 4], b = c[(q + 3) % 4];
            double du = u - cq[0], dv = v - cq[1];
            u = 4 * (du * (a[0] - cq[0]) / 2 + dv * (a[1] - cq[1]) / 2);
            v = 4 * (du * (b[0] - cq[0]) / 2 + dv * (b[1] - cq[1]) / 2);
            int j = q % corners.Length;
            f = childOffsets[l][f] + j;
            corners = levels[l + 1].F[f];
        }
        var L = corners.Select(x => limit[x]).ToArray();
        if (L.Length != 4) return L[0];
        return Add(Add(Add(Add(new double[3], L[0], (1 - u) * (1 - v)), L[1], u * (1 - v)), L[2], u * v), L[3], (1 - u) * v);
    }

    /// <summary>Point of edge e's limit curve at t (0 = its first vertex, 1 = its second).</summary>
    public double[] EvaluateEdge(int e, double t)
    {
        Refine();
        int a = E[e][0], b = E[e][1];
        for (int l = 0; l + 1 < levels.Count; l++)
        {
            int mid = levels[l].P.Count + levels[l].FindEdge(a, b);
            if (t < 0.5) { b = mid; t *= 2; } else { a = mid; t = 2 * t - 1; }
        }
        return Lerp(limit[a], limit[b], t);
    }
}
