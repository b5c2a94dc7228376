/*
 * Tests of subdivision and of the limit surface on cubes. The counts after each subdivision are
 * checked against undo and redo marks. Limit points are checked for smooth, fully creased and
 * semi-sharp edges, and for vertex creases. Face and edge evaluation are checked at their corners,
 * centres and projections, and the limit position is checked after edits and undo.
 */
using System.Collections.Generic;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Subdivide and the limit surface.</summary>
public class SurfaceTests : HostTest
{
    [Fact]
    public void SubdivideACube()
    {
        var cube = Cube();
        var tracker = new Tracker();
        var mark = Undo.CreateUndoMark();
        Assert.True(cube.SubDivide(tracker));
        // Each quad becomes four, giving 24 faces. The vertices are 8 corners + 12 edge points + 6
        // face points = 26.
        Assert.Equal((24, 48, 26), (cube.Faces.Count, cube.Edges.Count, cube.Vertices.Count));
        // These figures add up: 6 changed + 18 created = 24 faces, and 12 changed + 36 created =
        // 48 edges.
        Assert.Equal((6, 18, 12, 36), (tracker.ChangedFaces.Count, tracker.CreatedFaces.Count, tracker.ChangedEdges.Count, tracker.CreatedEdges.Count));
        Assert.True(cube.IsClosedBody);
        // The redo mark is taken before going back, so GotoMark(redo) can return to the subdivided
        // state.
        var redo = Undo.RedoMark(mark);
        Undo.GotoMark(mark);
        Assert.Equal(6, cube.Faces.Count);
        Undo.GotoMark(redo);
        Assert.Equal(24, cube.Faces.Count);
        cube.SubDivide(new Tracker());
        // A second subdivision gives 24 * 4 = 96 faces.
        Assert.Equal(96, cube.Faces.Count);
    }

    [Fact]
    public void SubdivideAnEmptyCageFails()
    {
        var triangle = Body(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, new[] { 0, 1, 2 }, new[] { 3 });
        // Collapsing one edge of the only triangle removes the face entirely.
        Assert.True(triangle.CollapseEdges(new[] { triangle.GetIEdgeFromIndex(0) }, new Tracker()));
        Assert.Equal(0, triangle.Faces.Count);
        // Subdividing a cage with no faces returns false and leaves it empty.
        Assert.False(triangle.SubDivide(new Tracker()));
        Assert.Equal((0, 0), (triangle.Faces.Count, triangle.Edges.Count));
    }

    [Fact]
    public void LimitOfASmoothCubeLiesInsideIt()
    {
        var cube = Cube();
        foreach (var v in cube.Vertices)
        {
            var p = v.Position;
            // The limit of a smooth cube lies strictly inside the unit cube and more than 0.1 from
            // each cage corner.
            Assert.All(new[] { p.X, p.Y, p.Z }, c => Assert.InRange(c, 0.01, 0.99));
            Assert.True(Point3D.GetDistanceOfTwoPoints(p, Cage(cube, v)) > 0.1);
        }
    }

    [Fact]
    public void FullyCreasedCubeKeepsCornersAndEdges()
    {
        var cube = Cube();
        // Crease 10 on every edge pins each limit vertex to its cage corner.
        cube.CreaseEdges(cube.Edges, 10, new Tracker());
        foreach (var v in cube.Vertices)
            Near(Cage(cube, v), v.Position);
        foreach (var e in cube.Edges)
            Near(Cage(cube, e.Start) + (Cage(cube, e.End) - Cage(cube, e.Start)) * 0.3, e.Evaluate(0.3).Point);
    }

    [Fact]
    public void SemiSharpCreasesPullTheLimitPartWay()
    {
        var smooth = Cube();
        var semi = Cube();
        semi.CreaseEdges(semi.Edges, 2, new Tracker());
        double toCorner(SubDivBodyWrapper cube) => Point3D.GetDistanceOfTwoPoints(cube.GetIVertexFromIndex(0).Position, new Point3D(0, 0, 0));
        // Crease 2 brings vertex 0's limit point to less than half the smooth distance from corner
        // (0, 0, 0), but not onto it.
        Assert.InRange(toCorner(semi), 1e-3, toCorner(smooth) / 2);
        semi.CreaseEdges(semi.Edges, 0, new Tracker());
        // With the edge creases reset to 0, a crease of 2 on vertex 0 alone has the same partial
        // pull.
        semi.CreaseVertices(new[] { semi.GetIVertexFromIndex(0) }, 2, new Tracker());
        Assert.InRange(toCorner(semi), 1e-3, toCorner(smooth) / 2);
    }

    [Fact]
    public void FaceAndEdgeEvaluation()
    {
        var cube = Cube();
        foreach (ISubDivFace face in cube.Faces)
        {
            var corners = face.Vertices.ToList();
            // The face centre at (0.5, 0.5) matches the centre of mass with zero tolerance.
            Near(face.Evaluate(new ParamUV(0.5, 0.5)).Point, face.GetCenterOfMass(), 0);
            Near(corners[0].Position, face.Evaluate(new ParamUV(0, 0)).Point);
            // Parameters (0, 0) and (1, 1) land on the limit points of face corners 0 and 2.
            Near(corners[2].Position, face.Evaluate(new ParamUV(1, 1)).Point);
            Near(face.GetCenterOfMass(), ((SubDivFaceWrapper)face).Surface.Evaluate(new ParamUV(0.5, 0.5)).Point);
        }
        foreach (SubDivEdgeWrapper edge in cube.Edges)
        {
            Near(edge.Start.Position, edge.Evaluate(0).Point);
            Near(edge.End.Position, edge.Evaluate(1).Point);
            Near(edge.StartPoint, edge.Start.Position);
            var onCurve = edge.Evaluate(0.3).Point;
            // A point taken from the curve must project back onto itself to within 1e-6.
            Near(onCurve, edge.ProjectPoint(onCurve).Point, 1e-6);
            Assert.NotEqual(0, edge.EvaluateCurvature(0.5).Magnitude);
            Assert.True(edge.IsSmooth);
        }
        var creased = cube.GetIEdgeFromIndex(0);
        cube.CreaseEdges(new[] { creased }, 10, new Tracker());
        Assert.False(creased.IsSmooth);
        // Creasing edge 0 makes only that edge non-smooth, and edge 1 stays smooth.
        Assert.True(cube.GetIEdgeFromIndex(1).IsSmooth);
    }

    [Fact]
    public void PositionFollowsEditsAndUndo()
    {
        var cube = Cube();
        // Vertex 6 is the corner (1, 1, 1).
        var v = cube.GetIVertexFromIndex(6);
        var before = v.Position;
        var mark = Undo.CreateUndoMark();
        cube.TransformVertices(new Dictionary<IVertex, Point3D> { { v, new Point3D(2, 2, 2) } }, new Tracker());
        Assert.True(v.Position.X > before.X + 0.1);
        Undo.GotoMark(mark);
        // Undo restores the earlier limit position exactly, with zero tolerance.
        Near(before, v.Position, 0);
        cube.CreaseVerticesInPlace(new[] { v }, 10);
        // Vertex crease 10 pins the limit point to the cage point.
        Near(Cage(cube, v), v.Position);
    }
}
