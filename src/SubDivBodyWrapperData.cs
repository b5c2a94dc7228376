using System;
using System.Collections.Generic;
using OblaLio.Geometry;
using OblaLio.Modeler;

/// <summary>
/// Class for storing the subdivision data.
/// </summary>
/// <remarks>Use this class to extract or add additional control to
/// the calculation of the subdivision surface.</remarks>
public unsafe partial class SubDivBodyWrapperData : IDisposable
{
    /// <summary>
    /// Handle to the subdivision level.
    /// </summary>
    Subdivision* m_SubDiv;

    /// <summary>
    /// Store map for IFace to SubDivFace.
    /// </summary>
    Dictionary<IFace, int> m_iFaceToSubDivFace;

    /// <summary>
    /// Store map for SubDivFace to IFace.
    /// </summary>
    Dictionary<int, IFace> m_subDivFaceToIFace;

    /// <summary>
    /// Store map for IEdge to SubDivEdge.
    /// </summary>
    Dictionary<IEdge, int> m_iEdgeToSubDivEdge;

    /// <summary>
    /// Store map for SubDivEdge to IEdge.
    /// </summary>
    Dictionary<int, IEdge> m_subDivEdgeToIEdge;

    /// <summary>
    /// Store map for IVertex to SubDivVertex.
    /// </summary>
    Dictionary<IVertex, int> m_iVertexToSubDivVertex;

    /// <summary>
    /// Store map for SubDivVertex to IVertex.
    /// </summary>
    Dictionary<int, IVertex> m_subDivVertexToIVertex;

    /// <summary>
    /// Symmetry map.
    /// </summary>
    Dictionary<int, int> m_symmetryMap;

    /// <summary>
    /// Store the state of wrapper data.
    /// </summary>
    bool m_closed;

    /// <summary>
    /// Store the state of wrapper body.
    /// </summary>
    bool m_manifold;

    /// <summary>
    /// Stores nominal id of an entity.
    /// </summary>
	string NominalID = null;

    /// <summary>
    /// Symmetry plane.
    /// </summary>
    IPlane m_symmetryPlane;

    /// <summary>
    /// Handle to the BVH tree for a subdivision object.
    /// </summary>
    BVHWrapperSubD* m_BVHWrapperSubD;

    /// <summary>
    /// Copy constructor for the SubDivBodyWrapperData class.
    /// </summary>
    public SubDivBodyWrapperData(
        SubDivBodyWrapperData subDivBodyWrapperData)
    {
        m_closed = false;
        m_manifold = true;
        m_symmetryPlane = null;
        // The copy never shares the source's search tree. It has none until SetBVHPtr is called.
        m_BVHWrapperSubD = null;

        // The native mesh is cloned, but the dictionaries below are new containers holding the
        // same IFace, IEdge and IVertex references as the source.
        m_SubDiv = subDivBodyWrapperData.m_SubDiv->Clone();
        m_iFaceToSubDivFace =
            new Dictionary<IFace, int>(
                subDivBodyWrapperData.m_iFaceToSubDivFace);
        m_subDivFaceToIFace =
            new Dictionary<int, IFace>(
                subDivBodyWrapperData.m_subDivFaceToIFace);
        m_iEdgeToSubDivEdge =
            new Dictionary<IEdge, int>(
                subDivBodyWrapperData.m_iEdgeToSubDivEdge);
        m_subDivEdgeToIEdge =
            new Dictionary<int, IEdge>(
                subDivBodyWrapperData.m_subDivEdgeToIEdge);
        m_iVertexToSubDivVertex =
            new Dictionary<IVertex, int>(
                subDivBodyWrapperData.m_iVertexToSubDivVertex);
        m_subDivVertexToIVertex =
            new Dictionary<int, IVertex>(
                subDivBodyWrapperData.m_subDivVertexToIVertex);

        m_closed = subDivBodyWrapperData.m_closed;
        m_manifold = subDivBodyWrapperData.m_manifold;

        m_symmetryPlane =
            subDivBodyWrapperData.m_symmetryPlane == null ?
                null :
                    new Plane(subDivBodyWrapperData.m_symmetryPlane);
        m_symmetryMap =
            subDivBodyWrapperData.m_symmetryMap == null ?
                null :
                    new Dictionary<int, int>(
                        subDivBodyWrapperData.m_symmetryMap);
    }

    /// <summary>
    /// Constuctor for initializing the SubDivBodyWrapperData class.
    /// </summary>
    public SubDivBodyWrapperData(
        Subdivision* subDiv,
        Dictionary<IFace, int> iFaceToSubDivFace,
        Dictionary<int, IFace> subDivFaceToIFace,
        Dictionary<IEdge, int> iEdgeToSubDivEdge,
        Dictionary<int, IEdge> subDivEdgeToIEdge,
        Dictionary<IVertex, int> iVertexToSubDivVertex,
        Dictionary<int, IVertex> subDivVertexToIVertex,
        bool closed,
        bool manifold)
    {
        m_closed = false;
        m_manifold = true;
        m_symmetryPlane = null;
        m_BVHWrapperSubD = null;

        // The native mesh and all six dictionaries are held by reference, not copied, so later
        // changes by the caller show up here. The symmetry plane and map stay null until set.
        m_SubDiv = subDiv;
        m_iFaceToSubDivFace = iFaceToSubDivFace;
        m_subDivFaceToIFace = subDivFaceToIFace;
        m_iEdgeToSubDivEdge = iEdgeToSubDivEdge;
        m_subDivEdgeToIEdge = subDivEdgeToIEdge;
        m_iVertexToSubDivVertex = iVertexToSubDivVertex;
        m_subDivVertexToIVertex = subDivVertexToIVertex;
        m_closed = closed;
        m_manifold = manifold;
    }

    /// <summary>
    /// Calls the clearsubdiv method.
    /// </summary>
    void Destroy()
    {
        ClearSubDiv();
    }

    /// <summary>
    /// Clears the SubDivBodyWrapperData object.
    /// </summary>
    void ClearSubDiv()
    {
        if (null != m_SubDiv)
        {
            m_SubDiv->OnDestroy();
            m_SubDiv = null;
        }

        if (null != m_BVHWrapperSubD)
        {
            var bvhWrapperSubD = m_BVHWrapperSubD;
            bvhWrapperSubD->OnDestroy();
            delete(bvhWrapperSubD);
            m_BVHWrapperSubD = null;
        }
    }

    /// <summary>
    /// Returns pointer to the BVHWrapperSubD object.
    /// </summary>
    public BVHWrapperSubD* BVHPtr()
    {
        return m_BVHWrapperSubD;
    }

    /// <summary>
    /// Sets pointer to the BVHWrapperSubD object.
    /// </summary>
    public void SetBVHPtr(BVHWrapperSubD * bVHWrapperSubD)
    {
        // Whatever tree is set here is destroyed and deleted by ClearSubDiv when this object is
        // disposed.
        m_BVHWrapperSubD = bVHWrapperSubD;
    }

    /// <summary>
    /// Pointer to a subdivision object.
    /// </summary>
    public Subdivision* SubDiv()
    {
        return m_SubDiv;
    }

    /// <summary>
    /// Returns the IEdge for an id.
    /// </summary>
    public IEdge GetIEdgeFromEdgeId(
        int edgeId)
    {
        IEdge edge = null;
        if (m_subDivEdgeToIEdge.TryGetValue(edgeId, out edge))
        {
            return edge;
        }

        return null;
    }

    /// <summary>
    /// Returns the SubDivEdge id for an IEdge.
    /// </summary>
    public int GetEdgeIdFromIEdge(
        IEdge edge)
    {
        int edgeId = -1;
        // -1 means the edge is not mapped. A null key makes TryGetValue throw
        // ArgumentNullException.
        return m_iEdgeToSubDivEdge.TryGetValue(edge, out edgeId) ?
            edgeId : -1;       
    }

    /// <summary>
    /// Returns the IFace for a given id.
    /// </summary>
    public IFace GetIFaceFromFaceId(
        int faceId)
    {
        IFace face = null;
        if (m_subDivFaceToIFace.TryGetValue(faceId, out face))
        {
            return face;
        }

        return null;
    }

    /// <summary>
    /// Returns the SubDivFace id for an IFace.
    /// </summary>
    public int GetFaceIdFromIFace(
        IFace face)
    {
        int faceId = -1;
        // -1 means the face is not mapped. A null key throws ArgumentNullException.
        return m_iFaceToSubDivFace.TryGetValue(face, out faceId) ?
            faceId : -1;
    }

    /// <summary>
    /// Removes an IFace from the dictionary.
    /// </summary>
    public void RemoveIFace(
        IFace faceToDelete)
    {
        // Only the forward map is changed. The caller must also call RemoveFaceId to keep both
        // directions consistent.
        m_iFaceToSubDivFace.Remove(faceToDelete);
    }

    /// <summary>
    /// Removes the SubDivFace id from the dictionary.
    /// </summary>
    public void RemoveFaceId(
        int i)
    {
        m_subDivFaceToIFace.Remove(i);
    }

    /// <summary>
    /// Removes an IEdge from the dictionary.
    /// </summary>
    public void RemoveIEdge(
        IEdge edgeToDelete)
    {
        // Only the forward map is changed. The caller must also call RemoveEdgeId to keep both
        // directions consistent.
        m_iEdgeToSubDivEdge.Remove(edgeToDelete);
    }

    /// <summary>
    /// Removes the SubDivEdge id from the dictionary.
    /// </summary>
    public void RemoveEdgeId(
        int i)
    {
        m_subDivEdgeToIEdge.Remove(i);
    }

    /// <summary>
    /// Removes an IVertex from a dictionary.
    /// </summary>
    public void RemoveIVertex(
        IVertex vertexToDelete)
    {
        // Only the forward map is changed. The caller must also call RemoveVertexId to keep both
        // directions consistent.
        m_iVertexToSubDivVertex.Remove(vertexToDelete);
    }

    /// <summary>
    /// Removes a SubDivVertex id from a dictionary.
    /// </summary>
    public void RemoveVertexId(
        int i)
    {
        m_subDivVertexToIVertex.Remove(i);
    }

    /// <summary>
    /// Returns an IVertex from a given id.
    /// </summary>
    public IVertex GetIVertexFromVertexId(
        int vertexId)
    {
        IVertex vertex = null;
        if (m_subDivVertexToIVertex.TryGetValue(vertexId, out vertex))
        {
            return vertex;
        }

        return null;
    }

    /// <summary>
    /// Returns the SubDivVertex id for a given IVertex.
    /// </summary>
    public int GetVertexIdFromIVertex(
        IVertex vertex)
    {
        int vertexId = -1;
        // -1 means the vertex is not mapped. A null key throws ArgumentNullException.
        return m_iVertexToSubDivVertex.TryGetValue(vertex, out vertexId) ?
            vertexId : -1;
    }

    /// <summary>
    /// Adds an (IVertex, VertexId) Pair to the dictionaries.
    /// </summary>
    public void AddItem(
        IVertex vertex,
        int vertexIndex)
    {
        // Both directions are filled. A duplicate key in either map throws. If the second Add
        // throws, the first entry is already in place.
        m_iVertexToSubDivVertex.Add(vertex, vertexIndex);
        m_subDivVertexToIVertex.Add(vertexIndex, vertex);
    }

    /// <summary>
    /// Adds an (IEdge, EdgeId) Pair to the dictionaries
    /// </summary>
    public void AddItem(
        IEdge edge,
        int edgeIndex)
    {
        m_iEdgeToSubDivEdge.Add(edge, edgeIndex);
        m_subDivEdgeToIEdge.Add(edgeIndex, edge);
    }

    /// <summary>
    /// Adds an (IFace, FaceId) Pair to the dictionaries
    /// </summary>
    public void AddItem(
        IFace face,
        int faceIndex)
    {
        m_iFaceToSubDivFace.Add(face, faceIndex);
        m_subDivFaceToIFace.Add(faceIndex, face);
    }

    /// <summary>
    /// Clear the dictionaries.
    /// </summary>
    public void ClearDictionaries()
    {
        // Only the entity maps are cleared. The native mesh, the search tree and the symmetry map
        // keep their contents.
        m_iFaceToSubDivFace.Clear();
        m_subDivFaceToIFace.Clear();
        m_iEdgeToSubDivEdge.Clear();
        m_subDivEdgeToIEdge.Clear();
        m_iVertexToSubDivVertex.Clear();
        m_subDivVertexToIVertex.Clear();
    }

    /// <summary>
    /// Returns collection of faces.
    /// </summary>
    public ICollection<IFace> Faces()
    {
        var faces = new List<IFace>();
        // Every face id from 0 to NumFaces - 1 must be present in the reverse map, or the indexer
        // throws KeyNotFoundException. The list follows native index order.
        var numFaces = m_SubDiv->NumFaces();

        for (var i = 0; i < numFaces; ++i)
        {
            faces.Add(m_subDivFaceToIFace[i]);
        }

        return faces;
    }

    /// <summary>
    /// Returns collection of edges.
    /// </summary>
    public ICollection<IEdge> Edges()
    {
        var edges = new List<IEdge>();
        // Every edge id from 0 to NumEdges - 1 must be present in the reverse map, or the indexer
        // throws.
        var numEdges = m_SubDiv->NumEdges();

        for (var i = 0; i < numEdges; ++i)
        {
            edges.Add(m_subDivEdgeToIEdge[i]);
        }

        return edges;
    }

    /// <summary>
    /// Returns collection of vertices.
    /// </summary>
    public ICollection<IVertex> Vertices()
    {
        var vertices = new List<IVertex>();
        // Every vertex id from 0 to NumVertices - 1 must be present in the reverse map, or the
        // indexer throws.
        var numVertices = m_SubDiv->NumVertices();

        for (var i = 0; i < numVertices; ++i)
        {
            vertices.Add(m_subDivVertexToIVertex[i]);
        }

        return vertices;
    }

    /// <summary>
    /// Is the subdivision level (surface) considered Closed?
    /// </summary>
    public bool Closed()
    {
        return m_closed;
    }

    /// <summary>
    /// Updates the SubDivBodyWrapperData object
    /// after user deletes a face or an edge.
    /// </summary>
    public bool Update(
        ITracker tracker,
        int faceCountBefore,
        int edgeCountBefore,
        int vertexCountBefore,
        ISolidBody subDivBodyWrapper,
        ref SubDivBodyWrapperData subDivBodyWrapperDataPtr)
    {
        return Update(
            tracker,
            faceCountBefore,
            edgeCountBefore,
            vertexCountBefore,
            subDivBodyWrapper,
            ref subDivBodyWrapperDataPtr,
            true);
    }

    /// <summary>
    /// Gets the iFaceToSubDivFace dictionary.
    /// </summary>
    public Dictionary<IFace, int> FaceDic()
    {
        // This returns the live dictionary, so edits through it bypass the paired reverse map.
        return m_iFaceToSubDivFace;
    }

    /// <summary>
    /// Gets the iEdgeToSubDivEdge dictionary.
    /// </summary>
    public Dictionary<IEdge, int> EdgeDic()
    {
        return m_iEdgeToSubDivEdge;
    }

    /// <summary>
    /// Gets the iVertexToSubDivVertex dictionary.
    /// </summary>
    public Dictionary<IVertex, int> VertexDic()
    {
        return m_iVertexToSubDivVertex;
    }

    /// <summary>
    /// Gets the subDivFaceToIFace dictionary.
    /// </summary>
    public Dictionary<int, IFace> SubFaceDic()
    {
        return m_subDivFaceToIFace;
    }

    /// <summary>
    /// Gets the subDivEdgeToIEdge dictionary.
    /// </summary>
    public Dictionary<int, IEdge> SubEdgeDic()
    {
        return m_subDivEdgeToIEdge;
    }

    /// <summary>
    /// Gets the subDivVertexToIVertex dictionary.
    /// </summary>
    public Dictionary<int, IVertex> SubVertexDic()
    {
        return m_subDivVertexToIVertex;
    }

    /// <summary>
    /// Returns symmetry plane.
    /// </summary>
    public IPlane SymmetryPlane()
    {
        return m_symmetryPlane;
    }

    /// <summary>
    /// Sets the symmetry plane.
    /// </summary>
    public void SetSymmetryPlane(IPlane symmetryPlane)
    {
        // Setting a plane does not rebuild the partner map. FindSymmetricVertices must be run for
        // partners to exist.
        m_symmetryPlane = symmetryPlane;
    }

    /// <summary>
    /// Sets the symmetry vertices.
    /// </summary>
    public void SetSymmetryVertices(
        Dictionary<int, int> symmetryMap)
    {
        m_symmetryMap = symmetryMap;
    }

    /// <summary>
    /// Gets the partner vertex for a symmetry vertex.
    /// </summary>
    /// <param name="vertexId">Payload value at the vertex.</param>
    public int GetPartner(
        int vertexId)
    {
        int partner = -1;

        if (m_symmetryPlane != null)
        {
            // When a plane is set, m_symmetryMap must be non-null. The result is -1 when no plane
            // is set or the id has no partner.
            partner = m_symmetryMap.TryGetValue(vertexId, out partner) ?
                partner : -1;
        }

        return partner;
     }

    /// <summary>
    /// Find the vertices of the body that are to the left
    /// right of a Symmetry Plane.
    /// </summary>
    public bool FindSymmetricVertices(
        ICollection<IVertex> vertices)
    {
        if (m_symmetryPlane != null)
        {
            var distance = new Vector();
            // Grouping uses SymmetryComparer, so vertices whose keys it treats as equal share one
            // set.
            var symmetryVertices =
                new Dictionary<VertexWithSymmetryPlane, HashSet<IVertex>>(
                    new SymmetryComparer());
            var symmetryVerticesPoints = new HashSet<IVertex>();

            foreach (var vertex in vertices)
            {
                var currPos = vertex.Position;
                var origin = m_symmetryPlane.Origin;

                distance = currPos - origin;
                var d = Vector.Dot(distance, m_symmetryPlane.Direction);

                // Vertices within FitTolerance of the plane are skipped, so they never get a
                // partner. Example: origin (0,0,0), direction (1,0,0), vertex (2,5,1) gives d = 2
                // and is grouped, while vertex (0,5,1) gives d = 0 and is skipped.
                if (Math.Abs(d) > Accuracy.FitTolerance)
                {
                    symmetryVerticesPoints = null;
                    var symmetricVertex =
                        new VertexWithSymmetryPlane(
                            m_symmetryPlane, vertex);

                    if (!symmetryVertices.TryGetValue(
                        symmetricVertex, out symmetryVerticesPoints))
                    {
                        symmetryVerticesPoints =
                            new HashSet<IVertex>();

                        symmetryVertices.Add(
                            symmetricVertex, symmetryVerticesPoints);
                    }

                    symmetryVerticesPoints.Add(vertex);
                }
            }

            var symmetryMap = new Dictionary<int, int>();

            foreach (var sv in symmetryVertices.Values)
            {
                IVertex left = null;
                IVertex right = null;

                // The first vertex enumerated becomes left and the last becomes right. A group of
                // one yields no pair. A group of three or more pairs only its first and last
                // members.
                foreach (var v in sv)
                {
                    if (left == null)
                    {
                        left = v;
                    }
                    else
                    {
                        right = v;
                    }
                }

                if (left != null && right != null)
                {
                    int svId = -1;
                    int rightId =
                        m_iVertexToSubDivVertex.TryGetValue(right, out svId) ?
                            svId : -1;
                    int svId1 = -1;

                    int leftId =
                        m_iVertexToSubDivVertex.TryGetValue(left, out svId1) ?
                            svId1 : -1;

                    // Each pair is stored in both directions, so GetPartner works from either
                    // side. Add throws if an id is already a key.
                    symmetryMap.Add(leftId, rightId);

                    int svId2 = -1;

                    leftId = m_iVertexToSubDivVertex.TryGetValue(left, out svId2) ?
                            svId2 : -1;

                    int svId3 = -1;

                    rightId = m_iVertexToSubDivVertex.TryGetValue(right, out svId3) ?
                        svId3 : -1;

                    symmetryMap.Add(rightId, leftId);
                }
            }

            // Passing the full vertex set replaces the stored map. A partial set is merged into
            // the existing map, so m_symmetryMap must already be non-null, and none of the new ids
            // may already be keys, or Dictionary.Add throws.
            if (vertices.Count == Vertices().Count)
            {
                m_symmetryMap = symmetryMap;
            }
            else
            {
                foreach (var pair in symmetryMap)
                {
                    m_symmetryMap.Add(pair.Key, pair.Value);
                }
            }
        }

        // The result is true whether or not a plane is set.
        return true;
    }

    #region IDisposable impl

    /// <summary>
    ///  Calls the destructor for each SubDivBodyWrapperData object(s).
    /// </summary>
    /// <param name="disposing">Indictaes when a dispose has occured.</param>
    #pragma warning disable 1591
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(
        bool disposing)
    #pragma warning restore 1591
    {
        // Both paths free the native mesh and the search tree.
        if (disposing)
        {
            ClearSubDiv();
        }
        else
        {
            ClearSubDiv();
        }
    }

    /// <summary>
    /// Destructor for each SubDivBodyWrapperData object(s).
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // The native data has already been freed by the call above, so finalization is skipped.
        GC.SuppressFinalize(this);
    }

    #endregion
}
