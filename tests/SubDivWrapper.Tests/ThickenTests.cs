/*
 * Tests of thickening, shelling, sewing, copying and converting cage bodies to CAD. Each checks
 * the face, edge and vertex counts, where the new cage points land, tracker events and progress
 * steps. The sewing tests use a handle from SewInit, query its edge pairs at several tolerances,
 * and pass it to SewApply.
 */
using System.Collections.Generic;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Thicken, shell, sew, copy and convert to CAD.</summary>
public class ThickenTests : HostTest
{
    [Fact]
    public void ThickenASheetIntoAClosedBody()
    {
        var sheet = Grid(2, 2);
        Assert.True(Internal(sheet).Thicken(1, null, new Tracker(), null, new ThickenErrorInfo()));
        // 4 top + 4 bottom faces + 8 side faces, one for each of the 8 boundary edges.
        Assert.Equal(4 + 4 + 8, sheet.Faces.Count);
        Assert.True(sheet.IsClosedBody);
        // The 9 grid vertices keep indices 0 to 8. The copies, 9 to 17, sit at z = −1, one unit
        // below the sheet.
        Assert.All(Enumerable.Range(9, 9), i => Assert.Equal(-1, Cage(sheet, sheet.GetIVertexFromIndex(i)).Z, 9));

        var both = Grid(1, 1);
        Assert.True(Internal(both).Thicken(1, new ThickenOptions { BothSides = true }, new Tracker(), null, null));
        Assert.Equal(6, both.Faces.Count);
        // BothSides splits the thickness of 1 into 0.5 above and 0.5 below, making a box of 6
        // faces.
        Assert.Equal(new[] { 0.5, 0.5, 0.5, 0.5, -0.5, -0.5, -0.5, -0.5 }, both.Vertices.Select(v => System.Math.Round(Cage(both, v).Z, 9)));
    }

    [Fact]
    public void ThickenFailureReportsAnError()
    {
        var empty = Body(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, new[] { 0, 1, 2 }, new[] { 3 });
        // Collapsing the only triangle's edge leaves a body with no faces.
        empty.CollapseEdges(new[] { empty.GetIEdgeFromIndex(0) }, new Tracker());
        var error = new ThickenErrorInfo();
        Assert.False(Internal(empty).Thicken(1, new ThickenOptions(), new Tracker(), null, error));
        // A failed thicken of the empty body sets the error to Unknown.
        Assert.Equal(ThickenErrorInfo.ErrorType.Unknown, error.Error);
    }

    [Fact]
    public void ShellACube()
    {
        var cube = Cube();
        var tracker = new Tracker();
        var pairs = Internal(cube).Shell(0.2, null, tracker, null);
        Assert.Equal(12, cube.Faces.Count);
        // Face m of the cube is paired with the new inner face m + 6.
        Assert.Equal(Enumerable.Range(0, 6).Select(m => (m, m + 6)), pairs.Select(p => (cube.GetFaceIndex(p.Key), cube.GetFaceIndex(p.Value))));
        Assert.Equal(6, tracker.CreatedFaces.Count);
        // Vertex 8, the first new vertex, has x between 0.1 and 0.2 for a shell of 0.2.
        Assert.InRange(Cage(cube, cube.GetIVertexFromIndex(8)).X, 0.1, 0.2);
    }

    [Fact]
    public void SewTwoSheets()
    {
        var target = Grid(1, 1);
        var apart = Grid(1, 1, 1.05f);
        // The sheets are 0.05 apart, so a tolerance of 0.01 finds no pair.
        Assert.Empty(Internal(target).SewInit(new ISolidBody[] { apart }, 0.01, false, false, null, null).FindEdgePairs(0.01));
        var handle = Internal(target).SewInit(new ISolidBody[] { apart }, 0.1, false, false, null, null);
        Assert.Single(handle.FindEdgePairs(0.1));
        // One handle can be queried again at a smaller tolerance, and at 0.01 it finds nothing.
        Assert.Empty(handle.FindEdgePairs(0.01));

        var tracker = new Tracker();
        Assert.True(Internal(target).SewApply(handle, false, tracker, null));
        // Merging one pair of edges turns 8 edges into 7 and 8 vertices into 6. The outer rim of 6
        // edges stays laminar.
        Assert.Equal((2, 7, 6), (target.Faces.Count, target.Edges.Count, target.Vertices.Count));
        Assert.Equal(6, target.GetLaminarEdges().Count);
        Assert.Equal(tracker.Started, tracker.Stopped);
        Assert.Equal(3, tracker.CreatedEdges.Count);
        // The 3 created edges are all edges of the target body.
        Assert.All(tracker.CreatedEdges, e => Assert.Contains(e, target.Edges));
    }

    [Fact]
    public void SewTheHalvesOfACube()
    {
        // An open box from z = 0 to 0.5 with no top face.
        var lower = Body(new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 0, 0, .5f, 1, 0, .5f, 1, 1, .5f, 0, 1, .5f },
            new[] { 0, 3, 2, 1, 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 3, 0, 4, 7 }, new[] { 4, 4, 4, 4, 4 });
        // An open box from z = 0.5 to 1 with no bottom face, so its rim meets the lower box's rim.
        var upper = Body(new float[] { 0, 0, .5f, 1, 0, .5f, 1, 1, .5f, 0, 1, .5f, 0, 0, 1, 1, 0, 1, 1, 1, 1, 0, 1, 1 },
            new[] { 4, 5, 6, 7, 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 3, 0, 4, 7 }, new[] { 4, 4, 4, 4, 4 });
        var handle = Internal(lower).SewInit(new ISolidBody[] { upper }, 0.01, false, false, null, null);
        // The four rim edges pair up.
        Assert.Equal(4, handle.FindEdgePairs(0.01).Count);
        Assert.True(Internal(lower).SewApply(handle, false, null, null));
        // 5 + 5 faces remain, and 8 + 8 vertices become 12 once the 4 rim vertices are shared. The
        // result is closed.
        Assert.Equal((10, 12), (lower.Faces.Count, lower.Vertices.Count));
        Assert.True(lower.IsClosedBody);
    }

    [Fact]
    public void CopyABody()
    {
        var cube = Cube();
        var tracker = new Tracker();
        var copy = (SubDivBodyWrapper)Internal(cube).Copy(tracker);
        // The copy has its own key and the same cage points.
        Assert.NotEqual(cube.Key.Value, copy.Key.Value);
        Assert.Equal(cube.Vertices.Select(v => Cage(cube, v)), copy.Vertices.Select(v => Cage(copy, v)));
        // The tracker pairs each original face and edge with its copy, in matching order.
        Assert.Equal(cube.Faces.Zip(copy.Faces), tracker.CopiedFaces.Select(p => (p.Item1, p.Item2)));
        Assert.Equal(cube.Edges.Zip(copy.Edges), tracker.CopiedEdges.Select(p => (p.Item1, p.Item2)));
        Assert.Empty(cube.Faces.Intersect(copy.Faces));
        copy.SubDivide(new Tracker());
        // Subdividing the copy leaves the original at 6 faces.
        Assert.Equal((6, 24), (cube.Faces.Count, copy.Faces.Count));
    }

    [Fact]
    public void ConvertFacesToCad()
    {
        var cube = Cube();
        var faces = cube.Faces.ToList();
        var progress = new Progress();
        var stitched = cube.ConvertToCAD(faces, null, progress, true);
        // The progress bar gets one step for each of the six faces.
        Assert.Equal(6, progress.Steps.Count);
        // With true, the result is a single stitched body.
        var body = (CadBody)stitched.Single();
        Assert.Equal(6, body.Faces.Count);
        for (int i = 0; i < 6; i++)
        {
            var corners = ((ISubDivFace)faces[i]).Vertices.ToList();
            // Entries [0, 0] and [4, 4] of each CAD face match the limit points of face corners 0
            // and 2.
            Near(corners[0].Position, body.Faces[i][0, 0]);
            Near(corners[2].Position, body.Faces[i][4, 4]);
        }
        // With false, there is one result for each face.
        Assert.Equal(6, cube.ConvertToCAD(faces, null, null, false).Count);
        Assert.Equal(6, ((CadBody)Internal(cube).CopyFaces(faces, null)).Faces.Count);
    }
}
