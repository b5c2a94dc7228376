/*
 * Tests that a symmetry plane makes edge creases, vertex creases and vertex moves reach the
 * mirrored partner, and that removing the plane stops this. They also test how proportional
 * selection weights fall with distance along the cage, and how symmetry adds the mirror of the
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using OblaLio.Geometry;
using OblaLio.Modeler;
using Xunit;

/// <summary>Symmetry and proportional selection.</summary>
public class SymmetryTests : HostTest
{
    /// <summary>
    /// The plane x = 0.5 with its normal along X, which mirrors x = 0 onto x = 1 in the unit cube.
    /// </summary>
    static readonly IPlane Middle = new Plane(new Point3D(0.5, 0, 0), new Direction(1, 0, 0));

    [Fact]
    public void CreasesReachTheMirrorWhileSymmetryIsSet()
    {
        var box = Cube();
        Assert.True(box.SetSymmetry(Middle));
        IPlane plane = null;
        Assert.True(box.HasSymmetry(ref plane));
        Assert.Same(Middle, plane);

        var left = EdgeBetween(box, VertexAt(box, 0, 0, 0), VertexAt(box, 0, 1, 0));
        var right = EdgeBetween(box, VertexAt(box, 1, 0, 0), VertexAt(box, 1, 1, 0));
        Assert.True(box.CreaseEdgesInPlace(new[] { left }, 5));
        // The edge at x = 0 is mirrored onto the edge at x = 1, so that edge gets crease 5 too.
        Assert.Equal(5f, EdgeCrease(box, right));
        box.CreaseVerticesInPlace(new[] { VertexAt(box, 0, 1, 1) }, 3);
        // Vertex (0, 1, 1) mirrors to (1, 1, 1), which also gets crease 3.
        Assert.Equal(3f, VertexCrease(box, VertexAt(box, 1, 1, 1)));

        Assert.True(box.RemoveSymmetry(new Tracker()));
        Assert.False(box.HasSymmetry(ref plane));
        Assert.Null(plane);
        // Removing symmetry a second time returns false.
        Assert.False(box.RemoveSymmetry(new Tracker()));
        box.CreaseEdgesInPlace(new[] { left }, 8);
        // Once symmetry is removed, crease 8 on the left edge leaves the right edge at 5.
        Assert.Equal(5f, EdgeCrease(box, right));
    }

    [Fact]
    public void MovingAVertexMovesItsPartner()
    {
        var box = Cube();
        box.SetSymmetry(Middle);
        var moved = VertexAt(box, 0, 0, 1);
        var partner = VertexAt(box, 1, 0, 1);
        box.TransformVertices(new Dictionary<IVertex, Point3D> { { moved, new Point3D(-0.5, 0.2, 1.5) } }, new Tracker());
        // The partner's x mirrors about 0.5: 1 − (−0.5) = 1.5. y and z are copied.
        Near(new Point3D(1.5, 0.2, 1.5), Cage(box, partner));
        var corner = VertexAt(box, 0, 1, 0);
        var mirror = VertexAt(box, 1, 1, 0);
        box.TransformVertices(new[] { corner }, 0.5, new Tracker());
        var p = Cage(box, corner);
        // A move of 0.5 takes this corner outward past x = 0, and its mirror ends at 1 − x.
        Assert.True(p.X < 0);
        Near(new Point3D(1 - p.X, p.Y, p.Z), Cage(box, mirror));
    }

    [Fact]
    public void ProportionFallsWithDistanceAlongTheCage()
    {
        var grid = Grid(3, 1);
        var selected = VertexAt(grid, 0, 0, 0);
        var proportion = grid.CalculateProportion(new[] { selected }, 1.5);
        Assert.Equal(1.0, proportion[selected]);
        // Each neighbour at cage distance 1 gets a weight of 1 − 1 / 1.5 ≈ 0.333.
        Assert.Equal(1 - 1 / 1.5, proportion[VertexAt(grid, 1, 0, 0)], 6);
        Assert.Equal(1 - 1 / 1.5, proportion[VertexAt(grid, 0, 1, 0)], 6);
        // Only vertices closer than 1.5 are listed. (1, 1, 0) is 2 away along the cage, so it is
        // left out.
        Assert.Equal(3, proportion.Count);
        Assert.Null(grid.CalculateProportion(new IVertex[0], 1.5));
        // An empty selection or a radius of 0 gives null.
        Assert.Null(grid.CalculateProportion(new[] { selected }, 0));

        grid.SetSymmetry(new Plane(new Point3D(0, 0.5, 0), new Direction(0, 1, 0)));
        proportion = grid.CalculateProportion(new[] { selected }, 1.5);
        // The plane y = 0.5 maps the selected vertex onto (0, 1, 0), which then gets weight 1.
        // Mirrored neighbours get equal weights.
        Assert.Equal(1.0, proportion[VertexAt(grid, 0, 1, 0)]);
        Assert.Equal(proportion[VertexAt(grid, 1, 0, 0)], proportion[VertexAt(grid, 1, 1, 0)]);
        Assert.Equal(4, proportion.Count);
    }
}
