// Stand-in for the native SubD kernel: the cage edits. Each returns false and changes nothing when it
// cannot apply.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed unsafe partial class SubDCage
{
    /// <summary>The loop of the only face of laminar edge e, rotated so that the edge runs loop[0] to loop[1].</summary>
    int[] LaminarRun(int e)
    {
        var loop = F[EdgeFaces(e)[0]];
        var r = RotateTo(loop, E[e][0]);
        return r[1] == E[e][1] ? r : RotateTo(loop, E[e][1]);
    }

    public bool BridgeEdges(int e1, int e2)
    {
        if (e1 < 0 || e2 < 0 || e1 >= E.Count || e2 >= E.Count || e1 == e2) return false;
        if (!IsLaminar(e1) || !IsLaminar(e2)) return false;
        if (E[e1].Intersect(E[e2]).Any()) return false;
        if (F[EdgeFaces(e1)[0]].Length != F[EdgeFaces(e2)[0]].Length) return false;
        var r1 = LaminarRun(e1); var r2 = LaminarRun(e2);
        F.Add(new[] { r1[1], r1[0], r2[1], r2[0] });
        SyncEdges(null);
        return true;
    }

    /// <summary>A loop cut through edge e: a new vertex on it, carried across the ring of quads on both
    /// sides until a non-quad face, the boundary or the start. The new edges across the quads are creased.</summary>
    public bool SplitEdge(int e0, float offset, int option)
    {
        if (e0 < 0 || e0 >= E.Count) return false;
        double t = offset == 0 ? 0.5 : offset;
        var cutEdges = new List<int> { e0 };
        var crossed = new List<(int face, int entry, int exit)>();
        var visited = new HashSet<int>();
        foreach (int start in EdgeFaces(e0).ToList())
        {
            int e = e0, f = start;
            while (F[f].Length == 4 && visited.Add(f))
            {
                int i = Array.IndexOf(FaceEdges(f), e);
                int exit = FaceEdges(f)[(i + 2) % 4];
                crossed.Add((f, e, exit));
                if (exit == e0) break;
                cutEdges.Add(exit);
                var next = EdgeFaces(exit).Where(x => x != f).ToList();
                if (next.Count != 1) break;
                e = exit; f = next[0];
            }
        }
        var creases = CreaseMap();
        var mid = new Dictionary<int, int>();
        foreach (int e in cutEdges.Distinct())
        {
            mid[e] = AddVertex(Lerp(P[E[e][0]], P[E[e][1]], t));
            creases[Key(E[e][0], mid[e])] = EC[e];
            creases[Key(mid[e], E[e][1])] = EC[e];
        }
        var crossedFaces = new HashSet<int>(crossed.Select(c => c.face));
        for (int f = 0; f < F.Count; f++)
            if (!crossedFaces.Contains(f)) F[f] = InsertMidpoints(F[f], mid);
        foreach (var (face, entry, exit) in crossed)
        {
            var loop = RotateTo(F[face], FaceEdgeStart(face, entry));
            int m1 = mid[entry], m2 = mid[exit];
            F[face] = new[] { loop[0], m1, m2, loop[3] };
            F.Add(new[] { m1, loop[1], loop[2], m2 });
            creases[Key(m1, m2)] = Sharp;
        }
        SyncEdges(creases);
        return true;
    }

    int FaceEdgeStart(int f, int e)
    {
        var loop = F[f];
        int i = Array.IndexOf(FaceEdges(f), e);
        return loop[i];
    }

    /// <summary>Inserts the new vertex of each split edge between that edge's ends in the loop.</summary>
    int[] InsertMidpoints(int[] loop, Dictionary<int, int> mid)
    {
        var result = new List<int>();
        for (int i = 0; i < loop.Length; i++)
        {
            result.Add(loop[i]);
            int e = FindEdge(loop[i], loop[(i + 1) % loop.Length]);
            if (e >= 0 && mid.TryGetValue(e, out int m)) result.Add(m);
        }
        return result.ToArray();
    }

    public bool SplitFace(int e0, float t0, int e1, float t1)
    {
        if (e0 < 0 || e1 < 0 || e0 >= E.Count || e1 >= E.Count || e0 == e1) return false;
        var common = EdgeFaces(e0).Intersect(EdgeFaces(e1)).ToList();
        if (common.Count == 0) return false;
        int face = common[0];
        var mid = new Dictionary<int, int>();
        var creases = CreaseMap();
        foreach (var (e, t) in new[] { (e0, t0), (e1, t1) })
        {
            mid[e] = AddVertex(Lerp(P[E[e][0]], P[E[e][1]], t));
            creases[Key(E[e][0], mid[e])] = EC[e];
            creases[Key(mid[e], E[e][1])] = EC[e];
        }
        for (int f = 0; f < F.Count; f++) F[f] = InsertMidpoints(F[f], mid);
        var loop = RotateTo(F[face], mid[e0]);
        int k = Array.IndexOf(loop, mid[e1]);
        F[face] = loop.Take(k + 1).ToArray();
        F.Add(loop.Skip(k).Concat(new[] { loop[0] }).ToArray());
        SyncEdges(creases);
        return true;
    }

    /// <summary>The ends of edge e merge at its middle; a face left with fewer than three sides is removed.</summary>
    public bool CollapseEdge(int e)
    {
        if (e < 0 || e >= E.Count) return false;
        int a = E[e][0], b = E[e][1];
        P[a] = Lerp(P[a], P[b], 0.5);
        VC[a] = Math.Max(VC[a], VC[b]);
        Relabel(b, a);
        var gone = new List<int>();
        for (int f = 0; f < F.Count; f++)
        {
            var loop = F[f].Where((x, i) => x != F[f][(i + 1) % F[f].Length]).ToArray();
            F[f] = loop;
            if (loop.Length < 3) gone.Add(f);
        }
        RemoveFaces(gone);
        SyncEdges(null);
        RemoveUnusedVertices();
        return true;
    }

    /// <summary>An edge between two faces is removed and the faces merge into one.</summary>
    public bool ShellEdge(int e, bool merge)
    {
        if (e < 0 || e >= E.Count || EdgeFaces(e).Count != 2) return false;
        int f1 = EdgeFaces(e)[0], f2 = EdgeFaces(e)[1];
        var merged = MergeLoops(F[f1], F[f2], E[e][0], E[e][1]);
        if (merged == null || f1 == f2) return false;
        F[f1] = merged;
        RemoveFaces(new[] { f2 });
        SyncEdges(null);
        return true;
    }

    public bool CombineDisjoint(SubDCage other)
    {
        if (other == null || other == this) return false;
        int nv = P.Count;
        foreach (var p in other.P) P.Add((double[])p.Clone());
        VC.AddRange(other.VC);
        foreach (var f in other.F) F.Add(f.Select(v => v + nv).ToArray());
        for (int e = 0; e < other.E.Count; e++) { E.Add(new[] { other.E[e][0] + nv, other.E[e][1] + nv }); EC.Add(other.EC[e]); }
        SyncEdges(null);
        return true;
    }

    /// <summary>Appends a reversed copy of the cage offset along the vertex normals (face m + F copies
    /// face m) and, with connect, joins each laminar edge to its copy by a quad.</summary>
    public bool Thicken(double originalOffset, double copyOffset, bool connect)
    {
        if (F.Count == 0) return false;
        int nv = P.Count, nf = F.Count;
        var normals = Enumerable.Range(0, nv).Select(v => VertexNormal(v)).ToList();
        var laminar = Enumerable.Range(0, E.Count).Where(IsLaminar).Select(LaminarRun).ToList();
        var creases = CreaseMap();
        for (int e = 0; e < E.Count; e++) creases[Key(E[e][0] + nv, E[e][1] + nv)] = EC[e];
        for (int v = 0; v < nv; v++) AddVertex(Add(P[v], normals[v], copyOffset), VC[v]);
        for (int v = 0; v < nv; v++) P[v] = Add(P[v], normals[v], originalOffset);
        for (int f = 0; f < nf; f++) F.Add(F[f].Reverse().Select(v => v + nv).ToArray());
        if (connect)
            foreach (var r in laminar) F.Add(new[] { r[1], r[0], r[0] + nv, r[1] + nv });
        SyncEdges(creases);
        return true;
    }

    /// <summary>Laminar edges whose ends lie within tol of each other (either way round) become one edge.</summary>
    public bool StitchCage(float tol)
    {
        var laminar = Enumerable.Range(0, E.Count).Where(IsLaminar).ToList();
        var into = Enumerable.Range(0, P.Count).ToArray();
        int Find(int v) { while (into[v] != v) v = into[v]; return v; }
        var used = new HashSet<int>();
        int welded = 0;
        foreach (int i in laminar)
            foreach (int j in laminar)
            {
                if (j <= i || used.Contains(i) || used.Contains(j) || E[i].Intersect(E[j]).Any()) continue;
                int a = E[i][0], b = E[i][1], c = E[j][0], d = E[j][1];
                if (Dist(P[a], P[d]) <= tol && Dist(P[b], P[c]) <= tol) (c, d) = (d, c);
                if (!(Dist(P[a], P[c]) <= tol && Dist(P[b], P[d]) <= tol)) continue;
                used.Add(i); used.Add(j); welded++;
                foreach (var (keep, drop) in new[] { (a, c), (b, d) })
                {
                    int k = Find(keep), x = Find(drop);
                    if (k == x) continue;
                    P[k] = Lerp(P[k], P[x], 0.5);
                    into[x] = k;
                }
            }
        if (welded == 0) return false;
        for (int f = 0; f < F.Count; f++) F[f] = F[f].Select(Find).ToArray();
        foreach (var e in E) { e[0] = Find(e[0]); e[1] = Find(e[1]); }
        SyncEdges(null);
        RemoveUnusedVertices();
        return true;
    }

    /// <summary>Triangles to quads: planar neighbours pair up, longest shared edge first; marked and unpaired
    /// triangles become three quads round their centroid, or stay triangles with preferTjunctions.</summary>
    public bool FinalizeFromMesh(bool preferTjunctions, float tol, int unused1, int unused2)
    {
        var tris = Enumerable.Range(0, F.Count).Where(f => F[f].Length == 3).ToList();
        var candidates = new List<(double len, int f1, int f2, int e)>();
        foreach (int e in Enumerable.Range(0, E.Count))
        {
            var fs = EdgeFaces(e);
            if (fs.Count != 2 || F[fs[0]].Length != 3 || F[fs[1]].Length != 3 || Marked.Contains(fs[0]) || Marked.Contains(fs[1])) continue;
            var n = Unit(FaceNormal(F[fs[0]]));
            int apex = F[fs[1]].Except(E[e]).First();
            if (Math.Abs(Dot(Sub(P[apex], P[E[e][0]]), n)) > tol) continue;
            candidates.Add((Dist(P[E[e][0]], P[E[e][1]]), fs[0], fs[1], e));
        }
        var paired = new HashSet<int>();
        var gone = new List<int>();
        foreach (var c in candidates.OrderByDescending(c => c.len))
        {
            if (paired.Contains(c.f1) || paired.Contains(c.f2)) continue;
            paired.Add(c.f1); paired.Add(c.f2);
            F[c.f1] = MergeLoops(F[c.f1], F[c.f2], E[c.e][0], E[c.e][1]);
            gone.Add(c.f2);
        }
        var split = preferTjunctions ? new List<int>() : tris.Where(f => !paired.Contains(f)).ToList();
        var mid = new Dictionary<int, int>();
        foreach (int f in split)
            foreach (int e in FaceEdges(f))
                if (!mid.ContainsKey(e)) mid[e] = AddVertex(Lerp(P[E[e][0]], P[E[e][1]], 0.5));
        var splitSet = new HashSet<int>(split);
        for (int f = 0; f < F.Count; f++)
            if (!splitSet.Contains(f) && !gone.Contains(f)) F[f] = InsertMidpoints(F[f], mid);
        foreach (int f in split)
        {
            var t = F[f];
            int g = AddVertex(Centroid(t));
            int M(int i) => mid[FindEdge(t[i], t[(i + 1) % 3])];
            F[f] = new[] { t[0], M(0), g, M(2) };
            F.Add(new[] { t[1], M(1), g, M(0) });
            F.Add(new[] { t[2], M(2), g, M(1) });
        }
        Marked.Clear();
        RemoveFaces(gone);
        var creases = CreaseMap();
        foreach (var kv in mid)
        {
            creases[Key(E[kv.Key][0], kv.Value)] = EC[kv.Key];
            creases[Key(kv.Value, E[kv.Key][1])] = EC[kv.Key];
        }
        SyncEdges(creases);
        return true;
    }
}
