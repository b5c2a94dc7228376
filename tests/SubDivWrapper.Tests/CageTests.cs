/*
 * Exercises the body wrapper's cage import from OBJ, its save, load and serialization round trips,
 * its topology queries, keys and attributes, its undo marks and transactions, the disposal of its
 * data, and its vertex crease edits. Each test builds a fresh cube or grid sheet. Round trips are
 * judged by comparing labels, positions, creases and face vertex order item by item, in index
 * order. The undo tests depend on the order of calls: a mark is taken before an edit, and going to
 * a mark or rolling back a transaction must restore the values held at that point.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using OblaLio;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Import, save and load, serialization, topology, undo and the vertex crease edits.</summary>
public class CageTests : HostTest
{
    [Fact]
    public void ImportObjLoadsEachBlockAndDropsABadOne()
    {
        // The middle block's face names vertex 7, which lies past that block's own vertices 4 and
        // 5. Only the triangle block and the quad block come back, with 3 and 4 edges. The quad's
        // face entries also carry the slash-separated texture and normal indices.
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, new[] {
            "v 0.5 0 0", "v 1 0 0", "v 1 1 0", "f 1 2 3",
            "v 0 0 0", "v 1 0 0", "f 4 5 7",
            "v 0 0 0", "v 1 0 0", "v 1 1 0", "v 0 1 0", "f 6/1/1 7/2/2 8/3/3 9/4/4" });
        var culture = CultureInfo.CurrentCulture;
        // German formatting uses a comma as the decimal separator, so reading the first vertex as
        // (0.5, 0, 0) shows that numbers in the file do not follow the current culture. The
        // finally block restores the culture even when an assertion fails.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var bodies = SubDivBodyWrapper.LoadSubDivDataFromObj(file).ToList();
            Assert.Equal(new[] { 3, 4 }, bodies.Select(b => b.Edges.Count));
            Near(new Point3D(0.5, 0, 0), Cage((SubDivBodyWrapper)bodies[0], bodies[0].Vertices.First()));
        }
        finally { CultureInfo.CurrentCulture = culture; }
        // An empty file gives an empty sequence rather than an error.
        File.WriteAllText(file, "");
        Assert.Empty(SubDivBodyWrapper.LoadSubDivDataFromObj(file));
    }

    /// <summary>
    /// Two bodies count as the same cage only if, in index order, their face and edge NominalID
    /// labels, vertex positions, vertex and edge creases, and each face's vertex indices all match.
    /// This checks element order and labels, not only shape.
    /// </summary>
    static void AssertSameCage(SubDivBodyWrapper expected, ISubDivBody actualBody)
    {
        var actual = (SubDivBodyWrapper)actualBody;
        Assert.Equal(expected.Faces.Select(f => f.GetAttribute(AttributeType.NominalID)), actual.Faces.Select(f => f.GetAttribute(AttributeType.NominalID)));
        Assert.Equal(expected.Edges.Select(e => e.GetAttribute(AttributeType.NominalID)), actual.Edges.Select(e => e.GetAttribute(AttributeType.NominalID)));
        Assert.Equal(expected.Vertices.Select(v => Cage(expected, v)), actual.Vertices.Select(v => Cage(actual, v)));
        Assert.Equal(expected.Vertices.Select(v => VertexCrease(expected, v)), actual.Vertices.Select(v => VertexCrease(actual, v)));
        Assert.Equal(expected.Edges.Select(e => EdgeCrease(expected, e)), actual.Edges.Select(e => EdgeCrease(actual, e)));
        Assert.Equal(expected.Faces.Select(f => ((ISubDivFace)f).Vertices.Select(expected.GetVertexIndex)), actual.Faces.Select(f => ((ISubDivFace)f).Vertices.Select(actual.GetVertexIndex)));
    }

    /// <summary>
    /// Vertex 2 gets a crease of 7, and face 1 and edge 3 get labels, so the round trips below have
    /// values other than the defaults to carry over.
    /// </summary>
    static SubDivBodyWrapper LabelledCube()
    {
        var cube = Cube();
        cube.CreaseVertices(new[] { cube.GetIVertexFromIndex(2) }, 7, new Tracker());
        cube.GetIFaceFromIndex(1).SetAttribute(AttributeType.NominalID, "top face");
        cube.GetIEdgeFromIndex(3).SetAttribute(AttributeType.NominalID, "edge3");
        return cube;
    }

    [Fact]
    public void SaveAndLoadGiveAnEqualCage()
    {
        var cube = LabelledCube();
        string file = Path.GetTempFileName();
        // The same file is read back by two routes, the wrapper's own loader and the undo system's
        // loader, and each must give an equal cage.
        cube.SaveCageData(file);
        AssertSameCage(cube, SubDivBodyWrapper.LoadSubDivData(file));
        AssertSameCage(cube, (ISubDivBody)Undo.LoadBodyFromFile(file));

        var stream = new MemoryStream();
        // Saving leaves the stream open and positioned at its end, so the position is reset to 0
        // before loading from it.
        cube.SaveCageData(stream);
        Assert.True(stream.CanRead);
        stream.Position = 0;
        AssertSameCage(cube, (ISubDivBody)Undo.LoadBodyFromStream(stream));
    }

    [Fact]
    public void LoadRejectsTextThatIsNoCage()
    {
        // A bare OBJ vertex line is not in the cage format, and the loader throws
        // InvalidDataException instead of returning a body.
        Assert.Throws<InvalidDataException>(() => SubDivBodyWrapper.LoadSubDivData(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("v 0 0 0\n"))));
    }

    [Fact]
    public void SerializationGivesAnEqualCage()
    {
        var cube = LabelledCube();
        var info = new SerializationInfo(typeof(SubDivBodyWrapper), new FormatterConverter());
        // GetObjectData fills the info, and the serialization constructor rebuilds a body from it,
        // carrying over the positions, the crease of 7 on vertex 2 and all 6 faces.
        cube.GetObjectData(info, new StreamingContext());
        var copy = new SubDivBodyWrapper(info, new StreamingContext());
        Assert.Equal(cube.Vertices.Select(v => Cage(cube, v)), copy.Vertices.Select(v => Cage(copy, v)));
        Assert.Equal(7f, VertexCrease(copy, copy.GetIVertexFromIndex(2)));
        Assert.Equal(6, copy.Faces.Count);
    }

    [Fact]
    public void TopologyOfACube()
    {
        var cube = Cube();
        Assert.Equal((6, 12, 8), (cube.Faces.Count, cube.Edges.Count, cube.Vertices.Count));
        foreach (ISubDivFace face in cube.Faces)
        {
            var vertices = face.Vertices.ToList();
            var edges = face.Edges.Cast<ISubDivEdge>().ToList();
            // Edge i of a face joins vertex i to vertex i + 1, with vertex 3 wrapping to 0.
            // IsReversedWithinFace is true exactly when the edge starts somewhere other than
            // vertex i, that is, when it runs against the face's order.
            for (int i = 0; i < 4; i++)
            {
                var ends = new[] { edges[i].Start, edges[i].End };
                Assert.Contains(vertices[i], ends);
                Assert.Contains(vertices[(i + 1) % 4], ends);
                Assert.Equal(edges[i].Start != vertices[i], edges[i].IsReversedWithinFace(face));
            }
            // Each face has one loop whose fins copy the edges' reversal flags. GetNextEdge after
            // the fourth edge wraps to the first.
            var loop = face.Loops.Single();
            Assert.Same(face, loop.Face);
            Assert.Equal(edges.Select(e => e.IsReversedWithinFace(face)), loop.Fins.Select(f => f.IsReversed));
            Assert.Same(edges[0], ((SubDivLoopWrapper)loop).GetNextEdge(edges[3]));
            Assert.Empty(face.GetLaminarEdges());
        }
        foreach (ISubDivEdge edge in cube.Edges)
        {
            // Every cube edge borders two faces and is reversed in exactly one of them, so the two
            // faces run it in opposite directions. Seen across the edge from the first face, the
            // adjacent face is the other one.
            Assert.Equal(2, edge.Faces.Count);
            Assert.Single(edge.Faces, f => edge.IsReversedWithinFace(f));
            Assert.Equal(edge.Faces.Last(), ((SubDivFaceWrapper)edge.Faces.First()).GetAdjacentFace(edge));
            // The control-cage end points must equal the vertex positions exactly, with a
            // tolerance of 0.
            Near(Cage(cube, edge.Start), edge.StartPtControlCage(), 0);
            Near(Cage(cube, edge.End), edge.EndPtControlCage(), 0);
        }
        IFace bottom = cube.GetIFaceFromIndex(0), top = cube.GetIFaceFromIndex(1), front = cube.GetIFaceFromIndex(2);
        // Bottom and front share exactly one edge, while bottom and top share none, so they count
        // as disjoint.
        Assert.Single(bottom.GetCommonEdges(front));
        Assert.True(bottom.IsAdjacent(front) && !bottom.IsDisjoint(front));
        Assert.True(bottom.IsDisjoint(top) && !bottom.IsAdjacent(top));
        // Face and edge indices, and vertex ids, map back to the same objects in both directions.
        for (int i = 0; i < 6; i++) Assert.Equal(i, cube.GetFaceIndex(cube.GetIFaceFromIndex(i)));
        for (int i = 0; i < 12; i++) Assert.Equal(i, cube.GetEdgeIndex(cube.GetIEdgeFromIndex(i)));
        for (int i = 0; i < 8; i++) Assert.Equal(i, cube.GetVertexIdFromIVertex(cube.GetIVertexFromVertexId(i)));
        // Face id 6 is one past the last of the cube's six faces, so the lookup gives null.
        Assert.Null(cube.GetIFaceFromFaceId(6));
        // Six faces, each with one loop of four fins, give 6 + 24 = 30 keys, and all 30 must
        // differ.
        var loopAndFinKeys = cube.Faces.SelectMany(f => f.Loops).SelectMany(l => l.Fins.Cast<ITopology>().Append(l)).Select(t => t.Key.Value);
        Assert.Equal(30, loopAndFinKeys.Distinct().Count());
        Assert.True(cube.IsClosedBody);
        Assert.Empty(cube.GetLaminarEdges());
        // A closed cube has no laminar edges, and the chain query gives null rather than an empty
        // list.
        Assert.Null(Internal(cube).GetLaminarEdgeChains());
    }

    [Fact]
    public void LaminarEdgesOfAnOpenCage()
    {
        // Two quads side by side have 7 edges, one of them shared. The other 6 are laminar and
        // form a single chain around the sheet, 3 of them on the left face.
        var sheet = Grid(2, 1);
        Assert.False(sheet.IsClosedBody);
        Assert.Equal(6, sheet.GetLaminarEdges().Count);
        Assert.Equal(6, Internal(sheet).GetLaminarEdgeChains().Single().Count);
        var left = sheet.GetIFaceFromIndex(0);
        Assert.Equal(3, left.GetLaminarEdges().Count);
        Assert.Same(sheet.GetIFaceFromIndex(1), ((SubDivFaceWrapper)left).GetAdjacentFace(left.GetCommonEdges(sheet.GetIFaceFromIndex(1)).Single()));
    }

    [Fact]
    public void KeysFindTheirTopology()
    {
        var cube = Cube();
        IFace face = cube.GetIFaceFromIndex(2);
        IEdge edge = cube.GetIEdgeFromIndex(5);
        IVertex vertex = cube.GetIVertexFromIndex(7);
        // A key's value and implementation together find the very same object through Undo. An
        // unknown value gives null, and so does a known value paired with another implementation.
        Assert.Same(cube, Undo.GetTopology<IBody>(cube.Key.Value, cube.Key.Implementation));
        Assert.Same(face, Undo.GetTopology<IFace>(face.Key.Value, face.Key.Implementation));
        Assert.Same(edge, Undo.GetByKey<IEdge>(edge.Key.Value, edge.Key.Implementation));
        Assert.Same(edge, Undo.GetByKey<IEdge>(((ITopology)edge).Key.Value, ((ITopology)edge).Key.Implementation));
        Assert.Same(vertex, Undo.GetByKey<IVertex>(vertex.Key.Value, vertex.Key.Implementation));
        Assert.Same(edge, cube.GetIEdgeFromTag(edge.Key.Value));
        Assert.Null(Undo.GetTopology<IFace>(int.MaxValue, ModelerImplementation.SubD));
        Assert.Null(Undo.GetTopology<IFace>(face.Key.Value, ModelerImplementation.UnmanagedCpp));
    }

    [Fact]
    public void AttributesAreSetAndRemoved()
    {
        var cube = Cube();
        var body = Internal(cube);
        IFace face = cube.GetIFaceFromIndex(0);
        IEdge edge = cube.GetIEdgeFromIndex(0);
        body.SetFaceAttributes(AttributeType.NominalID, new Dictionary<IFace, string> { { face, "f" } });
        body.SetEdgeAttributes(AttributeType.NominalID, new Dictionary<IEdge, string> { { edge, "e" } });
        Assert.Equal(("f", "e"), (face.GetAttribute(AttributeType.NominalID), edge.GetAttribute(AttributeType.NominalID)));
        // Removing with Traversal.Region clears both the face label and the edge label set just
        // before.
        body.RemoveAttributes(Traversal.Region);
        Assert.Equal((null, null), (face.GetAttribute(AttributeType.NominalID), edge.GetAttribute(AttributeType.NominalID)));
    }

    [Fact]
    public void UndoAndRedoAnEdit()
    {
        var cube = Cube();
        var vertices = new[] { cube.GetIVertexFromIndex(0) };
        var mark = Undo.CreateUndoMark();
        cube.CreaseVertices(vertices, 4, new Tracker());
        // RedoMark is taken after the edit, so going to the first mark undoes the crease to 0 and
        // going to the redo mark brings back 4. The redo mark compares as later than the first
        // mark.
        var redo = Undo.RedoMark(mark);
        Undo.GotoMark(mark);
        Assert.Equal(0f, VertexCrease(cube, vertices[0]));
        Undo.GotoMark(redo);
        Assert.Equal(4f, VertexCrease(cube, vertices[0]));
        Assert.True(Undo.CompareOrderOfMark(mark, redo) > 0);

        // After a new mark and a crease of 6, Recover gives true and brings the crease back to 4,
        // the value it had when that mark was taken.
        Undo.CreateUndoMark();
        cube.CreaseVertices(vertices, 6, new Tracker());
        Assert.True(Undo.Recover());
        Assert.Equal(4f, VertexCrease(cube, vertices[0]));
    }

    [Fact]
    public void TransactionRollsBackUnlessCommitted()
    {
        var cube = Cube();
        var vertices = new[] { cube.GetIVertexFromIndex(1) };
        // A transaction disposed without Commit rolls its edit back, and a committed one keeps it.
        using (Undo.CreateTransaction())
            cube.CreaseVertices(vertices, 3, new Tracker());
        Assert.Equal(0f, VertexCrease(cube, vertices[0]));
        using (var transaction = Undo.CreateTransaction())
        {
            cube.CreaseVertices(vertices, 3, new Tracker());
            transaction.Commit();
        }
        Assert.Equal(3f, VertexCrease(cube, vertices[0]));
    }

    [Fact]
    public void DeletedMarksAreGone()
    {
        var cube = Cube();
        var mark = (SubDivUndoMark)Undo.CreateUndoMark();
        cube.CreaseVertices(new[] { cube.GetIVertexFromIndex(1) }, 3, new Tracker());
        // Deleting the mark flags it as deleted. Clearing all marks of stream 1 resets its active
        // state to 0 but keeps the edit made after the mark, so the crease of 3 stays.
        Undo.DeleteMarkAndOlder(mark);
        Assert.True(mark.IsDeleted);
        Undo.DeleteAllMarks(1, true);
        Assert.Equal(0, Undo.GetUndoStream(1).ActiveState);
        Assert.Equal(3f, VertexCrease(cube, cube.GetIVertexFromIndex(1)));

        // an undone change is severed, not freed: the body holds its old data again
        var undone = Undo.CreateUndoMark();
        // The crease of 5 is undone by going to the mark before it, and clearing the marks
        // afterwards leaves the crease at 3 with all six faces in place.
        cube.CreaseVertices(new[] { cube.GetIVertexFromIndex(1) }, 5, new Tracker());
        Undo.GotoMark(undone);
        Undo.DeleteAllMarks(1, true);
        Assert.Equal((6, 3f), (cube.Faces.Count, VertexCrease(cube, cube.GetIVertexFromIndex(1))));
        Assert.Equal(0, Undo.GetUndoStream(1).ActiveState);
    }

    [Fact]
    public void UndoBringsBackADisposedBody()
    {
        var cube = Cube();
        var mark = Undo.CreateUndoMark();
        // Dispose marks the body deleted. Going back to a mark taken before it brings the body
        // back with its six faces.
        cube.Dispose();
        Assert.True(cube.IsDeleted);
        Undo.GotoMark(mark);
        Assert.False(cube.IsDeleted);
        Assert.Equal(6, cube.Faces.Count);
    }

    [Fact]
    public unsafe void DisposingTheDataTwiceFreesItOnce()
    {
        var data = new SubDivBodyWrapperData(Cube().GetData());
        // A one-byte allocation serves as the BVH pointer. The second Dispose must find both
        // pointers already cleared, so neither is freed twice.
        data.SetBVHPtr((BVHWrapperSubD*)NativeMemory.Alloc(1));
        data.Dispose();
        data.Dispose();
        Assert.True(data.SubDiv() == null && data.BVHPtr() == null);
    }

    [Fact]
    public void CreaseVerticesReportTheOneRing()
    {
        var cube = Cube();
        var v = cube.GetIVertexFromIndex(0);
        var tracker = new Tracker();
        // With true, each call raises the crease by one, so two calls from 0 give 2, while a
        // crease of 10 stays at 10. The first call's tracker reports the corner's one-ring: 3
        // faces, and 9 edges, which are 3 at the vertex plus 2 more on each face, with one start
        // and one stop.
        cube.CreaseVertices(new[] { v }, true, tracker);
        cube.CreaseVertices(new[] { v }, true, new Tracker());
        Assert.Equal(2f, VertexCrease(cube, v));
        Assert.Equal(3, tracker.ChangedFaces.Count);
        Assert.Equal(9, tracker.ChangedEdges.Count);
        Assert.Equal((1, 1), (tracker.Started, tracker.Stopped));
        cube.CreaseVertices(new[] { v }, 10, new Tracker());
        cube.CreaseVertices(new[] { v }, true, new Tracker());
        Assert.Equal(10f, VertexCrease(cube, v));
        // The in-place call gives true when it changes the crease and false when it is already at
        // that value.
        Assert.True(cube.CreaseVerticesInPlace(new[] { v }, 0));
        Assert.False(cube.CreaseVerticesInPlace(new[] { v }, 0));
        // With false, a crease already at 0 stays at 0.
        cube.CreaseVertices(new[] { v }, false, new Tracker());
        Assert.Equal(0f, VertexCrease(cube, v));
    }

    [Fact]
    public void LockIsReentrant()
    {
        // A second Lock taken inside the first does not block, the state stays locked while either
        // is held, and disposing both unlocks it.
        using (Undo.Lock())
        using (Undo.Lock())
            Assert.True(Lock.IsLocked);
        Assert.False(Lock.IsLocked);
    }
}
