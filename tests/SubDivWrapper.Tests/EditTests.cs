/*
 * Tests the cage editing operations on small bodies from HostTest and check the counts of faces,
 * edges and vertices, the crease factors, the cage positions and what the Tracker hears. Several
 * tests also move between undo marks to show that an edit is taken back.
 */
using System.Collections.Generic;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Edge creases, vertex moves, splits, face split, edge collapse and edge delete.</summary>
public class EditTests : HostTest
{
    [Fact]
    public void CreaseEdgesByStepByFactorAndInPlace()
    {
        var cube = Cube();
        var edge = cube.GetIEdgeFromIndex(0);
        var tracker = new Tracker();
        var mark = Undo.CreateUndoMark();
        // Stepping up from 0 gives crease 1. The tracker reports the edge itself and its two faces
        // as changed.
        cube.CreaseEdges(new[] { edge }, true, tracker);
        Assert.Equal(1f, EdgeCrease(cube, edge));
        Assert.Equal(new[] { edge }, tracker.ChangedEdges);
        Assert.Equal(edge.Faces.OrderBy(cube.GetFaceIndex), tracker.ChangedFaces.OrderBy(cube.GetFaceIndex));
        cube.CreaseEdges(new[] { edge }, 10, new Tracker());
        // A step up from 10 leaves the crease at 10, so 10 is the top that stepping reaches.
        cube.CreaseEdges(new[] { edge }, true, new Tracker());
        Assert.Equal(10f, EdgeCrease(cube, edge));
        Assert.True(cube.CreaseEdgesInPlace(new[] { edge }, 0));
        // With the crease set to 0 in place, a step down stays at 0.
        cube.CreaseEdges(new[] { edge }, false, new Tracker());
        Assert.Equal(0f, EdgeCrease(cube, edge));
        Undo.GotoMark(mark);
        Assert.Equal(0f, EdgeCrease(cube, edge));
        // Going to a new mark and then calling Recover drops the crease 4 that was set after that
        // mark.
        Undo.GotoMark(Undo.CreateUndoMark());
        cube.CreaseEdges(new[] { edge }, 4, new Tracker());
        Undo.Recover();
        Assert.Equal(0f, EdgeCrease(cube, edge));
    }

    [Fact]
    public void MoveVerticesThreeWays()
    {
        var cube = Cube();
        var corner = VertexAt(cube, 1, 1, 1);
        var mark = Undo.CreateUndoMark();
        // The dictionary form puts the cage vertex exactly at the given point.
        cube.TransformVertices(new Dictionary<IVertex, Point3D> { { corner, new Point3D(1, 1, 3) } }, new Tracker());
        Near(new Point3D(1, 1, 3), Cage(cube, corner));

        Undo.GotoMark(mark);
        var limitBefore = corner.Position;
        // The distance form moves the corner by 3√3. The expected (4, 4, 4) is (1, 1, 1) plus 3 on
        // each axis, which is a step of 3√3 along the corner's diagonal.
        cube.TransformVertices(new[] { corner }, 3 * System.Math.Sqrt(3), new Tracker());
        Near(new Point3D(4, 4, 4), Cage(cube, corner));
        // The limit position follows the cage outward.
        Assert.True(corner.Position.X > limitBefore.X);

        Undo.GotoMark(mark);
        var positions = cube.Vertices.Select(v => Cage(cube, v)).ToList();
        var limits = cube.Vertices.Select(v => v.Position).ToList();
        // A translation of (1, 2, 3) on the internal body shifts every cage point, and the limit
        // points, by the same vector.
        Internal(cube).Transform(Matrix.CreateTranslation(new Vector(1, 2, 3)));
        Assert.Equal(positions.Select(p => p + new Vector(1, 2, 3)), cube.Vertices.Select(v => Cage(cube, v)));
        Near(limits[0] + new Vector(1, 2, 3), cube.GetIVertexFromIndex(0).Position);
        // GotoMark also takes back a transform that ran through the internal body.
        Undo.GotoMark(mark);
        Assert.Equal(positions, cube.Vertices.Select(v => Cage(cube, v)));
    }

    [Fact]
    public void SplitAnEdgeCutsTheQuadRing()
    {
        var cube = Cube();
        var edge = cube.GetIEdgeFromIndex(0);
        Assert.True(cube.Split(edge, new Tracker()));
        // The ring of four quads around edge 0 is cut. That gives 4 more faces, 4 edges split in
        // two plus 4 new crossing edges (12 + 8 = 20), and 4 new vertices on the split edges.
        Assert.Equal((10, 20, 12), (cube.Faces.Count, cube.Edges.Count, cube.Vertices.Count));
        // After the split, exactly four edges carry crease 10.
        Assert.Equal(4, cube.Edges.Count(e => EdgeCrease(cube, e) == 10));
        Assert.True(cube.IsClosedBody);
    }

    [Fact]
    public void SplitStopsAtANonQuadFace()
    {
        // A unit quad (0, 1, 2, 3) shares edge 1–2 with the triangle (1, 4, 2).
        var sheet = Body(new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 2, 0.5f, 0 }, new[] { 0, 1, 2, 3, 1, 4, 2 }, new[] { 4, 3 });
        sheet.Split(sheet.GetIEdgeFromIndex(3), new Tracker());
        // The cut splits the quad into two quads and ends on the triangle, which gains one vertex
        // and becomes a third quad. That accounts for 5 + 2 = 7 vertices.
        Assert.Equal(new[] { 4, 4, 4 }, sheet.Faces.Select(f => f.Edges.Count).OrderBy(n => n));
        Assert.Equal(7, sheet.Vertices.Count);
    }

    [Fact]
    public void SplitAFaceBetweenTwoOfItsEdges()
    {
        var cube = Cube();
        var bottom = cube.GetIFaceFromIndex(0);
        var edges = bottom.Edges.ToList();
        // The bottom face is cut between the midpoints of its opposite edges 0 and 2. The new
        // vertices get indices 8 and 9, and EdgeBetween throws unless exactly one edge joins them.
        Assert.True(cube.SplitFace(edges[0], 0.5, edges[2], 0.5, new Tracker()));
        Assert.Equal((7, 10), (cube.Faces.Count, cube.Vertices.Count));
        EdgeBetween(cube, cube.GetIVertexFromIndex(8), cube.GetIVertexFromIndex(9));
        Assert.True(cube.IsClosedBody);

        var top = cube.Faces.Single(f => f.Edges.All(e => Cage(cube, e.Start).Z == 1));
        var far = cube.Edges.First(e => Cage(cube, e.Start).Z == 0 && Cage(cube, e.End).Z == 0);
        // The far edge is not on the top face, so the split is refused and no face is added.
        Assert.False(cube.SplitFace(top.Edges.First(), 0.5, far, 0.5, new Tracker()));
        Assert.Equal(7, cube.Faces.Count);
    }

    [Fact]
    public void CollapseAnEdge()
    {
        var cube = Cube();
        Assert.True(cube.CollapseEdges(new[] { cube.GetIEdgeFromIndex(0) }, new Tracker()));
        // The two ends of edge 0 merge into one vertex (8 → 7). Edge 0 goes away (12 → 11), and
        // its two quads each lose a side and become triangles.
        Assert.Equal((6, 11, 7), (cube.Faces.Count, cube.Edges.Count, cube.Vertices.Count));
        Assert.Equal(2, cube.Faces.Count(f => f.Edges.Count == 3));

        // A tetrahedron of four triangles. Collapsing one edge leaves 2 faces, 3 edges and 3
        // vertices.
        var pyramid = Body(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1 }, new[] { 0, 2, 1, 0, 1, 3, 1, 2, 3, 2, 0, 3 }, new[] { 3, 3, 3, 3 });
        pyramid.CollapseEdges(new[] { pyramid.GetIEdgeFromIndex(0) }, new Tracker());
        Assert.Equal((2, 3, 3), (pyramid.Faces.Count, pyramid.Edges.Count, pyramid.Vertices.Count));
    }

    [Fact]
    public void DeleteAMergeableEdge()
    {
        var cube = Cube();
        var tracker = new Tracker();
        Internal(cube).DeleteMergeableEdges(new[] { cube.GetIEdgeFromIndex(0) }, tracker);
        // The two quads on edge 0 merge into one face of 4 + 4 − 2 = 6 edges. The vertices stay at
        // 8, and the tracker hears one deleted face.
        Assert.Equal((5, 11, 8), (cube.Faces.Count, cube.Edges.Count, cube.Vertices.Count));
        Assert.Single(cube.Faces, f => f.Edges.Count == 6);
        Assert.Single(tracker.DeletedFaces);
    }
}
