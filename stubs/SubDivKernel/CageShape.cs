// Stand-in for the native SubD kernel: extrusion, bridging of faces, fitting to a triangle mesh and
// Laplace smoothing.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed unsafe partial class SubDCage
{
    /// <summary>Laminar edges extruded along the vertex normals: one new quad per edge.</summary>
    public bool ExtrudeEdges(int[] edges, double distance)
    {
        if (edges.Length == 0 || edges.Any(e => e < 0 || e >= E.Count || !IsLaminar(e))) return false;
        var copy = new Dictionary<int, int>();
        var runs = edges.Select(LaminarRun).ToList();
        foreach (var r in runs)
            foreach (int v in r.Take(2))
                if (!copy.ContainsKey(v)) copy[v] = AddVertex(Add(P[v], VertexNormal(v), distance));
        foreach (var r in runs) F.Add(new[] { r[1], r[0], copy[r[0]], copy[r[1]] });
        SyncEdges(null);
        return true;
    }

    /// <summary>A face region lifted along its normals; side quads join its boundary to the rest.</summary>
    public bool ExtrudeFaces(int[] faces, double distance)
    {
        if (faces.Length == 0 || faces.Any(f => f < 0 || f >= F.Count)) return false;
        var region = new HashSet<int>(faces);
        var boundary = new List<int[]>();
        foreach (int f in region)
        {
            var loop = F[f];
            for (int i = 0; i < loop.Length; i++)
            {
                int e = FindEdge(loop[i], loop[(i + 1) % loop.Length]);
                if (EdgeFaces(e).Count(x => region.Contains(x)) == 1) boundary.Add(new[] { loop[i], loop[(i + 1) % loop.Length] });
            }
        }
        var lifted = new Dictionary<int, int>();
        foreach (int f in region)
            foreach (int v in F[f])
                if (!lifted.ContainsKey(v)) lifted[v] = AddVertex(Add(P[v], VertexNormal(v, region.Contains), distance), VC[v]);
        foreach (int f in region) F[f] = F[f].Select(v => lifted[v]).ToArray();
        foreach (var b in boundary) F.Add(new[] { b[0], b[1], lifted[b[1]], lifted[b[0]] });
        SyncEdges(null);
        return true;
    }

    /// <summary>Two faces with the same number of sides are removed and their loops joined by a tube of
    /// quads, each corner to the nearest corner of the other loop that it has no edge to yet; faces
    /// between them (in the order given) place a ring at their centroids. A tube quad runs the edge it
    /// takes over from a removed face the way that face ran it.</summary>
    public bool BridgeFaces(int[] faces)
    {
        if (faces.Length < 2 || faces.Distinct().Count() != faces.Length || faces.Any(f => f < 0 || f >= F.Count)) return false;
        var a = F[faces[0]]; var b = F[faces[faces.Length - 1]];
        int n = a.Length;
        if (b.Length != n) return false;
        int best = 0; double bestCost = double.MaxValue;
        for (int k = 0; k < n; k++)
        {
            double cost = 0;
            for (int i = 0; i < n; i++)
            {
                int m = b[((k - i) % n + n) % n];
                // a tube edge may not double an edge the cage has
                cost += faces.Length == 2 && FindEdge(a[i], m) >= 0 ? double.MaxValue : Dist(P[a[i]], P[m]);
            }
            if (cost < bestCost) { bestCost = cost; best = k; }
        }
        if (bestCost == double.MaxValue) return false;
        var rings = new List<int[]> { a };
        var ca = Centroid(a);
        for (int j = 1; j + 1 < faces.Length; j++)
        {
            var c = Centroid(F[faces[j]]);
            rings.Add(a.Select(v => AddVertex(Add(c, Sub(P[v], ca), 1))).ToArray());
        }
        rings.Add(Enumerable.Range(0, n).Select(i => b[((best - i) % n + n) % n]).ToArray());
        for (int r = 0; r + 1 < rings.Count; r++)
            for (int i = 0; i < n; i++)
            {
                int i1 = (i + 1) % n;
                F.Add(new[] { rings[r][i], rings[r][i1], rings[r + 1][i1], rings[r + 1][i] });
            }
        RemoveFaces(new[] { faces[0], faces[faces.Length - 1] });
        SyncEdges(null);
        return true;
    }

    /// <summary>Moves cage vertices until each vertex's limit position lies within tol of the triangle mesh.
    /// Calls progress once a step; -1 from it stops the fit, which then fails and restores the cage.</summary>
    public bool FitToMesh(double[] points, int[] triangles, double tol, int maxSteps, delegate*<int, sbyte*, int> progress, sbyte* message)
    {
        var saved = P.Select(p => (double[])p.Clone()).ToList();
        for (int step = 0; step < maxSteps; step++)
        {
            if (progress != null && progress(1, message) == -1) { P = saved; Touch(); return false; }
            double worst = 0;
            var moves = new double[P.Count][];
            for (int v = 0; v < P.Count; v++)
            {
                var l = LimitPosition(v);
                var d = Sub(ClosestPoint(points, triangles, l), l);
                worst = Math.Max(worst, Math.Sqrt(Dot(d, d)));
                moves[v] = d;
            }
            if (worst <= tol) return true;
            for (int v = 0; v < P.Count; v++) P[v] = Add(P[v], moves[v], 1);
            Touch();
        }
        return false;
    }

    /// <summary>One Laplace pass: each interior vertex moves to the mean of its neighbours.</summary>
    public void Laplace()
    {
        var next = P.ToList();
        for (int v = 0; v < P.Count; v++)
        {
            var edges = VertexEdges(v);
            if (edges.Count == 0 || edges.Any(IsLaminar)) continue;
            var mean = new double[3];
            foreach (int e in edges) mean = Add(mean, P[Other(e, v)], 1.0 / edges.Count);
            next[v] = mean;
        }
        P = next;
        Touch();
    }

    public static double[] ClosestPoint(double[] pts, int[] tris, double[] p)
    {
        double[] best = null; double bestD = double.MaxValue;
        for (int t = 0; t + 2 < tris.Length; t += 3)
        {
            double[] a = At(pts, tris[t]), b = At(pts, tris[t + 1]), c = At(pts, tris[t + 2]);
            var q = ClosestOnTriangle(p, a, b, c);
            double d = Dist(p, q);
            if (d < bestD) { bestD = d; best = q; }
        }
        return best ?? p;
    }

    static double[] At(double[] pts, int i) { return new[] { pts[3 * i], pts[3 * i + 1], pts[3 * i + 2] }; }

    static double[] ClosestOnTriangle(double[] p, double[] a, double[] b, double[] c)
    {
        var ab = Sub(b, a); var ac = Sub(c, a); var ap = Sub(p, a);
        double d1 = Dot(ab, ap), d2 = Dot(ac, ap);
        if (d1 <= 0 && d2 <= 0) return a;
        var bp = Sub(p, b); double d3 = Dot(ab, bp), d4 = Dot(ac, bp);
        if (d3 >= 0 && d4 <= d3) return b;
        double vc = d1 * d4 - d3 * d2;
        if (vc <= 0 && d1 >= 0 && d3 <= 0) return Add(a, ab, d1 / (d1 - d3));
        var cp = Sub(p, c); double d5 = Dot(ab, cp), d6 = Dot(ac, cp);
        if (d6 >= 0 && d5 <= d6) return c;
        double vb = d5 * d2 - d1 * d6;
        if (vb <= 0 && d2 >= 0 && d6 <= 0) return Add(a, ac, d2 / (d2 - d6));
        double va = d3 * d6 - d5 * d4;
        if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return Add(b, Sub(c, b), (d4 - d3) / ((d4 - d3) + (d5 - d6)));
        double denom = 1 / (va + vb + vc);
        return Add(Add(a, ab, vb * denom), ac, vc * denom);
    }
}
