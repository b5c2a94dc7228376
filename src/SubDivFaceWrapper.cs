/*
 * Adapts one face of a subdivision body to the modeler's face, surface and topology interfaces.
 * Each instance takes a fresh integer id from SubDivUndoable.GetNextKey when built and registers
 * itself in the static tagToIFace registry, so GetIFaceFromTag can map that id back to the object.
 * Topology queries (IsDeleted, GetCommonEdges, IsAdjacent, IsDisjoint) go through the owning body
 * cast to SubDivBodyWrapper, comparing the ids that body assigns to faces and edges. Point
 * evaluation goes through EvalProportion over the unit parameter square that BoxUV reports. Many
 * classification members return fixed answers, and the nominal id is the only attribute stored.
 */
using OblaLio;
using OblaLio.Collections;
using OblaLio.Geometry;
using OblaLio.Modeler;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Line = OblaLio.Geometry.Line;
using Matrix = OblaLio.Geometry.Matrix;


public partial class SubDivFaceWrapper : ISubDivFace
{
  /// <summary>
  /// Id drawn from SubDivUndoable.GetNextKey and narrowed to int; it is the registry key and the id
  /// inside both Key and ITopology_Key, so all three stay in step.
  /// </summary>
  internal int m_faceId;

  /// <summary>
  /// Owning body; null when the parameterless constructor is used, in which case Body also returns
  /// null. IsDeleted and GetCommonEdges cast it to SubDivBodyWrapper to ask for face and edge ids.
  /// </summary>
  internal ISubDivBody m_subDivBody;

  /// <summary>
  /// Registry shared by every face in the process, keyed by m_faceId, so a tag can be mapped back
  /// to its face object. Add throws on a duplicate key, which relies on SubDivUndoable.GetNextKey
  /// never repeating a key. Readers and writers lock on the dictionary itself.
  /// </summary>
  internal static Dictionary<int, IFace> tagToIFace = new Dictionary<int, IFace>();

  /// <summary>
  /// Stored exactly as passed to SetBoundingBox; no member here computes or reads it.
  /// </summary>
  internal Box m_Box;

  /// <summary>
  /// The one attribute a face keeps: written by SetNominalID and SetAttribute(NominalID), read by
  /// GetAttribute, and set back to null by RemoveAttributes.
  /// </summary>
  internal string m_NominalID;

  /// <summary>
  /// Starts false in both constructors; only the IsHole setter changes it.
  /// </summary>
  internal bool m_isHole;

  /// <summary>
  /// The id is drawn and the face registered before the constructor returns, so GetIFaceFromTag can
  /// find the face as soon as it exists.
  /// </summary>
  public SubDivFaceWrapper(ISubDivBody subDivBody)
  {
    m_faceId = (int)SubDivUndoable.GetNextKey();
    m_subDivBody = subDivBody;
    m_isHole = false;

    // Locks on the shared dictionary so concurrent constructors and lookups do not touch it at the
    // same time.
    lock (tagToIFace)
    {
      tagToIFace.Add(m_faceId, this);
    }
  }

  /// <summary>
  /// Builds a face with no owning body; it is still given an id and registered, exactly like the
  /// other constructor.
  /// </summary>
  public SubDivFaceWrapper()
  {
    m_faceId = (int)SubDivUndoable.GetNextKey();
    m_subDivBody = null;

    lock (tagToIFace)
    {
      tagToIFace.Add(m_faceId, this);
    }
  }

  public void SetNominalID(String nominalId)
  {
    m_NominalID = nominalId;
  }

  public virtual bool IsHole
  {
    get { return m_isHole; }
    set { m_isHole = value; }
  }

  /// <summary>
  /// Returns null when no face was registered under key, because TryGetValue leaves mFace at its
  /// default on a miss.
  /// </summary>
  public static IFace GetIFaceFromTag(int key)
  {
    IFace mFace = null;
    lock (tagToIFace) tagToIFace.TryGetValue(key, out mFace);
    return mFace;
  }

  /// <summary>
  /// Replaces any earlier box; the value is kept as given.
  /// </summary>
  public void SetBoundingBox(Box inBox)
  {
    m_Box = inBox;
  }

  // ISubDivFace

  // IShape
  #region IShape Members

  public virtual IBodyWithFaces Body
  {
    // Hands back the same body object passed to the constructor, or null for a face built without
    // one.
    get { return m_subDivBody; }
  }

  /// <summary>
  /// True when the owning body is deleted, or when the body no longer maps this face to an id.
  /// </summary>
  public virtual bool IsDeleted
  {
    get
    {
      var subDivBody = (m_subDivBody as SubDivBodyWrapper);
      if (((m_subDivBody as SubDivBodyWrapper).IsDeleted))
        return true;
      // GetFaceIdFromIFace returning -1 means the body has no id for this face, and that is
      // treated as deleted; any other id means the face is still live.
      return (subDivBody.GetFaceIdFromIFace(this) == -1) ? true : false;
    }
  }

  #endregion

  // ISpatial

  #region ISpatial Members

  public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ModelerBehavior modelerBehavior, ref Point3D extremePoint)
  {
    return false;
  }

  public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ref Point3D extremePoint)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_TryGetExtremePoint" + " Not implemented for SubDivFaceWrapper.");
  }

  #endregion

  // IITrimmedSurface

  #region IITrimmedSurface Members

  public virtual SurfaceType SurfaceType
  {
    // Identifies the surface kind as SubDiv for callers that branch on surface type.
    get { return SurfaceType.SubDiv; }
  }

  public virtual int Priority
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::Priority::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  /// <summary>
  /// This member and the four flags after it report false on every call, so callers never route
  /// this face through NURBS, rotational, offset, ruled or analytic handling.
  /// </summary>
  public virtual bool IsNurbs
  {
    get { return false; }
  }

  public virtual bool IsRotational
  {
    get { return false; }
  }

  public virtual bool IsOffset
  {
    get { return false; }
  }

  public virtual bool IsRuledSurface
  {
    get { return false; }
  }

  public virtual bool IsAnalytic
  {
    get { return false; }
  }

  public virtual UV<bool> IsRuled
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::IsRuled::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual UorV IsDevelopable
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::IsDevelopable::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  /// <summary>
  /// Always false, so the face normal is taken as the surface normal with no flip.
  /// </summary>
  public virtual bool IsReversed
  {
    get { return false; }
  }

  public virtual double Transparency
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::Transparency::get" + " Not implemented for SubDivFaceWrapper."); }
    set { throw new NotImplementedException("SubDivFaceWrapper::Transparency::set" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual int RGB
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::RGB::get" + " Not implemented for SubDivFaceWrapper."); }
    set { throw new NotImplementedException("SubDivFaceWrapper::RGB::set" + " Not implemented for SubDivFaceWrapper."); }
  }

  /// <summary>
  /// Each call builds a new list holding exactly one SubDivLoopWrapper bound to this body and face,
  /// so the face always exposes one loop, and repeated calls return distinct wrapper objects.
  /// </summary>
  public virtual ICollection<ILoop> Loops
  {
    get
    {
      List<ILoop> loops;

      var subLoopWrapper = new SubDivLoopWrapper(this.m_subDivBody, this);
      loops = new List<ILoop>();
      loops.Add(subLoopWrapper);
      return loops;
    }
  }

  /// <summary>
  /// Built from m_faceId with the SubD implementation tag, so the key is the same on every call.
  /// It has the same id as ITopology_Key.
  /// </summary>
  public virtual Key<IFace> Key
  {
    get { return new Key<IFace>(m_faceId, ModelerImplementation.SubD); }
  }

  /// <summary>
  /// Wraps the Surface property in a new FaceGeometry on every call, passing false as the third
  /// argument.
  /// </summary>
  public virtual IFaceGeometry Geometry
  {
    get
    {
      return new FaceGeometry(this, Surface, false);
    }
  }

  public virtual void CheckVentFace()
  {
    throw new NotImplementedException("SubDivFaceWrapper::CheckVentFace" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool IsVentFace()
  {
    throw new NotImplementedException("SubDivFaceWrapper::IsVentFace" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool HasOverlap(Matrix transform, IFace otherface)
  {
    throw new NotImplementedException("SubDivFaceWrapper::HasOverlap" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Reading always gives false. The MarshalAs(U1) attributes marshal the bool as a single byte
  /// across interop.
  /// </summary>
  public virtual bool NativeFillet
  {
    [return: MarshalAs(UnmanagedType.U1)]
    get
    {
      return false;
    }
    [param: MarshalAs(UnmanagedType.U1)]
    set
    {
      throw new NotImplementedException("SubDivFaceWrapper::NativeFillet::set" + " Not implemented for SubDivFaceWrapper.");
    }
  }

  public virtual bool ContainsCurve(ITrimmedCurve curve, bool partialOk)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_ContainsCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Matches edges by the integer ids the owning body assigns, not by object identity, so two
  /// wrapper objects for the same body edge count as shared.
  /// </summary>
  public virtual ICollection<IEdge> GetCommonEdges(IFace anotherFace)
  {

    var subDivBody = (this.m_subDivBody as SubDivBodyWrapper);
    var face1Id = subDivBody.GetFaceIdFromIFace(this);
    var face2Id = subDivBody.GetFaceIdFromIFace(anotherFace);
    // A hash set gives constant-time membership tests for the loop below. Example: other face edge
    // ids {5, 9} and this face edge ids {3, 4, 5} return only the edge with id 5.
    System.Collections.Generic.HashSet<int> anotherFaceEdgeList = new System.Collections.Generic.HashSet<int>();

    foreach (var otherEdge in anotherFace.Edges)
    {
      anotherFaceEdgeList.Add(subDivBody.GetEdgeIdFromIEdge(otherEdge));
    }

    // The result keeps the order of this face's Edges, not the order in anotherFace.
    IList<IEdge> commonEdges = new System.Collections.Generic.List<IEdge>();
    foreach (var edge in this.Edges)
    {
      if (anotherFaceEdgeList.Contains(subDivBody.GetEdgeIdFromIEdge(edge)))
      {
        commonEdges.Add(edge);
      }
    }
    return commonEdges;
  }

  /// <summary>
  /// Adjacent exactly when at least one edge id is shared; IsDisjoint below is its exact
  /// complement, and each call recomputes the shared edges.
  /// </summary>
  public virtual bool IsAdjacent(IFace otherFace)
  {
    return GetCommonEdges(otherFace).Count > 0;
  }

  public virtual bool IsDisjoint(IFace otherFace)
  {

    return GetCommonEdges(otherFace).Count == 0;
  }

  public virtual ILoop GetAdjacentLoop(IEdge edge)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetAdjacentLoop" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Collects the edges that have no face on the other side, as reported by GetAdjacentFace
  /// returning null. On a closed body the result is empty.
  /// </summary>
  public virtual ICollection<IEdge> GetLaminarEdges()
  {

    IList<IEdge> laminarEdges = new List<IEdge>();

    foreach (var edge in Edges)
    {
      var adjacentFace = GetAdjacentFace(edge);
      if (adjacentFace == null)
      {
        laminarEdges.Add(edge);
      }
    }

    return laminarEdges;
  }

  public virtual Point3D GetCenterOfMass(ref IList<Pair<double, Direction>> principalMomentsAndAxes)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetCenterOfMass" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Takes the surface point at the middle of the unit parameter square, proportion (0.5, 0.5), not
  /// an integrated centroid; the overload with principal moments is not served this way.
  /// </summary>
  public virtual Point3D GetCenterOfMass()
  {
    return EvalProportion(0.5, 0.5).Point;
  }

  public virtual ITrimmedCurve SweepPath
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::SweepPath::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual ITrimmedCurve SweepProfile
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::SweepProfile::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual ITrimmedCurve GetUParamCurve(double v)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_GetUParamCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual ITrimmedCurve GetVParamCurve(double u)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_GetVParamCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool TryGetThreePointsOnCylinderEdge(IEdge cylinderEdge, ref Point3D startPoint, ref Point3D midPoint, ref Point3D endPoint, ref bool isClosed)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_TryGetThreePointsOnCylinderEdge" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool IsSliverFace(double tolerance)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_IsSliverFace" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool GetSingularVertexFilletSupports(Point3D midPoint, ref IFace left, ref IFace right)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetSingularVertexFilletSupports" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual IFace GetSupportFaceForTransition(ICollection<IFace> filletNeighbors)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetSupportFaceForTransition" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual Containment GetContainment(Point3D pt)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetContainment" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual NurbsSurfaceData GetNurbsData(bool needClamped)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetNurbsData" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual GeometryRepairStatus Repair(double tol, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::Repair" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool ExtractIsoParamCurve(UorV dir, double param, out IList<ITrimmedCurve> isoCurves)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_ExtractIsoParamCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual SurfaceHelper.uvGridRes GetUVgridCurve(UorV transversalGridDir, out IList<double> curvatures, out ITrimmedCurve gridTCurve)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetUVgridCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool Split(Point3D point, bool u_dir, ITracker tracker, bool ignoreSlivers)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_Split" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool Split(Point3D point, bool u_dir, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_Split" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Reports success without changing anything.
  /// </summary>
  public virtual bool TrimSurfaceToFace()
  {
    return true;
  }

  public virtual void AddKnot(ParamUV param, UorV uOrV, int multiplicity, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_AddKnot" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual ISolidBody ConvertToSpline()
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_ConvertToSpline" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Returns false, telling callers that no conversion happened and the face is unchanged.
  /// </summary>
  public virtual bool ConvertToSplineInPlace(ITracker tracker)
  {
    return false;
  }

  public virtual bool RemoveInternalLoop(ILoop loop, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::RemoveInternalLoop" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool RemoveInternalLoops(ICollection<ILoop> loops, ITracker tracker, ICollection<ILoop> errorLoops)
  {
    throw new NotImplementedException("SubDivFaceWrapper::RemoveInternalLoops" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Always reports zero faults with the message "No Fault", so fault scans pass over this face.
  /// </summary>
  public virtual int CheckFaults(ref string faultsMessage)
  {
    faultsMessage = "No Fault";
    return 0;
  }

  /// <summary>
  /// Returns false for any surface, so the face is never replaced.
  /// </summary>
  public virtual bool Simplify(ISurface surface)
  {
    return false;
  }

  public virtual Point3D[] CreatePointGrid(int numU, int numV)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_CreatePointGrid" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool TryOptimizeEdgesVerticesPrecision(ICollection<IEdgeGeometry> edgeGeometries, ICollection<IVertexGeometry> vertexGeometries, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_TryOptimizeEdgesVerticesPrecision" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Reports a precision of 0.0 for edges and vertices.
  /// </summary>
  public virtual double GetEdgesVerticesPrecision()
  {
    return 0.0;
  }

  public virtual void JournalArea(string journalName)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_JournalArea" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool ImprintConnectedCurves(ICollection<ITrimmedCurve> curves, double precision, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_ImprintConnectedCurves" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool ImprintCurve(ITrimmedCurve curve, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_ImprintCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual ICollection<ITrimmedCurve> ProjectCurveToSurface(ITrimmedCurve trimmedCurve, ITracker tracker)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_ProjectCurveToSurface" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual ICollection<ITrimmedCurve> GetSilhouetteEdges(Direction viewDirection)
  {
    throw new NotImplementedException("SubDivFaceWrapper::IFace_GetSilhouetteEdges" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool OneAdjacentFace()
  {
    throw new NotImplementedException("SubDivFaceWrapper::OneAdjacentFace" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Reading always reports the face as a non-fillet, so fillet-specific handling skips it.
  /// </summary>
  public virtual IFilletInfo FilletInfo
  {
    get
    {
      return OblaLio.Modeler.FilletInfo.NonFillet;
    }
    set
    {
      throw new NotImplementedException("SubDivFaceWrapper::FilletInfo::set" + " Not implemented for SubDivFaceWrapper.");
    }
  }


  #endregion

  // IISpatial

  #region IISpatial Members

  public virtual Point3D ProjectPoint(Point3D point)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ISpatial_ProjectPoint" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Returns false for every point, so point containment never succeeds on this face.
  /// </summary>
  public virtual bool ContainsPoint(Point3D point)
  {
    return false;

  }


  #endregion

  // IITrimmedSurface

  #region IITrimmedSurface Members

  public virtual ISurfaceEvaluation ITrimmedSurface_ProjectPoint(Point3D point)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_ProjectPoint" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// An explicit interface member cannot be virtual, so it forwards to the public virtual method;
  /// that way an override in a derived class also takes effect when called through ITrimmedSurface.
  /// </summary>
  ISurfaceEvaluation ITrimmedSurface.ProjectPoint(Point3D point)
  {
    return ITrimmedSurface_ProjectPoint(point);
  }

  /// <summary>
  /// The parameter domain is the unit square in both U and V, matching Evaluate, which hands U and
  /// V straight to EvalProportion as proportions.
  /// </summary>
  public virtual BoxUV BoxUV
  {
    get
    {
      return new BoxUV(new Interval(0.0, 1.0), new Interval(0.0, 1.0));
    }
  }

  public virtual IParameterization ParameterizationU
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::ParameterizationU::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual IParameterization ParameterizationV
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::ParameterizationV::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual UV<IParameterization> Parameterization
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::Parameterization::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual ICollection<double> DiscontinuitiesU
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::DiscontinuitiesU::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual ICollection<double> DiscontinuitiesV
  {
    get { throw new NotImplementedException("SubDivFaceWrapper::DiscontinuitiesV::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  public virtual ICollection<ISurfaceCurveIntPoint> IntersectCurve(ITrimmedCurve curve)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_IntersectCurve" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual ICollection<ISurfaceCurveIntPoint> IntersectCurves(IList<ITrimmedCurve> curves)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_IntersectCurves" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual ISurfaceSurfaceIntersection IntersectSurface(ISurface surface)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_IntersectSurface" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool TightenPCurves(double tol)
  {
    throw new NotImplementedException("SubDivFaceWrapper::TightenPCurves" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// U and V are read as proportions of the face in [0, 1] per BoxUV. Example: (0.5, 0.5) gives the
  /// same point as GetCenterOfMass.
  /// </summary>
  public virtual ISurfaceEvaluation Evaluate(ParamUV param)
  {
    return EvalProportion(param.U, param.V);
  }

  public virtual ISurface SurfaceCreateTransformedCopy(Matrix trans)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_SurfaceCreateTransformedCopy" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual void GetUVKnots(ref IList<double> uKnots, ref IList<double> vKnots)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_GetUVKnots" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual bool ContainsParam(ParamUV param)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITrimmedSurface_ContainsParam" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Delegates to GetGeometry, which returns null for any type here, so GetSurface also returns
  /// null.
  /// </summary>
  public virtual TSurface GetSurface<TSurface>() where TSurface : class, ISurface
  {
    return this.GetGeometry<TSurface>();
  }

  #endregion


  // IDebugPrint

  #region IDebugPrint Members

  public virtual string DebugToString()
  {
    throw new NotImplementedException("SubDivFaceWrapper::IDebugPrint_DebugToString" + " Not implemented for SubDivFaceWrapper.");
  }

  public virtual void DebugWrite()
  {
    throw new NotImplementedException("SubDivFaceWrapper::IDebugPrint_DebugWrite" + " Not implemented for SubDivFaceWrapper.");
  }

  #endregion

  /// <summary>
  /// Returns the same object as Body, typed as IBody; MarshalAs(IUnknown) passes it as a COM
  /// IUnknown pointer across interop.
  /// </summary>
  public virtual IBody ITopology_Body
  {
    [return: MarshalAs(UnmanagedType.IUnknown)]
    get { return this.Body; }
  }

  /// <summary>
  /// Explicit implementation forwarding to the virtual property, so overrides of ITopology_Body
  /// also apply through ITopology.
  /// </summary>
  IBody ITopology.Body
  {
    get { return ITopology_Body; }
  }

  public virtual IModel Model
  {
    [return: MarshalAs(UnmanagedType.IUnknown)]
    get { throw new NotImplementedException("SubDivFaceWrapper::Model::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  /// <summary>
  /// Uses the same m_faceId and SubD tag as Key, so a face's IFace key and ITopology key always
  /// carry equal ids.
  /// </summary>
  public virtual Key<ITopology> ITopology_Key
  {
    [return: MarshalAs(UnmanagedType.Struct)]
    get { return new Key<ITopology>(m_faceId, ModelerImplementation.SubD); }
  }

  /// <summary>
  /// Explicit implementation forwarding to the virtual ITopology_Key, so an override applies
  /// through the interface too.
  /// </summary>
  Key<ITopology> ITopology.Key
  {
    get { return ITopology_Key; }
  }

  public virtual ITopologyExtreme GetExtreme(IFrame frame)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ITopology_GetExtreme" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// With the class constraint, default(TGeometry) is null, so every requested geometry type
  /// returns null.
  /// </summary>
  public virtual TGeometry GetGeometry<TGeometry>() where TGeometry : class, IGeometry
  {
    return default(TGeometry);
  }

  /// <summary>
  /// Returns false for every geometry type, consistent with GetGeometry returning null.
  /// </summary>
  public virtual bool IsGeometry<TGeometry>() where TGeometry : class, IGeometry
  {
    return false;
  }

  public virtual ISurfaceMathEvaluation EvaluateMath(ParamUV param)
  {
    throw new NotImplementedException("SubDivFaceWrapper::ISurfaceBase_EvaluateMath" + " Not implemented for SubDivFaceWrapper.");
  }

  /// <summary>
  /// Reports Same for any other object, whatever it is.
  /// </summary>
  public virtual GeometryComparison CompareGeometry(IHasGeometry other)
  {
    return GeometryComparison.Same;
  }

  public virtual UV<Bounds<bool>> IsSingular
  {
    get
    {
      throw new NotImplementedException("SubDivFaceWrapper::IsSingular::get" + " Not implemented for SubDivFaceWrapper.");
    }
  }

  /// <summary>
  /// Only NominalID is stored; any other attribute type is ignored and nothing is recorded.
  /// </summary>
  public virtual void SetAttribute(AttributeType type, string value)
  {
    if (type == AttributeType.NominalID)
    {
      this.m_NominalID = value;
    }
  }

  /// <summary>
  /// Returns null for every type except NominalID, and also for NominalID while no value has been
  /// set.
  /// </summary>
  public virtual string GetAttribute(AttributeType type)
  {
    if (type == AttributeType.NominalID)
    {
      return this.m_NominalID;
    }
    else
    {
      return null;
    }
  }

  /// <summary>
  /// Clears the nominal id whatever traversal is passed, since this face holds no other attributes.
  /// </summary>
  public virtual void RemoveAttributes(Traversal traversal)
  {
    m_NominalID = null;
  }

  protected virtual IGeometry IBoundedGeometry_Geometry
  {
    [return: MarshalAs(UnmanagedType.IUnknown)]
    get { throw new NotImplementedException("SubDivFaceWrapper::IBoundedGeometry_Geometry::get" + " Not implemented for SubDivFaceWrapper."); }
  }

  /// <summary>
  /// Explicit implementation forwarding to the protected virtual getter, so a derived class can
  /// override what IBoundedGeometry.Geometry returns.
  /// </summary>
  IGeometry IBoundedGeometry.Geometry
  {
    get { return IBoundedGeometry_Geometry; }
  }
}
