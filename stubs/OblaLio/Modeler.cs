// Stand-in for the CAD host API: namespace OblaLio.Modeler, the interfaces that the SubD wrapper implements
// or calls, with only the members it uses.
using System;
using System.Collections.Generic;
using OblaLio.Geometry;

namespace OblaLio.Modeler
{
    public struct Key<T>
    {
        public Key(int value, ModelerImplementation implementation) { Value = value; Implementation = implementation; }
        public int Value { get; }
        public ModelerImplementation Implementation { get; }
    }

    public interface ITopology { Key<ITopology> Key { get; } IBody Body { get; } }
    public interface IBody : ITopology { }
    public interface IBodyWithFaces : IBody { ICollection<IFace> Faces { get; } }
    public interface IBodyWithEdges : IBody { ICollection<IEdge> Edges { get; } }
    public interface IBodyWithVertices : IBody { ICollection<IVertex> Vertices { get; } }
    public interface ISolidBody : IBody { }
    public interface ISubDivBody : ISolidBody, IBodyWithFaces, IBodyWithEdges, IBodyWithVertices { }

    public interface IHasAttributes
    {
        void SetAttribute(AttributeType type, string value);
        string GetAttribute(AttributeType type);
        void RemoveAttributes(Traversal traversal);
    }

    public interface IFace : ITopology, ITrimmedSurface, IBoundedGeometry, IHasAttributes
    {
        ICollection<IEdge> Edges { get; }
        ICollection<ILoop> Loops { get; }
        ICollection<IEdge> GetCommonEdges(IFace other);
        bool IsAdjacent(IFace other);
        bool IsDisjoint(IFace other);
        ICollection<IEdge> GetLaminarEdges();
        Point3D GetCenterOfMass();
        ISurfaceEvaluation Evaluate(ParamUV param);
    }
    public interface ISubDivFace : IFace { ICollection<IVertex> Vertices { get; } }

    public interface IEdge : ITopology, IHasAttributes
    {
        new Key<IEdge> Key { get; }
        new IBodyWithEdges Body { get; }
        IVertex Start { get; }
        IVertex End { get; }
        ICollection<IFace> Faces { get; }
        ICurveEvaluation Evaluate(double parameter);
        ICurveEvaluation ProjectPoint(Point3D point);
        Vector EvaluateCurvature(double parameter);
        bool IsSmooth { get; }
        EdgeConvexity Convexity { get; }
    }
    public interface ISubDivEdge : IEdge
    {
        bool IsReversedWithinFace(IFace face);
        Point3D StartPtControlCage();
        Point3D EndPtControlCage();
    }

    public interface IVertex : ITopology { Point3D Position { get; } }
    public interface ISubDivVertex : IVertex { }

    public interface ILoop : ITopology
    {
        IFace Face { get; }
        ICollection<IEdge> Edges { get; }
        ICollection<IFin> Fins { get; }
        ICollection<IVertex> Vertices { get; }
    }
    public interface IFin : ITopology { IEdge Edge { get; } IFace Face { get; } bool IsReversed { get; } }

    public interface ITracker { void Start(object context); void Stop(object context); }
    public interface IChangeFaceTracker { bool TrackChangeFace { get; } void OnChangeFace(IFace face); }
    public interface IChangeEdgeTracker { bool TrackChangeEdge { get; } void OnChangeEdge(IEdge edge); }
    public interface ICreateFaceTracker { bool TrackCreateFace { get; } void OnCreateFace(IFace face); }
    public interface ICreateEdgeTracker { bool TrackCreateEdge { get; } void OnCreateEdge(IEdge edge); }
    public interface IDeleteFaceTracker { bool TrackDeleteFace { get; } void OnDeleteFace(IFace face); }
    public interface IDeleteEdgeTracker { bool TrackDeleteEdge { get; } void OnDeleteEdge(IEdge edge); }
    public interface ICopyFaceTracker { bool TrackCopyFace { get; } void OnCopyFace(IFace from, IFace to); }
    public interface ICopyEdgeTracker { bool TrackCopyEdge { get; } void OnCopyEdge(IEdge from, IEdge to); }

    public interface IBodyInternal { Key<IBodyInternal> Key { get; } }
    public interface IBodyWithFacesInternal { bool IsClosedBody { get; } ICollection<IEdge> GetLaminarEdges(); }
    public interface ISolidBodyInternal : IBodyInternal, IBodyWithFacesInternal, IDisposable
    {
        new Key<ISolidBodyInternal> Key { get; }
        ICollection<IFace> Faces { get; }
        ICollection<IEdge> Edges { get; }
        ICollection<IVertex> Vertices { get; }
        bool IsDeleted { get; }
        bool CombineDisjoint(ICollection<ISolidBody> tools, bool keepTargetFirst, ITracker tracker);
    }
    public interface ISubDivBodyInternal : ISolidBodyInternal
    {
        IBodyRendering GetControlCageRendering(ICollection<IFace> faces, TessellationInfo tessellationInfo);
        bool TransformVertices(IDictionary<IVertex, Point3D> vertexToPosDic, ITracker tracker);
        bool TransformVertices(ICollection<IVertex> vertices, double offsetDistance, ITracker tracker);
        bool TransformVertices(ICollection<IVertex> vertices, Matrix trans, ITracker tracker);
        void ShowControlCage(VisualBreakpoint vb);
        Vector3f[] GetControlCage();
        bool Bridge(IEdge edge1, IEdge edge2, ITracker tracker);
        bool Bridge(List<IFace> faces, ITracker tracker);
        bool Split(IEdge edge, ITracker tracker);
        bool SubDivide(ITracker tracker);
        bool Extrude(ICollection<IEdge> edges, double dist, ITracker tracker);
        bool Extrude(List<IFace> faces, double dist, ITracker tracker);
        bool CreaseEdges(ICollection<IEdge> edges, bool more, ITracker tracker);
        bool CreaseEdges(ICollection<IEdge> edges, int creaseFactor, ITracker tracker);
        bool CreaseEdgesInPlace(ICollection<IEdge> edges, int creaseFactor);
        bool CreaseVerticesInPlace(ICollection<IVertex> vertices, int creaseFactor);
        List<IFace> BridgeInPlace(ICollection<IFace> faces);
        List<IFace> BridgeInPlace(ICollection<IEdge> edges);
        bool CombineDisjointInPlace(ICollection<ISolidBody> otherBodies);
        bool CreaseVertices(ICollection<IVertex> vertices, int creaseFactor, ITracker tracker);
        bool CreaseVertices(ICollection<IVertex> vertices, bool more, ITracker tracker);
        void SaveCageData(System.IO.Stream stream);
        void SaveCageData(string filename);
        void SaveCageDataAsVTK(string filename);
        SubDivDisplayStyle GetDisplayStyle();
        void SetDisplayStyle(SubDivDisplayStyle style);
    }
    public interface IBodyOperations<T> { bool CombineDisjoint(ICollection<T> tools, bool keepTargetFirst, ITracker tracker); }

    public interface IUndoMark { int Target { get; } }
    public interface ITransaction : IDisposable { void Commit(); }
    public interface IModeler { }
    public interface ISubDModeler { }

    public interface ISewHandle { IList<ISewHandleEdgePair> FindEdgePairs(double tolerance); }
    public interface ISewHandleEdgePair { IEdgePair GetEdgePair(); }
    public interface IEdgePair { IEdge TargetEdge { get; } IEdge ToolEdge { get; } }
    public class EdgePair : IEdgePair
    {
        public EdgePair(IEdge target, IEdge tool) { TargetEdge = target; ToolEdge = tool; }
        public IEdge TargetEdge { get; }
        public IEdge ToolEdge { get; }
    }

    /// <summary>The host's base of a body wrapper: forwards to the modeler body behind it.</summary>
    public class BodyWrapper : ISolidBody, IBodyWithFacesInternal
    {
        protected ISolidBodyInternal modelerBody;
        bool disposing;
        public BodyWrapper() { }
        public BodyWrapper(ISolidBodyInternal body) { modelerBody = body; }
        public virtual ModelerImplementation ModelerImplementation => ModelerImplementation.UnmanagedCpp;
        public ISolidBodyInternal ModelerBody => modelerBody;
        public Key<ITopology> Key => new Key<ITopology>(((IBodyInternal)modelerBody).Key.Value, ModelerImplementation);
        public IBody Body => this;
        public ICollection<IFace> Faces => modelerBody.Faces;
        public ICollection<IEdge> Edges => modelerBody.Edges;
        public ICollection<IVertex> Vertices => modelerBody.Vertices;
        public bool IsDeleted => modelerBody == null || modelerBody.IsDeleted;
        public bool IsDisposing => disposing;
        public bool IsClosedBody => modelerBody.IsClosedBody;
        public ICollection<IEdge> GetLaminarEdges() { return modelerBody.GetLaminarEdges(); }
        public bool CombineDisjoint(ICollection<ISolidBody> tools, bool keepTargetFirst, ITracker tracker) { return modelerBody.CombineDisjoint(tools, keepTargetFirst, tracker); }
        public void Dispose()
        {
            disposing = true;
            try { modelerBody?.Dispose(); }
            finally { disposing = false; }
        }
    }

    public enum AttributeType { NominalID }
    public enum Traversal { Single, Region }
    public enum EdgeConvexity { Smooth, Sharp }
    public enum SubDivDisplayStyle { Surface, Edges }
    public enum VertexType { VertexOnEdge }
    public enum EdgeType { Ellipse }
    public enum BodyType { Subdiv }

    public class ThickenOptions { public bool BothSides { get; set; } public bool CheckRemoteFaceFaceIntersections { get; set; } public bool CheckResult { get; set; } }
    public class ThickenErrorInfo
    {
        public enum ErrorType { None, Unknown }
        public ErrorType Error { get; set; }
    }

    public interface IFilletInfo { }
    public static class FilletInfo { public static readonly IFilletInfo NonFillet = null; }
    public struct Partition { }
    public class ModelerStartArguments { }

    public interface IFaceGeometry { }
    public class FaceGeometry : IFaceGeometry
    {
        public FaceGeometry(IFace face, ISurface surface, bool reversed) { Face = face; Surface = surface; }
        public IFace Face { get; }
        public ISurface Surface { get; }
    }

    public interface IShell { }
    public interface IModelerStatus { }
    public interface IModel { }
    public interface ITopologyExtreme { }
    public interface IWireRendering { }
    public interface IBlendedEdge { }
    public interface IBlendDetails { }
    public interface ISelectedGeometry { }
    public interface IBodyIntersectionGraph { }
    public interface IBodyIntersectionResult { }
    public interface IImprintFaceResult { }
    public interface IAssociation<TKey, TValue> { }
    public interface IEdgeGeometry { }
    public interface IVertexGeometry { }
    public class CheckMessage { }
    public class SimplifySurfaceOptions { }
    public class SimplifySurfaceResults { }
    public class RepairOptions { }
    public class ReplaceGeometryHints { }
    public class ReplaceFaceOptions { }
    public class SheetExtendOptions { }
    public class RemoveFilletOptions { }
    public class MergeBodiesOptions { }
    public class BooleanOptions { }
    public class BooleanFailureInfo { }
    public class SeparateOptions { }
    public class DebugBodyOptions { }
    public class FilletGhost { }
    public class BodyVolume { }
    public class FacetsVertices { }
    public class EdgesIndices { }
    public struct Visibility { }
    public enum CollisionType { None }
    public enum ModelerCheckLevel { Default }
    public enum HealAction { None }
    public enum BooleanOperation { Unite }
    public enum ExtendFacesetType { Natural }
    public enum EdgeVertex { Start, End }
}
