// Stand-in for the native SubD kernel's handles. A Subdivision lives in unmanaged memory and holds a
// GCHandle to its managed cage (SubDCage), so callers use it through pointers as they would the native one.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public unsafe struct Subdivision
{
    IntPtr handle;

    public SubDCage Cage => (SubDCage)GCHandle.FromIntPtr(handle).Target;

    public static Subdivision* Create(SubDCage cage)
    {
        var p = (Subdivision*)NativeMemory.Alloc((nuint)sizeof(Subdivision));
        p->handle = GCHandle.ToIntPtr(GCHandle.Alloc(cage));
        return p;
    }

    /// <summary>A cage from xyz per vertex and face loops (sizes[k] indices each); edges as vertex pairs
    /// in the order given, or derived from the faces when null.</summary>
    public static Subdivision* Create(double[] xyz, int[] sizes, int[] loops, int[] edges)
    {
        return Create(SubDCage.Create(xyz, sizes, loops, edges));
    }

    public Subdivision* Clone() { return Create(Cage.Clone()); }

    public void OnDestroy()
    {
        if (handle == IntPtr.Zero) return;
        GCHandle.FromIntPtr(handle).Free();
        handle = IntPtr.Zero;
        NativeMemory.Free(Unsafe.AsPointer(ref this));
    }

    public int GetNumVertices() { return Cage.P.Count; }
    public int GetNumEdges() { return Cage.E.Count; }
    public int GetNumFaces() { return Cage.F.Count; }
    public int NumVertices() { return GetNumVertices(); }
    public int NumEdges() { return GetNumEdges(); }
    public int NumFaces() { return GetNumFaces(); }

    public int GetRevision() { return Cage.Revision; }
    public int GetFaceSize(int f) { return Cage.F[f].Length; }
    public int GetFaceVertex(int f, int i) { return Cage.F[f][i]; }
    public int GetFaceEdge(int f, int i) { return Cage.FaceEdges(f)[i]; }
    public int GetEdgeVertex(int e, int end) { return Cage.E[e][end]; }
    public int GetEdgeNumFaces(int e) { return Cage.EdgeFaces(e).Count; }
    public int GetEdgeFace(int e, int i) { return Cage.EdgeFaces(e)[i]; }
    public int GetVertexNumEdges(int v) { return Cage.VertexEdges(v).Count; }
    public int GetVertexEdge(int v, int i) { return Cage.VertexEdges(v)[i]; }
    public int GetVertexNumFaces(int v) { return Cage.VertexFaces(v).Count; }
    public int GetVertexFace(int v, int i) { return Cage.VertexFaces(v)[i]; }
    public int FindEdge(int v0, int v1) { return Cage.FindEdge(v0, v1); }

    public void GetPosition(int v, double* xyz) { Copy(Cage.P[v], xyz); }
    public void SetPosition(int v, double x, double y, double z) { Cage.P[v] = new[] { x, y, z }; Cage.Touch(); }
    public void GetVertexNormal(int v, double* xyz) { Copy(Cage.VertexNormal(v), xyz); }
    public void GetLimitPosition(int v, double* xyz) { Copy(Cage.LimitPosition(v), xyz); }
    public void EvaluateFace(int f, double u, double v, double* xyz) { Copy(Cage.EvaluateFace(f, u, v), xyz); }
    public void EvaluateEdge(int e, double t, double* xyz) { Copy(Cage.EvaluateEdge(e, t), xyz); }

    static void Copy(double[] p, double* xyz) { xyz[0] = p[0]; xyz[1] = p[1]; xyz[2] = p[2]; }

    public float GetEdgeCreaseFactor(int e) { return Cage.EC[e]; }
    public void SetEdgeCreaseFactor(int e, float s) { Cage.EC[e] = Math.Clamp(s, 0f, SubDCage.Sharp); Cage.Touch(); }
    public float GetVertexCreaseFactor(int v) { return Cage.VC[v]; }
    public void SetVertexCreaseFactor(int v, float s) { Cage.VC[v] = Math.Clamp(s, 0f, SubDCage.Sharp); Cage.Touch(); }

    public void MarkFace(int f) { Cage.Marked.Add(f); }
    public bool IsFaceMarked(int f) { return Cage.Marked.Contains(f); }

    public bool Subdivide() { return Cage.Subdivide(); }
    public bool FinalizeFromMesh(bool preferTjunctions, float tol, int a, int b) { return Cage.FinalizeFromMesh(preferTjunctions, tol, a, b); }
    public bool BridgeEdges(int e1, int e2) { return Cage.BridgeEdges(e1, e2); }
    public bool BridgeFaces(int[] faces) { return Cage.BridgeFaces(faces); }
    public bool SplitEdge(int e, float offset, int option) { return Cage.SplitEdge(e, offset, option); }
    public bool SplitFace(int e0, float t0, int e1, float t1) { return Cage.SplitFace(e0, t0, e1, t1); }
    public bool CollapseEdge(int e) { return Cage.CollapseEdge(e); }
    public bool ShellEdge(int e, bool merge) { return Cage.ShellEdge(e, merge); }
    public bool CombineDisjoint(Subdivision* other) { return other != null && Cage.CombineDisjoint(other->Cage); }
    public bool ThickenCage(float d, bool connect, bool bothSides) { return bothSides ? Cage.Thicken(d / 2.0, -d / 2.0, connect) : Cage.Thicken(0, -d, connect); }
    public bool ThickenShell(float d, bool flag) { return Cage.Thicken(0, -d, true); }
    public bool StitchCage(float tol) { return Cage.StitchCage(tol); }
    public bool ExtrudeEdges(int[] edges, double distance) { return Cage.ExtrudeEdges(edges, distance); }
    public bool ExtrudeFaces(int[] faces, double distance) { return Cage.ExtrudeFaces(faces, distance); }
    public bool FitToMesh(double[] points, int[] triangles, double tol, int maxSteps, delegate*<int, sbyte*, int> progress, sbyte* message) { return Cage.FitToMesh(points, triangles, tol, maxSteps, progress, message); }
    public void Laplace() { Cage.Laplace(); }
}

/// <summary>Stand-in for the kernel's search tree over a cage; nothing builds one yet.</summary>
public unsafe struct BVHWrapperSubD
{
    public void OnDestroy() { }
}

/// <summary>Stand-in for the kernel's stitch input; only passed around as a pointer.</summary>
public struct stitch_input_handle_SubD
{
}
