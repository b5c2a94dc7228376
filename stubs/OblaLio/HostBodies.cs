// Stand-in for the CAD host: plain concrete classes the host would hand in or receive (a facet body, a CAD
// body of converted faces, a control-cage rendering, a visual breakpoint). They hold data and nothing more.
using System.Collections.Generic;
using OblaLio.Geometry;

namespace OblaLio.Modeler
{
    public interface IFacetBody
    {
        IList<Point3D> Points { get; }
        IList<int> Triangles { get; }
    }

    /// <summary>A triangle mesh: points and three point indices per triangle.</summary>
    public class FacetBody : IFacetBody
    {
        public FacetBody(IList<Point3D> points, IList<int> triangles) { Points = points; Triangles = triangles; }
        public IList<Point3D> Points { get; }
        public IList<int> Triangles { get; }
    }

    /// <summary>A face of a CAD body: a grid of surface points, row by row.</summary>
    public class CadFace
    {
        public CadFace(int numU, int numV, Point3D[] points) { NumU = numU; NumV = numV; Points = points; }
        public int NumU { get; }
        public int NumV { get; }
        public Point3D[] Points { get; }
        public Point3D this[int i, int j] => Points[j * NumU + i];
    }

    /// <summary>A CAD body made of converted faces.</summary>
    public class CadBody : ISolidBody, IBodyOperations<ISolidBody>
    {
        public List<CadFace> Faces { get; } = new List<CadFace>();
        public Key<ITopology> Key => new Key<ITopology>(0, ModelerImplementation.UnmanagedCpp);
        public IBody Body => this;
        public bool CombineDisjoint(ICollection<ISolidBody> tools, bool keepTargetFirst, ITracker tracker)
        {
            foreach (var tool in tools) Faces.AddRange(((CadBody)tool).Faces);
            return true;
        }
    }

    public interface IBodyRendering { }

    /// <summary>Line segments and points to draw.</summary>
    public class WireRendering : IBodyRendering
    {
        public List<Point3D[]> Segments { get; } = new List<Point3D[]>();
        public List<Point3D> Points { get; } = new List<Point3D>();
    }

    /// <summary>The host's debug view: collects what is shown on it.</summary>
    public class VisualBreakpoint
    {
        public List<Point3D[]> Segments { get; } = new List<Point3D[]>();
        public void ShowSegment(Point3D start, Point3D end) { Segments.Add(new[] { start, end }); }
    }

    public class TessellationInfo { }

    public struct Vector3f
    {
        public float X, Y, Z;
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }
}
