/*
 * Tests that show the cube's control cage three ways and check that they agree with the cage
 * positions read from the native body. They also check how the display style changes the convexity
 * of a creased edge, and that a cube survives export to VTK and a round trip through a debug dump.
 * Each test builds a new cube after the HostTest constructor has set the undo target.
 */
using System.IO;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Control cage display, display style and export.</summary>
public class DisplayTests : HostTest
{
    [Fact]
    public void ControlCageAndItsRendering()
    {
        var cube = Cube();
        // The cage points are compared in order, so GetControlCage must list them in the same
        // order as Vertices.
        Assert.Equal(cube.Vertices.Select(v => Cage(cube, v)), cube.GetControlCage().Select(p => new Point3D(p.X, p.Y, p.Z)));
        var top = (ISubDivFace)cube.GetIFaceFromIndex(1);
        var one = (WireRendering)cube.GetControlCageRendering(new[] { top }, new TessellationInfo());
        // A single quad face renders as four segments joining four corner points.
        Assert.Equal((4, 4), (one.Segments.Count, one.Points.Count));
        // Both sides are sorted by X and then Y, so the order of the rendered points does not
        // matter, only which points they are.
        Assert.Equal(top.Vertices.Select(v => Cage(cube, v)).OrderBy(p => p.X).ThenBy(p => p.Y), one.Points.OrderBy(p => p.X).ThenBy(p => p.Y));
        // Null faces and null tessellation info render the whole cage, which is one segment for
        // each of the cube's 12 edges.
        Assert.Equal(12, ((WireRendering)cube.GetControlCageRendering(null, null)).Segments.Count);
        var breakpoint = new VisualBreakpoint();
        cube.ShowControlCage(breakpoint);
        // The breakpoint must receive one segment per edge, in edge order, running from the edge's
        // start cage point to its end cage point.
        Assert.Equal(cube.Edges.Select(e => (Cage(cube, e.Start), Cage(cube, e.End))), breakpoint.Segments.Select(s => (s[0], s[1])));
    }

    [Fact]
    public void ConvexityFollowsTheDisplayStyle()
    {
        var cube = Cube();
        var edge = cube.GetIEdgeFromIndex(0);
        // With the default style, crease 5 still reads as Smooth. After the switch to Edges the
        // same crease 5 reads as Sharp, and dropping it to 1 reads as Smooth again.
        cube.CreaseEdges(new[] { edge }, 5, new Tracker());
        Assert.Equal(EdgeConvexity.Smooth, edge.Convexity);
        cube.SetDisplayStyle(SubDivDisplayStyle.Edges);
        Assert.Equal(SubDivDisplayStyle.Edges, cube.GetDisplayStyle());
        Assert.Equal(EdgeConvexity.Sharp, edge.Convexity);
        cube.CreaseEdges(new[] { edge }, 1, new Tracker());
        Assert.Equal(EdgeConvexity.Smooth, edge.Convexity);
    }

    [Fact]
    public void ExportAsVtkAndDump()
    {
        var cube = Cube();
        string vtk = Path.GetTempFileName();
        cube.SaveCageDataAsVTK(vtk);
        var lines = File.ReadAllLines(vtk);
        Assert.Equal("DATASET POLYDATA", lines[3]);
        Assert.Equal("POINTS 8 float", lines[4]);
        Assert.Equal("1 1 1", lines[11]);
        // The 30 is 6 faces times 5 numbers, which is a count of 4 followed by four indices.
        Assert.Equal("POLYGONS 6 30", lines[13]);
        Assert.Equal("4 0 3 2 1", lines[14]);

        string dump = Path.GetTempFileName();
        // The dump must load back with the same cage positions in the same order and all six
        // faces.
        Assert.True(Internal(cube).DebugDump(dump));
        var loaded = SubDivBodyWrapper.LoadSubDivData(dump);
        Assert.Equal(cube.Vertices.Select(v => Cage(cube, v)), loaded.Vertices.Select(v => Cage((SubDivBodyWrapper)loaded, v)));
        Assert.Equal(6, loaded.Faces.Count);
    }
}
