/*
 * Wraps subdivision-cage edges and vertices as modeler topology objects, and pairs two edges with
 * a tolerance for sewing. Each edge or vertex wrapper takes an id from SubDivUndoable.GetNextKey
 * and registers itself in a static dictionary guarded by a lock, so GetIEdgeFromTag and
 * GetIVertexFromTag can map that id back to the wrapper. Queries such as IsSmooth, Convexity and
 * IsDeleted cast the owning body to SubDivBodyWrapper and ask it for this wrapper's body-level
 * index, where -1 means the body no longer holds it. The edge's curve is built on first use with
 * an identity transform and cached in the curve field; evaluation, curvature and start/end points
 * are answered from that curve or from the end vertices.
 */
using System;
using System.Collections.Generic;

using OblaLio;
using OblaLio.Geometry;
using OblaLio.Modeler;

public partial class SubDivEdgeWrapper : ISubDivEdge
{
    /// <summary>
    /// Every construction adds an entry to the static tagToIEdge map. Dictionary.Add throws on a
    /// duplicate key, so the keys from GetNextKey must stay unique after the cast to int.
    /// </summary>
    public SubDivEdgeWrapper(ISubDivBody subDivBody)
    {
        m_subDivBody = subDivBody;
        m_edgeId = (int)SubDivUndoable.GetNextKey();
        lock (tagToIEdge)
        {
            tagToIEdge.Add(m_edgeId, this);
        }
        curve = null;
    }
    /// <summary>
    /// Leaves the body null. IsSmooth, Convexity and IsDeleted cast and dereference m_subDivBody,
    /// so they need a body assigned before use; Body returns null until then.
    /// </summary>
    public SubDivEdgeWrapper()
    {
        this.m_subDivBody = null;
        this.m_edgeId = (int)SubDivUndoable.GetNextKey();
        lock (tagToIEdge)
        {
            tagToIEdge.Add(m_edgeId, this);
        }
        curve = null;
    }
    /// <summary>
    /// Writes the same field that SetAttribute uses for AttributeType.NominalID, so either path
    /// sets the value GetAttribute returns.
    /// </summary>
    public void SetNominalID(string nominalId)
    {
        this.m_NominalID = nominalId;
    }

    /// <summary>
    /// Id shared by Key and get_ITopology_Key, and the key of this edge in tagToIEdge.
    /// </summary>
    internal int m_edgeId;
    /// <summary>
    /// Static and shared by all edge wrappers. Both writes and reads lock on the dictionary itself.
    /// </summary>
    internal static Dictionary<int, IEdge> tagToIEdge = new Dictionary<int, IEdge>();
    public static IEdge GetIEdgeFromTag(int key)
    {
        IEdge retVal = null;
        // Lookups lock like the writes above. An unknown tag gives null.
        lock (tagToIEdge) SubDivEdgeWrapper.tagToIEdge.TryGetValue(key, out retVal);
        return retVal;
    }

    internal ISubDivBody m_subDivBody;
    internal string m_NominalID = null;
    /// <summary>
    /// Cache behind the Curve property. Null until Curve is first read.
    /// </summary>
    internal ICurve curve = null;

    /// <summary>
    /// Treats the face's Vertices and Edges as parallel lists, where vertex i is the corner at
    /// which edge i is entered. The edge counts as reversed when its own Start is not that vertex.
    /// Example: Vertices [A,B,C], Edges [e0,this,e2] with this.Start == C gives vertexList[1] = B,
    /// so the result is true. Faces that are not ISubDivFace, and faces that do not contain this
    /// edge (compared by reference), give false.
    /// </summary>
    public virtual bool IsReversedWithinFace(IFace face)
    {
        bool returnValue = false;
        ISubDivFace subDivFace = face as ISubDivFace;
        if (subDivFace != null)
        {
            // Copies both collections into lists so that the same index can address both.
            List<IVertex> vertexList = new List<IVertex>(subDivFace.Vertices);
            List<IEdge> edgeList = new List<IEdge>(subDivFace.Edges);
            for (int i = 0; i < edgeList.Count; i++)
            {
                if (edgeList[i] == this)
                {
                    IVertex vertexOfFace = vertexList[i];
                    returnValue = !(edgeList[i].Start == vertexOfFace);
                    break;
                }
            }
        }
        return returnValue;
    }
    public virtual Vector[] GetAverageNormals(FacetsVertices facetsVertices, EdgesIndices edgesIndices, int start, int count)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_GetAverageNormals Not implemented for SubDivEdgeWrapper");
    }
    /// <summary>
    /// Returns the second derivative of the cached curve at the parameter. If no curve can be
    /// built, it returns Vector.Zero.
    /// </summary>
    public virtual Vector EvaluateCurvature(double parameter)
    {
        if (this.curve == null)
        {
            // Reading Curve fills the curve field through its lazy getter. The local itself is not
            // used.
            ICurve curve_ = this.Curve;
        }
        return (this.curve == null) ? Vector.Zero : this.curve.Evaluate(parameter).Derivative2;
    }
    public virtual ICollection<IEdge> GetTangentEdges()
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_GetTangentEdges Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool HasCorrectibleErrorsOrWarnings(bool wantWarnings, IList<CheckMessage> messages)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_HasCorrectibleErrorsOrWarnings Not implemented for SubDivEdgeWrapper");
    }
    public virtual BSplineData GetPCurve(IFace face)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_GetPCurve Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool TryOptimizeCurve(ITracker tracker)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_TryOptimizeCurve Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool TryMergeEdge(ITracker tracker, bool mergeVertex)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_TryMergeEdge Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool TryOptimizePrecision(ITracker tracker)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_TryOptimizePrecision Not implemented for SubDivEdgeWrapper");
    }
    public virtual IVertex Split(Point3D pnt, ITracker tracker)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_Split Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool OffsetFaceEdge(ITracker tracker, IFace face, double distance, ref IEdge offset_edge)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_OffsetFaceEdge Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool NonmanifoldSplit(ITracker tracker, ref IEdge merge_edge)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_NonmanifoldSplit Not implemented for SubDivEdgeWrapper");
    }
    public virtual void AttachCurve(ITrimmedCurve trimmedCurve)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_AttachCurve Not implemented for SubDivEdgeWrapper");
    }
    /// <summary>
    /// Always reports zero faults and leaves faultsMessage unchanged.
    /// </summary>
    public virtual int CheckFaults(ref string faultsMessage)
    {
        return 0;
    }

    public virtual bool IsSmoothAtMidPoint(double tol)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_IsSmoothAtMidPoint Not implemented for SubDivEdgeWrapper");
    }

    public virtual ICollection<IFace> GetFacesAtVertex(EdgeVertex vertex)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_GetFacesAtVertex Not implemented for SubDivEdgeWrapper");
    }

    public virtual ILoop GetLoop(IFace face)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_GetLoop Not implemented for SubDivEdgeWrapper");
    }
    public virtual IFin GetNextFin(IFin fin)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::GetNextFin Not implemented for SubDivEdgeWrapper");
    }

    public virtual bool EdgeCurveMayNeedOptimization => throw new System.NotImplementedException("SubDivEdgeWrapper::EdgeCurveMayNeedOptimization::get Not implemented for SubDivEdgeWrapper");

    /// <summary>
    /// Always reads 0, which matches HasPrecision being false.
    /// </summary>
    public virtual double Precision { get => 0; set => throw new System.NotImplementedException("SubDivEdgeWrapper::Precision::set Not implemented for SubDivEdgeWrapper"); }
    public virtual bool IsSeam => false;
    /// <summary>
    /// Only an edge shared by exactly two faces can be smooth. A boundary edge or an edge with
    /// three or more faces returns false without reading the crease.
    /// </summary>
    public virtual unsafe bool IsSmooth
    {
        get
        {
            bool returnVal = false;
            if (Faces.Count == 2)
            {
                SubDivBodyWrapper subDivBody = (SubDivBodyWrapper)m_subDivBody;
                int edgeId = subDivBody.GetEdgeIdFromIEdge(this);
                // Compares the crease factor exactly, as a float, against 10.0f. Any other value,
                // even one very close to it, makes the edge smooth.
                if (SubDivCageIO.EdgeCreaseFactor(subDivBody.GetSubDivBody(), edgeId) != 10.0f)
                    returnVal = true;
            }
            return returnVal;
        }
    }
    public virtual bool IsConcave => false;
    public virtual bool IsDegenerate => false;
    public virtual bool IsReversed => false;
    public virtual bool HasCurve => true;
    /// <summary>
    /// The result is Sharp only in the Edges display style, for an interior edge with two faces,
    /// whose crease factor is not exactly 1.0f. Every other case, including boundary edges and
    /// other display styles, stays Smooth.
    /// </summary>
    public virtual unsafe EdgeConvexity Convexity
    {
        get
        {
            EdgeConvexity returnValue = EdgeConvexity.Smooth;
            SubDivBodyWrapper subDivBody = (SubDivBodyWrapper)m_subDivBody;
            if (subDivBody.GetDisplayStyle() == SubDivDisplayStyle.Edges && Faces.Count == 2)
            {
                int edgeId = subDivBody.GetEdgeIdFromIEdge(this);
                if (SubDivCageIO.EdgeCreaseFactor(subDivBody.GetSubDivBody(), edgeId) != 1.0f)
                    returnValue = EdgeConvexity.Sharp;
            }

            return returnValue;
        }
    }
    public virtual int RGB { get => throw new System.NotImplementedException("SubDivEdgeWrapper::RGB::get Not implemented for SubDivEdgeWrapper"); set => throw new System.NotImplementedException("SubDivEdgeWrapper::RGB::set Not implemented for SubDivEdgeWrapper"); }
    public virtual ICollection<IFin> Fins => throw new System.NotImplementedException("SubDivEdgeWrapper::Fins::get Not implemented for SubDivEdgeWrapper");
    public virtual IEdgeGeometry Geometry => throw new System.NotImplementedException("SubDivEdgeWrapper::Geometry::get Not implemented for SubDivEdgeWrapper");
    public virtual ICollection<ILoop> Loops => throw new System.NotImplementedException("SubDivEdgeWrapper::Loops::get Not implemented for SubDivEdgeWrapper");
    public virtual VertexType VertexType => VertexType.VertexOnEdge;
    public virtual EdgeType Type => EdgeType.Ellipse;
    /// <summary>
    /// Builds a new key on every read from m_edgeId and the SubD modeler tag. Two reads compare by
    /// id, not by instance.
    /// </summary>
    public virtual Key<IEdge> Key
    {
        get
        {
            return new Key<IEdge>(this.m_edgeId, ModelerImplementation.SubD);
        }
    }
    public virtual double ComputePrecision()
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::ComputePrecision Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool HasPrecision => false;
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ModelerBehavior modelerBehavior, ref Point3D extremePoint)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_TryGetExtremePoint Not implemented for SubDivEdgeWrapper");
    }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ref Point3D extremePoint)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IEdge_TryGetExtremePoint Not implemented for SubDivEdgeWrapper");
    }
    /// <summary>
    /// The ??= operator builds the curve once, with an identity transform, and reuses it
    /// afterwards. If the build returns null, the next read tries again.
    /// </summary>
    public virtual ICurve Curve { get => curve ??= CurveCreateTransformedCopy(Matrix.Identity); set => throw new System.NotImplementedException("SubDivEdgeWrapper::Curve::set Not implemented for SubDivEdgeWrapper"); }
    public virtual IList<ITrimmedCurve> SubCurves => OblaLio.Collections.EmptyList<ITrimmedCurve>.Default;
    /// <summary>
    /// Start and End must be SubDivVertexWrapper instances, or the cast throws
    /// InvalidCastException.
    /// </summary>
    public virtual Point3D StartPoint => ((SubDivVertexWrapper)Start).Position;
    public virtual Point3D EndPoint => ((SubDivVertexWrapper)End).Position;
    /// <summary>
    /// Fixed unit domain. Evaluate passes the parameter to EvalProportion, so 0.5 means halfway
    /// along this interval.
    /// </summary>
    public virtual Interval Interval => new Interval(0.0, 1.0);
    public virtual bool TryFindMaximumCurvature(ref double param)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IHasCurve_TryFindMaximumCurvature Not implemented for SubDivEdgeWrapper");
    }
    public virtual ICurveEvaluation Evaluate(double parameter)
    {
        return this.EvalProportion(parameter);
    }
    /// <summary>
    /// GetGeometry on this class always returns null, so this also returns null for every TCurve.
    /// </summary>
    public virtual TCurve GetCurve<TCurve>() where TCurve : class, ICurve
    {
        return this.GetGeometry<TCurve>();
    }
    /// <summary>
    /// Builds a fresh transformed copy on each call instead of using the cached curve field, so
    /// each projection pays for a curve build.
    /// </summary>
    public virtual ICurveEvaluation ProjectPoint(Point3D point)
    {
        Matrix m = Matrix.Identity;
        return CurveCreateTransformedCopy(m).ProjectPoint(point);
    }

    /// <summary>
    /// Bounds 0..1 match the Interval property.
    /// </summary>
    public virtual IParameterization Parameterization => new Parameterization(ParamForm.Arbitrary, ParamType.Circular, new Bounds<double?>(new double?(0.0), new double?(1.0)));
    public virtual Key<ITopology> get_ITopology_Key()
    {
        return new Key<ITopology>(this.m_edgeId, ModelerImplementation.SubD);
    }
    public virtual ITopologyExtreme GetExtreme(IFrame frame)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::ITopology_GetExtreme Not implemented for SubDivEdgeWrapper");
    }
    public virtual IModel Model => throw new System.NotImplementedException("SubDivEdgeWrapper::Model::get Not implemented for SubDivEdgeWrapper");
    /// <summary>
    /// A deleted body makes every one of its edges count as deleted. Otherwise the edge is deleted
    /// once the body can no longer resolve it to an index (-1).
    /// </summary>
    public virtual bool IsDeleted
    {
        get
        {
            SubDivBodyWrapper subDivBody = (SubDivBodyWrapper)m_subDivBody;
            if (subDivBody.IsDeleted)
                return true;
            
            return subDivBody.GetEdgeIdFromIEdge(this) == -1;
        }
    }
    public virtual IBody get_ITopology_Body()
    {
        return Body;
    }
    /// <summary>
    /// Only NominalID is stored. Other attribute types are ignored without an error.
    /// </summary>
    public virtual void SetAttribute(AttributeType type, string value)
    {
        if (type == AttributeType.NominalID)
        {
            m_NominalID = value;
        }
    }
    /// <summary>
    /// Returns null for every type other than NominalID, and also when no nominal id is set.
    /// </summary>
    public virtual string GetAttribute(AttributeType type)
    {
        return ((type == AttributeType.NominalID) ? this.m_NominalID : null);
    }
    /// <summary>
    /// Clears the nominal id whatever the traversal argument is.
    /// </summary>
    public virtual void RemoveAttributes(Traversal traversal)
    {
        this.m_NominalID = null;
    }
    public virtual TGeometry GetGeometry<TGeometry>() where TGeometry : class, IGeometry
    {
        return default(TGeometry);
    }
    public virtual GeometryComparison CompareGeometry(IHasGeometry other)
    {
        return GeometryComparison.NotEqual;
    }
    public virtual bool IsGeometry<TGeometry>() where TGeometry : class, IGeometry
    {
        return false;
    }
    public virtual bool ContainsPoint(Point3D point)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::ISpatial_ContainsPoint Not implemented for SubDivEdgeWrapper");
    }
    public virtual Point3D ISpatial_ProjectPoint(Point3D point)
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::ISpatial_ProjectPoint Not implemented for SubDivEdgeWrapper");
    }
    public virtual string DebugToString()
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IDebugPrint_DebugToString Not implemented for SubDivEdgeWrapper");
    }
    public virtual void DebugWrite()
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IDebugPrint_DebugWrite Not implemented for SubDivEdgeWrapper");
    }
    /// <summary>
    /// Exposes the owning body given at construction, or null for the parameterless constructor.
    /// </summary>
    public virtual IBodyWithEdges Body
    {
        get
        {
            return m_subDivBody;
        }
    }

    protected virtual IGeometry get_IBoundedGeometry_Geometry()
    {
        throw new System.NotImplementedException("SubDivEdgeWrapper::IBoundedGeometry_Geometry::get Not implemented for SubDivEdgeWrapper");
    }
}
internal partial class SubDivVertexWrapper : ISubDivVertex
{
    /// <summary>
    /// Starts with the position flag cleared, then registers the new vertex in tagToIVertex under a
    /// fresh key. A duplicate key makes Dictionary.Add throw.
    /// </summary>
    public SubDivVertexWrapper(ISubDivBody subDivBody)
    {
        isPositionUpToDate = false;
        this.m_subDivBody = subDivBody;
        var sub = SubDivUndoable.Instance;
        m_vertexId = (int)SubDivUndoable.GetNextKey();
        lock (tagToIVertex)
        {
            tagToIVertex.Add(m_vertexId, this);
        }
    }
    public SubDivVertexWrapper()
    {
        isPositionUpToDate = false;
        this.m_subDivBody = null;
        var sub = SubDivUndoable.Instance;
        m_vertexId = (int)SubDivUndoable.GetNextKey();
        lock (tagToIVertex)
        {
            tagToIVertex.Add(m_vertexId, this);
        }
    }

    internal int m_vertexId;
    /// <summary>
    /// Shared by all vertex wrappers. Access locks on the dictionary itself, as the edge map does.
    /// </summary>
    internal static Dictionary<int, IVertex> tagToIVertex = new Dictionary<int, IVertex>();
    /// <summary>
    /// Returns null for an unknown key.
    /// </summary>
    public static IVertex GetIVertexFromTag(int key)
    {
        IVertex retVal = null;
        lock (tagToIVertex) SubDivVertexWrapper.tagToIVertex.TryGetValue(key, out retVal);
        return retVal;
    }

    internal ISubDivBody m_subDivBody;
    /// <summary>
    /// Holds a limit position together with isPositionUpToDate, the flag that says whether this
    /// value is current.
    /// </summary>
    internal Point3D limitPosition;
    internal bool isPositionUpToDate;
    /// <summary>
    /// Clears only the flag. limitPosition keeps its old value until it is recomputed elsewhere.
    /// </summary>
    public void InvalidateVertexPos()
    {
        isPositionUpToDate = false;
    }

    public virtual IVertexGeometry Geometry => throw new System.NotImplementedException("SubDivVertexWrapper::Geometry::get Not implemented for SubDivVertexWrapper");
    /// <summary>
    /// Reads 0, and the setter discards any assigned value.
    /// </summary>
    public virtual double Precision { get => 0; set { } }
    public virtual bool HasPrecision => false;
    public virtual IBodyWithVertices get_IBodyWithVertices_Body()
    {
        return this.m_subDivBody;
    }
    public virtual double ComputePrecision()
    {
        return 0;
    }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ModelerBehavior modelerBehavior, ref Point3D extremePoint)
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::IVertex_TryGetExtremePoint Not implemented for SubDivVertexWrapper");
    }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ref Point3D extremePoint)
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::IVertex_TryGetExtremePoint Not implemented for SubDivVertexWrapper");
    }
    public virtual Key<IVertex> get_IVertex_Key()
    {
        return new Key<IVertex>(this.m_vertexId, ModelerImplementation.SubD);
    }
    public virtual string DebugToString()
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::IDebugPrint_DebugToString Not implemented for SubDivVertexWrapper");
    }
    public virtual void DebugWrite()
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::IDebugPrint_DebugWrite Not implemented for SubDivVertexWrapper");
    }
    public virtual Box GetBoundingBox(Matrix trans)
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::IBoundedSpatial_GetBoundingBox Not implemented for SubDivVertexWrapper");
    }
    public virtual bool ContainsPoint(Point3D point)
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::ISpatial_ContainsPoint Not implemented for SubDivVertexWrapper");
    }
    public virtual Point3D ProjectPoint(Point3D point)
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::ISpatial_ProjectPoint Not implemented for SubDivVertexWrapper");
    }
    public virtual IBody Body => throw new System.NotImplementedException("SubDivVertexWrapper::ITopology_Body::get Not implemented for SubDivVertexWrapper");
    public virtual ITopologyExtreme GetExtreme(IFrame frame)
    {
        throw new System.NotImplementedException("SubDivVertexWrapper::ITopology_GetExtreme Not implemented for SubDivVertexWrapper");
    }
    public virtual IModel Model => throw new System.NotImplementedException("SubDivVertexWrapper::Model::get Not implemented for SubDivVertexWrapper");
    /// <summary>
    /// Unlike the edge version, this checks only whether the body can resolve this vertex to an
    /// index. It does not check the body's own IsDeleted. A null body throws.
    /// </summary>
    public virtual bool IsDeleted
    {
        get
        {
            SubDivBodyWrapper subDivBodyWrapper = (SubDivBodyWrapper)m_subDivBody;
            return subDivBodyWrapper.GetVertexIdFromIVertex(this) == -1;
        }
    }
    /// <summary>
    /// Uses the same m_vertexId as get_IVertex_Key, so both keys identify the same vertex.
    /// </summary>
    public virtual Key<ITopology> Key
    {
        get
        {
            return new Key<ITopology>(this.m_vertexId, ModelerImplementation.SubD);
        }
    }
}

/// <summary>
/// Holds two edges as an EdgePair, in the order given, together with the tolerance to use when
/// sewing them. Both fields are public and can be replaced after construction.
/// </summary>
internal class SewHandleEdgePair : ISewHandleEdgePair
{
    public SewHandleEdgePair(IEdge e1, IEdge e2, double tol)
    {
        _tolerance = tol;
        _edgePair = new EdgePair(e1, e2);
    }
    public virtual IEdgePair GetEdgePair()
    {
        return _edgePair;
    }
    public virtual double GetTolerance()
    {
        return _tolerance;
    }
    public IEdgePair _edgePair;
    public double _tolerance;
}
