using System.Collections.Generic;
using System.Runtime.InteropServices;
using OblaLio.Modeler;

public unsafe partial class SubDivBodyWrapperData
{
    /// <summary>
    /// Data for a new cage, with empty id maps.
    /// </summary>
    internal static SubDivBodyWrapperData Create(Subdivision* subDiv)
    {
        var data = new SubDivBodyWrapperData(subDiv,
            new Dictionary<IFace, int>(), new Dictionary<int, IFace>(),
            new Dictionary<IEdge, int>(), new Dictionary<int, IEdge>(),
            new Dictionary<IVertex, int>(), new Dictionary<int, IVertex>(),
            false, true);
        data.m_closed = data.IsCageClosed();
        return data;
    }

    bool IsCageClosed()
    {
        for (int e = 0; e < m_SubDiv->GetNumEdges(); e++)
        {
            if (m_SubDiv->GetEdgeNumFaces(e) != 2)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Gives wrappers to every face, edge and vertex id that has none.
    /// </summary>
    internal void AddMissingWrappers(SubDivBodyWrapper body)
    {
        for (int k = 0; k < m_SubDiv->GetNumFaces(); k++)
            if (GetIFaceFromFaceId(k) == null) AddItem(new SubDivFaceWrapper(body), k);
        for (int k = 0; k < m_SubDiv->GetNumEdges(); k++)
            if (GetIEdgeFromEdgeId(k) == null) AddItem(new SubDivEdgeWrapper(body), k);
        for (int k = 0; k < m_SubDiv->GetNumVertices(); k++)
            if (GetIVertexFromVertexId(k) == null) AddItem(new SubDivVertexWrapper(body), k);
    }

    /// <summary>
    /// Reconciles the wrappers with the cage after an edit: ids at or above the new count are removed
    /// and reported deleted, ids below the old count reported changed, new ids get new wrappers and
    /// are reported created. With last, the change is recorded for undo, this data is swapped in and
    /// the tracker is started and stopped; without it the data is already the body's own and the
    /// tracker is left started for the caller.
    /// </summary>
    public bool Update(
        ITracker tracker,
        int faceCountBefore,
        int edgeCountBefore,
        int vertexCountBefore,
        ISolidBody subDivBodyWrapper,
        ref SubDivBodyWrapperData subDivBodyWrapperDataPtr,
        bool last)
    {
        var body = (SubDivBodyWrapper)subDivBodyWrapper;
        int numFaces = m_SubDiv->GetNumFaces();
        int numEdges = m_SubDiv->GetNumEdges();
        int numVertices = m_SubDiv->GetNumVertices();

        var deletedFaces = new List<IFace>();
        var deletedEdges = new List<IEdge>();
        for (int f = numFaces; f < faceCountBefore; f++)
        {
            deletedFaces.Add(GetIFaceFromFaceId(f));
            RemoveIFace(GetIFaceFromFaceId(f));
            RemoveFaceId(f);
        }
        for (int e = numEdges; e < edgeCountBefore; e++)
        {
            deletedEdges.Add(GetIEdgeFromEdgeId(e));
            RemoveIEdge(GetIEdgeFromEdgeId(e));
            RemoveEdgeId(e);
        }
        for (int v = numVertices; v < vertexCountBefore; v++)
        {
            RemoveIVertex(GetIVertexFromVertexId(v));
            RemoveVertexId(v);
        }
        AddMissingWrappers(body);
        foreach (var vertex in m_subDivVertexToIVertex.Values)
            ((SubDivVertexWrapper)vertex).InvalidateVertexPos();
        m_closed = IsCageClosed();

        if (last)
        {
            SubDivUndoable.Instance.RecordChange(body, subDivBodyWrapperDataPtr, this);
            subDivBodyWrapperDataPtr = this;
        }
        if (m_symmetryPlane != null)
            FindSymmetricVertices(Vertices());

        if (tracker != null)
        {
            tracker.Start(null);
            var changeFaces = tracker as IChangeFaceTracker;
            if (changeFaces != null && changeFaces.TrackChangeFace)
                for (int f = 0; f < numFaces && f < faceCountBefore; f++) changeFaces.OnChangeFace(GetIFaceFromFaceId(f));
            var changeEdges = tracker as IChangeEdgeTracker;
            if (changeEdges != null && changeEdges.TrackChangeEdge)
                for (int e = 0; e < numEdges && e < edgeCountBefore; e++) changeEdges.OnChangeEdge(GetIEdgeFromEdgeId(e));
            var createFaces = tracker as ICreateFaceTracker;
            if (createFaces != null && createFaces.TrackCreateFace)
                for (int f = faceCountBefore; f < numFaces; f++) createFaces.OnCreateFace(GetIFaceFromFaceId(f));
            var createEdges = tracker as ICreateEdgeTracker;
            if (createEdges != null && createEdges.TrackCreateEdge)
                for (int e = edgeCountBefore; e < numEdges; e++) createEdges.OnCreateEdge(GetIEdgeFromEdgeId(e));
            var deleteFaces = tracker as IDeleteFaceTracker;
            if (deleteFaces != null && deleteFaces.TrackDeleteFace)
                foreach (var face in deletedFaces) deleteFaces.OnDeleteFace(face);
            var deleteEdges = tracker as IDeleteEdgeTracker;
            if (deleteEdges != null && deleteEdges.TrackDeleteEdge)
                foreach (var edge in deletedEdges) deleteEdges.OnDeleteEdge(edge);
            if (last)
                tracker.Stop(null);
        }
        return true;
    }

    /// <summary>
    /// The id of the edge that joins two vertices, or -1.
    /// </summary>
    public int FindEdgeIdFromVertices(int vertex0, int vertex1)
    {
        if (vertex0 < 0 || vertex1 < 0)
            return -1;
        return m_SubDiv->FindEdge(vertex0, vertex1);
    }

    static void delete(BVHWrapperSubD* bvhWrapperSubD)
    {
        NativeMemory.Free(bvhWrapperSubD);
    }
}
