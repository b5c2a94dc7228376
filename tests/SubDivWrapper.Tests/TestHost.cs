/*
 * The common base for the tests sets the shared undo target in its constructor and builds cube,
 * grid and free-form cages from flat coordinate arrays. It also reads cage positions and crease
 * factors straight from the native body, and finds vertices and edges by position. Tracker records
 * every event it is offered, and Progress records the steps it is given, so tests can assert on
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaLio;
using OblaLio.Geometry;
using OblaLio.Modeler;
using SubDivWrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part in a test: it sets the undo target before modelling, and builds cages.</summary>
public abstract class HostTest
{
    protected const double Tol = 1e-9;
    protected static SubDivUndoable Undo => SubDivUndoable.Instance;

    /// <summary>
    /// xUnit makes a new instance for each test, so the undo target is set before every test builds
    /// a body.
    /// </summary>
    protected HostTest() { Undo.ActiveTarget = 1; }

    protected static SubDivBodyWrapper Body(float[] coords, int[] indices, int[] sizes)
    {
        return (SubDivBodyWrapper)SubDivBodyWrapper.CreateSubDivFromData(coords, indices, sizes, true);
    }

    /// <summary>A cube cage from min to min + size on each axis, faces pointing out.</summary>
    protected static SubDivBodyWrapper Cube(float size = 1, float x = 0, float height = -1)
    {
        // A negative height means the cube is as tall as it is wide.
        float h = height < 0 ? size : height;
        var c = new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 0, 0, 1, 1, 0, 1, 1, 1, 1, 0, 1, 1 };
        // Index i % 3 == 2 is z and is scaled by h. x and y are scaled by size, and the offset x
        // is added only to x. For size 2 and x = 5, corner (1, 0, 0) becomes (7, 0, 0).
        for (int i = 0; i < c.Length; i++) c[i] = i % 3 == 2 ? c[i] * h : c[i] * size + (i % 3 == 0 ? x : 0);
        // The six loops run bottom, top, then the four sides. The bottom goes 0, 3, 2, 1 so that
        // it faces down.
        return Body(c, new[] { 0, 3, 2, 1, 4, 5, 6, 7, 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 3, 0, 4, 7 }, new[] { 4, 4, 4, 4, 4, 4 });
    }

    /// <summary>An n by m grid of unit quads in the plane z = 0 from (x, 0), normals up.</summary>
    protected static SubDivBodyWrapper Grid(int n, int m, float x = 0)
    {
        var c = new List<float>();
        // There are (n + 1) × (m + 1) points, row by row, so point (i, j) has index j * (n + 1) +
        // i.
        for (int j = 0; j <= m; j++) for (int i = 0; i <= n; i++) c.AddRange(new[] { x + i, (float)j, 0f });
        var loops = new List<int>();
        for (int j = 0; j < m; j++)
            for (int i = 0; i < n; i++)
            {
                int a = j * (n + 1) + i;
                // For n = 3 and a = 0, the loop is 0, 1, 5, 4, counterclockwise seen from +z.
                loops.AddRange(new[] { a, a + 1, a + n + 2, a + n + 1 });
            }
        return Body(c.ToArray(), loops.ToArray(), Enumerable.Repeat(4, n * m).ToArray());
    }

    protected static unsafe Point3D Cage(SubDivBodyWrapper body, IVertex v)
    {
        var p = stackalloc double[3];
        // Reads the cage point into a three-double buffer on the stack through the native body
        // pointer. This is the cage position, not the limit position that IVertex.Position gives.
        body.GetSubDivBody()->GetPosition(body.GetVertexIndex(v), p);
        return new Point3D(p[0], p[1], p[2]);
    }

    /// <summary>
    /// Both helpers read raw crease factors from the native body by index.
    /// </summary>
    protected static unsafe float EdgeCrease(SubDivBodyWrapper body, IEdge e) { return body.GetSubDivBody()->GetEdgeCreaseFactor(body.GetEdgeIndex(e)); }
    protected static unsafe float VertexCrease(SubDivBodyWrapper body, IVertex v) { return body.GetSubDivBody()->GetVertexCreaseFactor(body.GetVertexIndex(v)); }

    /// <summary>
    /// The cast throws if the modeler body is not an InternalBody.
    /// </summary>
    internal static InternalBody Internal(SubDivBodyWrapper body) { return (InternalBody)body.ModelerBody; }

    protected static void Near(Point3D expected, Point3D actual, double tol = 1e-6)
    {
        Assert.True(Point3D.GetDistanceOfTwoPoints(expected, actual) <= tol, $"expected {expected}, got {actual}");
    }

    protected static IVertex VertexAt(SubDivBodyWrapper body, double x, double y, double z)
    {
        // Single throws unless exactly one cage point lies within 1e-6 of the given point.
        return body.Vertices.Single(v => Point3D.GetDistanceOfTwoPoints(Cage(body, v), new Point3D(x, y, z)) < 1e-6);
    }

    protected static IEdge EdgeBetween(SubDivBodyWrapper body, IVertex a, IVertex b)
    {
        // Finds the edge in either direction. It throws if no edge, or more than one, joins the
        // two vertices.
        return body.Edges.Single(e => (e.Start == a && e.End == b) || (e.Start == b && e.End == a));
    }
}

/// <summary>A host tracker that records what it hears.</summary>
public class Tracker : ITracker, IChangeFaceTracker, IChangeEdgeTracker, ICreateFaceTracker, ICreateEdgeTracker,
    IDeleteFaceTracker, IDeleteEdgeTracker, ICopyFaceTracker, ICopyEdgeTracker
{
    /// <summary>
    /// These count Start and Stop calls, so tests can check that they are balanced.
    /// </summary>
    public int Started, Stopped;
    public List<IFace> ChangedFaces = new List<IFace>(), CreatedFaces = new List<IFace>(), DeletedFaces = new List<IFace>();
    public List<IEdge> ChangedEdges = new List<IEdge>(), CreatedEdges = new List<IEdge>(), DeletedEdges = new List<IEdge>();
    public List<(IFace, IFace)> CopiedFaces = new List<(IFace, IFace)>();
    public List<(IEdge, IEdge)> CopiedEdges = new List<(IEdge, IEdge)>();
    public void Start(object context) { Started++; }
    public void Stop(object context) { Stopped++; }
    /// <summary>
    /// Every Track flag is true, so the host is offered every kind of event.
    /// </summary>
    public bool TrackChangeFace => true;
    public bool TrackChangeEdge => true;
    public bool TrackCreateFace => true;
    public bool TrackCreateEdge => true;
    public bool TrackDeleteFace => true;
    public bool TrackDeleteEdge => true;
    public bool TrackCopyFace => true;
    public bool TrackCopyEdge => true;
    public void OnChangeFace(IFace face) { ChangedFaces.Add(face); }
    public void OnChangeEdge(IEdge edge) { ChangedEdges.Add(edge); }
    public void OnCreateFace(IFace face) { CreatedFaces.Add(face); }
    public void OnCreateEdge(IEdge edge) { CreatedEdges.Add(edge); }
    public void OnDeleteFace(IFace face) { DeletedFaces.Add(face); }
    public void OnDeleteEdge(IEdge edge) { DeletedEdges.Add(edge); }
    /// <summary>
    /// Each copy is stored as a (from, to) pair in the order it was reported.
    /// </summary>
    public void OnCopyFace(IFace from, IFace to) { CopiedFaces.Add((from, to)); }
    public void OnCopyEdge(IEdge from, IEdge to) { CopiedEdges.Add((from, to)); }
}

/// <summary>A host progress bar that records its steps and may act on one.</summary>
public class Progress : IProgressTrackerTask
{
    public List<string> Steps = new List<string>();
    /// <summary>
    /// The default handler does nothing.
    /// </summary>
    public Action<int> OnStep = n => { };
    /// <summary>
    /// The count passed to OnStep is taken after the add, so the first step passes 1. A step
    /// without a message stores null.
    /// </summary>
    public void Step() { Steps.Add(null); OnStep(Steps.Count); }
    public void Step(string message) { Steps.Add(message); OnStep(Steps.Count); }
}
