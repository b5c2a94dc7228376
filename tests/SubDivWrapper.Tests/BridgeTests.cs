/*
 * Exercises the body wrapper's bridge, extrude and combine edits on small cages built from unit
 * grid sheets and cubes. Each test edits a fresh body and then checks the face, edge and vertex
 * counts, what the tracker reports as created, and vertex positions read back from the cage. A
 * refused edit is checked by its false or null result and, where it matters, by an unchanged face
 * count. One test goes back to an undo mark to remove the edit again.
 */
using System.Collections.Generic;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Bridge, extrude and combine.</summary>
public class BridgeTests : HostTest
{
    /// <summary>Two unit quads, x 0..1 and x 2..3, in one body.</summary>
    static SubDivBodyWrapper TwoSheets()
    {
        var sheets = Grid(1, 1);
        // The second sheet is merged into the first body with null where a tracker is passed
        // elsewhere, so one body holds both quads with a one-unit gap between x = 1 and x = 2.
        sheets.CombineDisjoint(new ISolidBody[] { Grid(1, 1, 2) }, true, null);
        return sheets;
    }

    [Fact]
    public void BridgeTwoLaminarEdges()
    {
        var sheets = TwoSheets();
        // These are the two edges that face each other across the gap: the right side of the first
        // quad and the left side of the second.
        var right = EdgeBetween(sheets, VertexAt(sheets, 1, 0, 0), VertexAt(sheets, 1, 1, 0));
        var left = EdgeBetween(sheets, VertexAt(sheets, 2, 0, 0), VertexAt(sheets, 2, 1, 0));
        var tracker = new Tracker();
        var mark = Undo.CreateUndoMark();
        // The bridge adds one quad, so there are 2 + 1 = 3 faces and one created face. The right
        // edge then borders its own quad and the bridge. The laminar count stays at 8: the two
        // bridged edges stop being laminar, and the bridge's top and bottom edges become laminar
        // in their place.
        Assert.True(sheets.Bridge(right, left, tracker));
        Assert.Equal(3, sheets.Faces.Count);
        Assert.Single(tracker.CreatedFaces);
        Assert.Equal(2, right.Faces.Count);
        Assert.Equal(8, sheets.GetLaminarEdges().Count);
        // The mark was taken before the bridge, so going back to it removes the bridge face again.
        Undo.GotoMark(mark);
        Assert.Equal(2, sheets.Faces.Count);
    }

    [Fact]
    public void BridgeRefusesNeighboursAndUnlikeFaces()
    {
        var sheets = TwoSheets();
        var corner = VertexAt(sheets, 0, 0, 0);
        // At a quad corner with no neighbour, the two edges found here belong to the same face and
        // share a vertex, and bridging them is refused.
        var touching = sheets.Edges.Where(e => e.Start == corner || e.End == corner).ToList();
        Assert.False(sheets.Bridge(touching[0], touching[1], new Tracker()));
        var mixed = Grid(1, 1);
        // A triangle is added with one edge on x = 2, opposite the quad's edge on x = 1.
        mixed.CombineDisjoint(new ISolidBody[] { Body(new float[] { 2, 0, 0, 3, 0, 0, 2, 1, 0 }, new[] { 0, 1, 2 }, new[] { 3 }) }, true, null);
        var quadEdge = EdgeBetween(mixed, VertexAt(mixed, 1, 0, 0), VertexAt(mixed, 1, 1, 0));
        var triEdge = EdgeBetween(mixed, VertexAt(mixed, 2, 0, 0), VertexAt(mixed, 2, 1, 0));
        // Bridging a quad edge to a triangle edge is refused, and the body keeps its two faces.
        Assert.False(mixed.Bridge(quadEdge, triEdge, new Tracker()));
        Assert.Equal(2, mixed.Faces.Count);
    }

    [Fact]
    public void BridgeEdgesInPlace()
    {
        var sheets = TwoSheets();
        var right = EdgeBetween(sheets, VertexAt(sheets, 1, 0, 0), VertexAt(sheets, 1, 1, 0));
        var left = EdgeBetween(sheets, VertexAt(sheets, 2, 0, 0), VertexAt(sheets, 2, 1, 0));
        // With one edge there is nothing to pair, so the call gives null. With both edges it gives
        // three faces, as many as the body then holds.
        Assert.Null(sheets.BridgeInPlace(new List<IEdge> { right }));
        var faces = sheets.BridgeInPlace(new List<IEdge> { right, left });
        Assert.Equal(3, faces.Count);
        Assert.Equal(3, sheets.Faces.Count);
    }

    [Fact]
    public unsafe void BridgeTwoOppositeFacesOfACube()
    {
        var cube = Cube();
        // Bridging two faces of the cube removes them and joins their rings with four new faces: 6
        // - 2 + 4 = 8 faces, 12 + 4 = 16 edges and still 8 vertices. Then V - E + F = 0, and every
        // edge borders two faces, so the body stays closed.
        Assert.True(cube.Bridge(new List<IFace> { cube.GetIFaceFromIndex(0), cube.GetIFaceFromIndex(1) }, new Tracker()));
        Assert.Equal((8, 16, 8), (cube.Faces.Count, cube.Edges.Count, cube.Vertices.Count));
        Assert.True(cube.IsClosedBody);
        Assert.All(cube.Edges, e => Assert.Equal(2, e.Faces.Count));

        var other = Cube();
        // The in-place variant gives the body's full face list, including the new face at index 7.
        var faces = other.BridgeInPlace(new List<IFace> { other.GetIFaceFromIndex(2), other.GetIFaceFromIndex(4) });
        Assert.Equal(8, other.Faces.Count);
        Assert.True(other.IsClosedBody);
        Assert.Contains(other.GetIFaceFromIndex(7), faces);
        Assert.All(faces, f => Assert.Contains(f, other.Faces));
        Assert.Equal(other.Faces.Count, faces.Count);
        // A single face gives the bridge nothing to join, so it is refused.
        Assert.False(other.Bridge(new List<IFace> { other.GetIFaceFromIndex(0) }, new Tracker()));
        foreach (var bridged in new[] { cube, other })
        {
            // a consistently oriented cage runs each edge once in each direction
            var runs = new HashSet<(int, int)>();
            Subdivision* cage = bridged.GetSubDivBody();
            // Each directed pair (a, b) must be new, so no edge is run twice in the same
            // direction. Reaching 2 × edges pairs, for example 32 for 16 edges, shows each edge is
            // run in both directions.
            for (int f = 0; f < cage->GetNumFaces(); f++)
                for (int i = 0, n = cage->GetFaceSize(f); i < n; i++)
                    Assert.True(runs.Add((cage->GetFaceVertex(f, i), cage->GetFaceVertex(f, (i + 1) % n))));
            Assert.Equal(2 * bridged.Edges.Count, runs.Count);
        }

        var through = Cube();
        var middle = through.GetIFaceFromIndex(2);
        // When three faces are bridged, the middle face adds a ring of four vertices, at indices 8
        // to 11, and their average must come to (0.5, 0, 0.5).
        Assert.True(through.Bridge(new List<IFace> { through.GetIFaceFromIndex(0), middle, through.GetIFaceFromIndex(1) }, new Tracker()));
        Assert.Equal((12, 12), (through.Faces.Count, through.Vertices.Count));
        var ring = Enumerable.Range(8, 4).Select(i => Cage(through, through.GetIVertexFromIndex(i)) - new Point3D()).Aggregate((a, b) => a + b) * 0.25;
        Near(new Point3D(0.5, 0, 0.5), new Point3D() + ring);
    }

    [Fact]
    public void ExtrudeTheLaminarEdgesOfASheet()
    {
        var sheet = Grid(1, 1);
        // Each of the sheet's four laminar edges gets a side face, giving 1 + 4 = 5 faces, and 4 +
        // 4 = 8 vertices. The four new vertices lie at z = 0.5, compared to 9 decimal places.
        Assert.True(sheet.Extrude(sheet.GetLaminarEdges(), 0.5, new Tracker()));
        Assert.Equal((5, 8), (sheet.Faces.Count, sheet.Vertices.Count));
        Assert.All(Enumerable.Range(4, 4), i => Assert.Equal(0.5, Cage(sheet, sheet.GetIVertexFromIndex(i)).Z, 9));
        // After the extrusion, extruding edge 0 on its own is refused.
        Assert.False(sheet.Extrude(new[] { sheet.GetIEdgeFromIndex(0) }, 0.5, new Tracker()));
    }

    [Fact]
    public void ExtrudeOneFaceOfACube()
    {
        var cube = Cube();
        var top = cube.GetIFaceFromIndex(1);
        var tracker = new Tracker();
        // Extruding the top face by 0.5 moves its four vertices and leaves four new ones behind,
        // giving 12 vertices. It adds four side faces, giving 10 faces, and those four are all the
        // tracker reports as created.
        Assert.True(cube.Extrude(new List<IFace> { top }, 0.5, tracker));
        Assert.Equal((10, 12), (cube.Faces.Count, cube.Vertices.Count));
        Assert.Equal(4, tracker.CreatedFaces.Count);
        Assert.All(((ISubDivFace)top).Vertices, v => Assert.Equal(1.5, Cage(cube, v).Z, 9));
        Assert.True(cube.IsClosedBody);
    }

    [Fact]
    public void CombineTwoBodies()
    {
        var target = Cube();
        var firstFace = target.GetIFaceFromIndex(0);
        var tracker = new Tracker();
        // Merging a second cube doubles every count to 12, 24 and 16. The first cube keeps its
        // face objects, and the added cube's first vertex, at index 8, has x = 3. The tracker
        // reports only the added cube's 6 faces and 12 edges.
        target.CombineDisjoint(new ISolidBody[] { Cube(1, 3) }, true, tracker);
        Assert.Equal((12, 24, 16), (target.Faces.Count, target.Edges.Count, target.Vertices.Count));
        Assert.Same(firstFace, target.GetIFaceFromIndex(0));
        Assert.Equal(3, Cage(target, target.GetIVertexFromIndex(8)).X);
        Assert.Equal((6, 12), (tracker.CreatedFaces.Count, tracker.CreatedEdges.Count));

        var inPlace = Cube();
        // The in-place variant gives true and the same 12 faces for one cube, and false for a list
        // of two default cubes.
        Assert.True(inPlace.CombineDisjointInPlace(new ISolidBody[] { Cube(1, 3) }));
        Assert.Equal(12, inPlace.Faces.Count);
        Assert.False(inPlace.CombineDisjointInPlace(new ISolidBody[] { Cube(), Cube() }));
    }
}
