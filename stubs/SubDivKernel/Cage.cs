// Stand-in for the native SubD kernel: the managed cage behind a Subdivision handle.
// Vertices, edges and faces are positional ids; an edit keeps the ids it can, appends new elements,
// and refills a removed id with the last one so ids stay 0..n-1.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed unsafe partial class SubDCage
{
    public const float Sharp = 10f;
    public List<double[]> P = new List<double[]>();
    public List<float> VC = new List<float>();
    public List<int[]> F = new List<int[]>();
    public List<int[]> E = new List<int[]>();
    public List<float> EC = new List<float>();
    public HashSet<int> Marked = new HashSet<int>();

    static int revisionCounter;
    int revision = ++revisionCounter;
    int topoRevision = -1;
    Dictionary<long, int> edgeOf;
    List<int>[] edgeFaces, vertEdges, vertFaces;
    int[][] faceEdges;

    public void Touch() { revision = ++revisionCounter; }

    /// <summary>Changes with every edit of any cage, so it names one state of one cage.</summary>
    public int Revision => revision;

    static long Key(int a, int b) { return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a; }

    void Topology()
    {
        if (topoRevision == revision) return;
        edgeOf = new Dictionary<long, int>();
        for (int e = 0; e < E.Count; e++) edgeOf[Key(E[e][0], E[e][1])] = e;
        edgeFaces = new List<int>[E.Count];
        vertEdges = new List<int>[P.Count];
        vertFaces = new List<int>[P.Count];
        for (int e = 0; e < E.Count; e++) edgeFaces[e] = new List<int>();
        for (int v = 0; v < P.Count; v++) { vertEdges[v] = new List<int>(); vertFaces[v] = new List<int>(); }
        for (int e = 0; e < E.Count; e++) { vertEdges[E[e][0]].Add(e); vertEdges[E[e][1]].Add(e); }
        faceEdges = new int[F.Count][];
        for (int f = 0; f < F.Count; f++)
        {
            int[] loop = F[f];
            faceEdges[f] = new int[loop.Length];
            for (int i = 0; i < loop.Length; i++)
            {
                int e = edgeOf[Key(loop[i], loop[(i + 1) % loop.Length])];
                faceEdges[f][i] = e;
                edgeFaces[e].Add(f);
                vertFaces[loop[i]].Add(f);
            }
        }
        topoRevision = revision;
    }

    public int FindEdge(int a, int b) { Topology(); return edgeOf.TryGetValue(Key(a, b), out int e) ? e : -1; }
    public int[] FaceEdges(int f) { Topology(); return faceEdges[f]; }
    public List<int> EdgeFaces(int e) { Topology(); return edgeFaces[e]; }
    public List<int> VertexEdges(int v) { Topology(); return vertEdges[v]; }
    public List<int> VertexFaces(int v) { Topology(); return vertFaces[v]; }
    public bool IsLaminar(int e) { return EdgeFaces(e).Count == 1; }
    public int Other(int e, int v) { return E[e][0] == v ? E[e][1] : E[e][0]; }

    public SubDCage Clone()
    {
        var c = new SubDCage();
        foreach (var p in P) c.P.Add((double[])p.Clone());
        c.VC.AddRange(VC);
        foreach (var f in F) c.F.Add((int[])f.Clone());
        foreach (var e in E) c.E.Add((int[])e.Clone());
        c.EC.AddRange(EC);
        c.Marked.UnionWith(Marked);
        return c;
    }

    /// <summary>A cage from positions and face loops; the edges follow the faces in a stable order, or
    /// are taken as given (a saved cage).</summary>
    public static SubDCage Create(double[] xyz, int[] sizes, int[] loops, int[] edges)
    {
        var c = new SubDCage();
        for (int i = 0; i + 2 < xyz.Length; i += 3) { c.P.Add(new[] { xyz[i], xyz[i + 1], xyz[i + 2] }); c.VC.Add(0f); }
        int k = 0;
        foreach (int n in sizes)
        {
            if (n < 3 || k + n > loops.Length) throw new ArgumentException("bad face loop");
            var loop = new int[n];
            for (int i = 0; i < n; i++)
            {
                loop[i] = loops[k++];
                if (loop[i] < 0 || loop[i] >= c.P.Count) throw new ArgumentException("vertex index out of range");
            }
            c.F.Add(loop);
        }
        if (edges != null)
            for (int i = 0; i + 1 < edges.Length; i += 2) { c.E.Add(new[] { edges[i], edges[i + 1] }); c.EC.Add(0f); }
        c.SyncEdges(null);
        return c;
    }

    /// <summary>Makes the edge list fit the faces: edges still used keep their id, unused ones are removed
    /// (the last one refills the id) and missing ones are appended in face order.</summary>
    public void SyncEdges(Dictionary<long, float> creaseOfNew)
    {
        var needed = new List<int[]>();
        var neededKeys = new HashSet<long>();
        foreach (var loop in F)
            for (int i = 0; i < loop.Length; i++)
            {
                int a = loop[i], b = loop[(i + 1) % loop.Length];
                if (a != b && neededKeys.Add(Key(a, b))) needed.Add(new[] { a, b });
            }
        var present = new HashSet<long>();
        var keep = new bool[E.Count];
        for (int e = 0; e < E.Count; e++)
        {
            long key = Key(E[e][0], E[e][1]);
            keep[e] = E[e][0] != E[e][1] && neededKeys.Contains(key) && present.Add(key);
        }
        for (int e = E.Count - 1; e >= 0; e--)
            if (!keep[e]) { int last = E.Count - 1; E[e] = E[last]; EC[e] = EC[last]; E.RemoveAt(last); EC.RemoveAt(last); }
        foreach (var pair in needed)
        {
            long key = Key(pair[0], pair[1]);
            if (present.Contains(key)) continue;
            E.Add(pair);
            EC.Add(creaseOfNew != null && creaseOfNew.TryGetValue(key, out float s) ? s : 0f);
        }
        Touch();
    }

    public void RemoveFaces(IEnumerable<int> faces)
    {
        foreach (int f in faces.Distinct().OrderByDescending(x => x))
        {
            int last = F.Count - 1;
            bool lastMarked = Marked.Remove(last);
            Marked.Remove(f);
            F[f] = F[last];
            F.RemoveAt(last);
            if (lastMarked && f != last) Marked.Add(f);
        }
        Touch();
    }

    /// <summary>Removes vertices that no face uses; the last vertex refills each freed id.</summary>
    public void RemoveUnusedVertices()
    {
        var used = new bool[P.Count];
        foreach (var loop in F) foreach (int v in loop) used[v] = true;
        for (int v = P.Count - 1; v >= 0; v--)
        {
            if (used[v]) continue;
            int last = P.Count - 1;
            P[v] = P[last]; VC[v] = VC[last];
            P.RemoveAt(last); VC.RemoveAt(last);
            Relabel(last, v);
        }
        Touch();
    }

    void Relabel(int from, int to)
    {
        foreach (var loop in F) for (int i = 0; i < loop.Length; i++) if (loop[i] == from) loop[i] = to;
        foreach (var e in E) for (int i = 0; i < 2; i++) if (e[i] == from) e[i] = to;
    }

    public int AddVertex(double[] p, float crease = 0f) { P.Add(p); VC.Add(crease); return P.Count - 1; }

    public static double[] Lerp(double[] a, double[] b, double t) { return new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t, a[2] + (b[2] - a[2]) * t }; }
    public static double[] Add(double[] a, double[] b, double s) { return new[] { a[0] + b[0] * s, a[1] + b[1] * s, a[2] + b[2] * s }; }
    public static double[] Sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
    public static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
    public static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
    public static double Dist(double[] a, double[] b) { var d = Sub(a, b); return Math.Sqrt(Dot(d, d)); }

    public double[] Centroid(int[] loop)
    {
        var c = new double[3];
        foreach (int v in loop) c = Add(c, P[v], 1.0 / loop.Length);
        return c;
    }

    /// <summary>Area-weighted normal of a face loop (Newell).</summary>
    public double[] FaceNormal(int[] loop)
    {
        var n = new double[3];
        for (int i = 0; i < loop.Length; i++)
        {
            var a = P[loop[i]]; var b = P[loop[(i + 1) % loop.Length]];
            n[0] += (a[1] - b[1]) * (a[2] + b[2]);
            n[1] += (a[2] - b[2]) * (a[0] + b[0]);
            n[2] += (a[0] - b[0]) * (a[1] + b[1]);
        }
        return n;
    }

    static double[] Unit(double[] n) { double l = Math.Sqrt(Dot(n, n)); return l > 0 ? new[] { n[0] / l, n[1] / l, n[2] / l } : new double[3]; }

    /// <summary>Unit normal at a cage vertex: the mean of its faces' normals (only the given faces when a
    /// filter is passed).</summary>
    public double[] VertexNormal(int v, Func<int, bool> faceFilter = null)
    {
        var n = new double[3];
        foreach (int f in VertexFaces(v))
            if (faceFilter == null || faceFilter(f)) n = Add(n, Unit(FaceNormal(F[f])), 1);
        return Unit(n);
    }

    /// <summary>The loop of face f rotated so that it starts at vertex v.</summary>
    public static int[] RotateTo(int[] loop, int v)
    {
        int i = Array.IndexOf(loop, v);
        return loop.Skip(i).Concat(loop.Take(i)).ToArray();
    }

    /// <summary>One loop from two faces that share the edge a-b; null when they do not.</summary>
    public static int[] MergeLoops(int[] f1, int[] f2, int a, int b)
    {
        var r1 = RotateTo(f1, a);
        if (r1[1] != b) { r1 = RotateTo(f1, b); (a, b) = (b, a); }
        if (r1[1] != b) return null;
        var r2 = RotateTo(f2, b);
        if (r2[1] != a) r2 = RotateTo(f2.Reverse().ToArray(), b);
        if (r2[1] != a) return null;
        return new[] { b }.Concat(r1.Skip(2)).Concat(new[] { a }).Concat(r2.Skip(2)).ToArray();
    }

    public Dictionary<long, float> CreaseMap()
    {
        var map = new Dictionary<long, float>();
        for (int e = 0; e < E.Count; e++) map[Key(E[e][0], E[e][1])] = EC[e];
        return map;
    }

    public static long EdgeKey(int a, int b) { return Key(a, b); }
}
