/*
 * Tests that turn a triangle mesh into a SubD, with triangles paired into quads and marked
 * triangles split at their centroid. They also fit a cube cage to a faceted sphere and pull a
 * raised grid vertex back onto a plane with Laplace. Progress reporting is checked, and so is an
 * abort raised from a progress step, which must leave the cage unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>SubD from a triangle mesh, fit to a mesh, Laplace, progress and abort.</summary>
public class MeshTests : HostTest
{
    /// <summary>A 2 by 2 square sheet, each square cut into two triangles.</summary>
    static SubDivBodyWrapper TriangleSheet()
    {
        var c = new List<float>();
        // Nine points, row by row, so point (i, j) has index j * 3 + i.
        for (int j = 0; j <= 2; j++) for (int i = 0; i <= 2; i++) c.AddRange(new float[] { i, j, 0 });
        var loops = new List<int>();
        for (int j = 0; j < 2; j++)
            for (int i = 0; i < 2; i++)
            {
                int a = j * 3 + i;
                // Each square with lower left index a is cut along its diagonal a to a + 4. For a
                // = 0 this gives triangles (0, 1, 4) and (0, 4, 3).
                loops.AddRange(new[] { a, a + 1, a + 4, a, a + 4, a + 3 });
            }
        // Four squares of two triangles each make eight faces of size 3.
        return Body(c.ToArray(), loops.ToArray(), Enumerable.Repeat(3, 8).ToArray());
    }

    /// <summary>A facet sphere round (0.5, 0.5, 0.5).</summary>
    static FacetBody Sphere(double radius)
    {
        const int rings = 24, sectors = 48;
        var points = new List<Point3D>();
        // There are rings + 1 rows of 48 points, 1200 in all. The first and last rows each fall on
        // one pole point repeated 48 times.
        for (int r = 0; r <= rings; r++)
            for (int s = 0; s < sectors; s++)
            {
                // Theta runs from 0 at the top pole to π at the bottom, and phi goes once round.
                double theta = Math.PI * r / rings, phi = 2 * Math.PI * s / sectors;
                points.Add(new Point3D(0.5 + radius * Math.Sin(theta) * Math.Cos(phi), 0.5 + radius * Math.Sin(theta) * Math.Sin(phi), 0.5 + radius * Math.Cos(theta)));
            }
        var triangles = new List<int>();
        for (int r = 0; r < rings; r++)
            for (int s = 0; s < sectors; s++)
            {
                // b is the next point in the same row, and the modulo joins sector 47 back to
                // sector 0. The row below starts sectors points further on.
                int a = r * sectors + s, b = r * sectors + (s + 1) % sectors;
                // Each cell makes two triangles, so 24 * 48 * 2 = 2304 triangles.
                triangles.AddRange(new[] { a, a + sectors, b, b, a + sectors, b + sectors });
            }
        return new FacetBody(points, triangles);
    }

    /// <summary>
    /// A large square at z = 0, split into two triangles.
    /// </summary>
    static FacetBody Floor() { return new FacetBody(new[] { new Point3D(-9, -9, 0), new Point3D(9, -9, 0), new Point3D(9, 9, 0), new Point3D(-9, 9, 0) }, new[] { 0, 1, 2, 0, 2, 3 }); }

    [Fact]
    public void TrianglesPairIntoQuads()
    {
        var sheet = TriangleSheet();
        var tracker = new Tracker();
        sheet.CreateSubDivFromMeshFinalize(tracker, false, 1e-6);
        // Each pair of triangles loses its diagonal, so 8 triangles become 4 quads and 16 edges
        // become 12.
        Assert.Equal(4, sheet.Faces.Count);
        Assert.All(sheet.Faces, f => Assert.Equal(4, f.Edges.Count));
        Assert.Equal(12, sheet.Edges.Count);
        // The tracker hears 4 deleted faces, 4 changed faces and 4 deleted diagonals.
        Assert.Equal((4, 4, 4), (tracker.DeletedFaces.Count, tracker.ChangedFaces.Count, tracker.DeletedEdges.Count));
    }

    [Fact]
    public void AMarkedTriangleBecomesThreeQuads()
    {
        var sheet = TriangleSheet();
        sheet.CreateSubDivFromMeshAddSingularities(new[] { 0 }, new Tracker());
        Assert.Equal(new[] { 0 }, sheet.GetSingularityTriangleIndices());
        var tracker = new Tracker();
        sheet.CreateSubDivFromMeshFinalize(tracker, false, 1e-6);
        // Triangle 0 splits into three quads at its centroid. The other faces come to six more, so
        // the total is nine.
        Assert.Equal(3 + 3 + 3, sheet.Faces.Count);
        // The centroid of triangle (0, 1, 4) is ((0 + 1 + 1) / 3, (0 + 0 + 1) / 3) = (2/3, 1/3).
        var centroid = VertexAt(sheet, 2 / 3.0, 1 / 3.0, 0);
        Assert.Equal(3, sheet.Edges.Count(e => e.Start == centroid || e.End == centroid));
        Assert.Equal((8, 1), (tracker.ChangedFaces.Count, tracker.CreatedFaces.Count));
        // Finalizing clears the list of marked triangles.
        Assert.Empty(sheet.GetSingularityTriangleIndices());

        var kept = TriangleSheet();
        kept.CreateSubDivFromMeshAddSingularities(new[] { 0 }, new Tracker());
        kept.CreateSubDivFromMeshFinalize(new Tracker(), true, 1e-6);
        // With true, the result is two triangles and three quads instead of nine quads.
        Assert.Equal(new[] { 3, 3, 4, 4, 4 }, kept.Faces.Select(f => f.Edges.Count).OrderBy(n => n));
    }

    [Fact]
    public void FitACubeToASphere()
    {
        var cube = Cube();
        var sphere = Sphere(1);
        var progress = new Progress();
        var mark = Undo.CreateUndoMark();
        var cage = cube.Vertices.Select(v => Cage(cube, v)).ToList();
        Assert.True(cube.FitToMesh(sphere, 1e-4, new Tracker(), progress, "fitting"));
        foreach (var v in cube.Vertices)
            Assert.InRange(Point3D.GetDistanceOfTwoPoints(v.Position, new Point3D(0.5, 0.5, 0.5)), 1 - 0.01, 1 + 1e-4);
        Assert.NotEmpty(progress.Steps);
        // Every progress step carries the message that was passed in.
        Assert.All(progress.Steps, s => Assert.Equal("fitting", s));
        Undo.GotoMark(mark);
        Assert.Equal(cage, cube.Vertices.Select(v => Cage(cube, v)));
        // A tolerance of 0 with no progress makes the fit fail, and the cage is left as it was.
        Assert.False(cube.FitToMesh(sphere, 0, new Tracker(), null, null));
        Assert.Equal(cage, cube.Vertices.Select(v => Cage(cube, v)));
    }

    [Fact]
    public void LaplaceSmoothsBackOntoTheMesh()
    {
        var grid = Grid(3, 3);
        var bump = VertexAt(grid, 1, 1, 0);
        // The interior vertex (1, 1) is lifted to z = 0.5 and pushed slightly in x.
        grid.TransformVertices(new Dictionary<IVertex, Point3D> { { bump, new Point3D(1.2, 1, 0.5) } }, new Tracker());
        Assert.True(grid.SubDLaplace(Floor(), new Tracker()));
        Assert.True(Math.Abs(Cage(grid, bump).Z) < 0.5);
        Assert.InRange(Cage(grid, bump).X, 0.9, 1.1);
        // After Laplace against the floor, the cage vertex drops below 0.5 and stays near x = 1,
        // and its limit point lies on the plane z = 0.
        Assert.InRange(bump.Position.Z, -1e-6, 1e-6);
    }

    [Fact]
    public void SignalAbortStopsAFit()
    {
        var cube = Cube();
        var cage = cube.Vertices.Select(v => Cage(cube, v)).ToList();
        // OnStep receives the step count, so the abort is signalled during the second step.
        var progress = new Progress { OnStep = n => { if (n == 2) Undo.SignalAbort(); } };
        Assert.False(cube.FitToMesh(Sphere(1), 1e-4, new Tracker(), progress, "fitting"));
        Assert.True(Undo.IsAborted());
        // The fit records one more step after the abort before it stops. It returns false and
        // leaves the cage unchanged.
        Assert.Equal(3, progress.Steps.Count);
        Assert.Equal(cage, cube.Vertices.Select(v => Cage(cube, v)));
        Assert.True(cube.FitToMesh(Sphere(1), 1e-4, new Tracker(), new Progress(), "again"));
        // A later fit succeeds and no longer reports an abort.
        Assert.False(Undo.IsAborted());
    }
}
