/*
 * Adapts a native Subdivision, reached through the SubDivBodyWrapperData in
 * m_SubDivBodyWrapperData, to the modeler's body, topology and attribute interfaces. Faces, edges
 * and vertices are integer ids that the data object maps to wrapper objects. New wrappers are tied
 * to the SubDivBodyWrapper found in a static registry keyed by m_key. Most edits build a new data
 * object from the current one, read its face, edge and vertex counts, and run one native
 * operation. They then call Update, or record the change with SubDivUndoable and swap the field
 * themselves. InPlace variants edit the current subdivision with no undo record or tracker.
 */
using OblaLio;
using OblaLio.Collections;
using OblaLio.Geometry;
using OblaLio.Modeler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SubDivWrapper
{
    // Modeler representation of the Subdivision
    internal partial class InternalBody : ISubDivBodyInternal
    {
        /// <summary>
        /// Passed with m_key into every Key&lt;T&gt; this body hands out, so each key carries the
        /// subdivision modeler tag alongside the number.
        /// </summary>
        private const ModelerImplementation SubDivModelerImplementation = ModelerImplementation.SubD;

        /// <summary>
        /// Shared by all instances: maps each body's m_key to the SubDivBodyWrapper that owns it.
        /// It stays null until the first RegisterWrapper call, so every reader checks for null
        /// first. The face, edge and vertex wrappers created by the editing methods receive the
        /// owner looked up here.
        /// </summary>
        [NonSerialized]
        private static Dictionary<int, SubDivBodyWrapper> wrapperDictionary;
        /// <summary>
        /// Registry key and the number inside every Key&lt;T&gt; returned by the Key properties.
        /// Zero counts as unset: RegisterWrapper refuses a body whose key is 0.
        /// </summary>
        [NonSerialized]
        private int m_key;
        /// <summary>
        /// The current state of the body. Most editing methods run their operation on a new data
        /// object and then make it current, passing the old one to SubDivUndoable as the prior
        /// state. The InPlace methods, SetData and SetSymmetry act on or replace this object
        /// directly. Null marks the body as empty and deleted, as ReleaseData leaves it.
        /// </summary>
        [NonSerialized]
        private SubDivBodyWrapperData m_SubDivBodyWrapperData;
        [NonSerialized]
        private Box boundingBox;
        [NonSerialized]
        private MultiValueDictionary<int, int> vertexToEdges;
        /// <summary>
        /// Nominal id of the body itself. It is read and written through the NominalID attribute
        /// and cleared by RemoveAttributes. Face and edge nominal ids are kept on their own
        /// wrappers, as SetFaceAttributes and SetEdgeAttributes show.
        /// </summary>
        [NonSerialized]
        private string m_NominalID;
        [NonSerialized]
        private SubDivDisplayStyle m_SubDivDisplayStyle;

        /// <summary>
        /// Replaces the current data object outright. Unlike the editing methods, it records
        /// nothing with SubDivUndoable and notifies no tracker.
        /// </summary>
        internal void SetData(SubDivBodyWrapperData data)
        {
            m_SubDivBodyWrapperData = data;
        }

        /// <summary>
        /// Returns whichever data object is current now. A later editing call may make a different
        /// object current, and a caller holding this reference keeps the one it got.
        /// </summary>
        internal SubDivBodyWrapperData GetData()
        {
            return m_SubDivBodyWrapperData;
        }

        #region Static Methods
        /// <summary>
        /// Looks up the wrapper registered under key. When the registry was never created or the
        /// key is absent, it raises a Debug.Assert and returns null. Callers here pass the result
        /// straight into new face, edge and vertex wrappers, so a body must be registered before
        /// any editing method runs.
        /// </summary>
        internal static SubDivBodyWrapper GetWrapper(int key)
        {
            SubDivBodyWrapper wrapper = null;
            if (wrapperDictionary != null && wrapperDictionary.TryGetValue(key, out wrapper))
            {
                return wrapper;
            }

            Debug.Assert(false);
            return null;
        }

        /// <summary>
        /// Looks up by the body's own m_key. A null body, or a registry that was never created,
        /// also asserts and yields null.
        /// </summary>
        internal static SubDivBodyWrapper GetWrapper(InternalBody body)
        {
            if (wrapperDictionary != null && body != null)
            {
                return GetWrapper(body.m_key);
            }

            Debug.Assert(false);
            return null;
        }

        /// <summary>
        /// Adds wrapper under internalBody's m_key and creates the shared dictionary on first use.
        /// Null arguments or a key of 0 are rejected with an assertion, and nothing is stored. A
        /// key already present trips the assertion below, but the indexer assignment still
        /// overwrites the old entry.
        /// </summary>
        internal static void RegisterWrapper(SubDivBodyWrapper wrapper, InternalBody internalBody)
        {
            if (wrapper != null && internalBody != null && internalBody.m_key != 0)
            {
                if (wrapperDictionary == null)
                {
                    wrapperDictionary = new Dictionary<int, SubDivBodyWrapper>();
                }

                Debug.Assert(!wrapperDictionary.ContainsKey(internalBody.m_key));
                wrapperDictionary[internalBody.m_key] = wrapper;
            }
            else
            {
                Debug.Assert(false);
            }
        }
        #endregion

        #region IBodyInternal Members
        /// <summary>
        /// All three Key properties build a new key from the same m_key and the SubD tag; only the
        /// interface type parameter differs.
        /// </summary>
        Key<IBodyInternal> IBodyInternal.Key
        {
            get
            {
                return new Key<IBodyInternal>(m_key, SubDivModelerImplementation);
            }
        }
        Key<ISolidBodyInternal> ISolidBodyInternal.Key
        {
            get
            {
                return new Key<ISolidBodyInternal>(m_key, SubDivModelerImplementation);
            }
        }
        /// <summary>
        /// Virtual, so a derived class can supply the ITopology key. The two explicit interface
        /// keys above are not virtual.
        /// </summary>
        public virtual Key<ITopology> Key
        {
            get
            {
                return new Key<ITopology>(m_key, SubDivModelerImplementation);
            }
        }

        /// <summary>
        /// Stores the body's nominal id, the same field that SetAttribute writes for
        /// AttributeType.NominalID.
        /// </summary>
        public void SetNominalID(string nominalId)
        {
            this.m_NominalID = nominalId;
        }

        /// <summary>
        /// Dumps the subdivision handle to the given output file for debugging.
        /// </summary>
        /// <param name="fileName">Name of the file to write out to</param>
        /// <returns>True if the dump succeeded</returns>
        public bool DebugDump(String fileName)
        {
            unsafe
            {
                Subdivision* subdiv_ptr = null;

                bool ret_val = false;
                // When the data has no subdivision, nothing is written and false is returned. The
                // data reference itself must not be null here.
                subdiv_ptr = m_SubDivBodyWrapperData.SubDiv();

                if (subdiv_ptr != null)
                {
                    // dumpHandle takes a native char pointer, so the managed file name is copied
                    // into unmanaged memory as ANSI text first.
                    IntPtr pStr = Marshal.StringToHGlobalAnsi(fileName);
                    try
                    {
                        ret_val = dumpHandle((sbyte*)pStr.ToPointer(), subdiv_ptr);
                    }
                    finally
                    {
                        // Freed in finally, so the unmanaged copy of the file name is released
                        // even when dumpHandle throws.
                        Marshal.FreeHGlobal(pStr);
                    }
                }
                return ret_val;
            }
        }

        /// <summary>
        /// Returns the native pointer of whichever data object is current at the call. The data
        /// field is dereferenced without a check, so the body must not have been disposed.
        /// </summary>
        unsafe public Subdivision* GetSubDivBody()
        {
            return m_SubDivBodyWrapperData.SubDiv();
        }
        #endregion IBodyInternal Members


        #region Methods of Thicken

        /// <summary>
        /// Completes a subdivision built from a mesh and rebuilds the id-to-wrapper maps to match.
        /// FinalizeFromMesh runs on a new data object. Face, edge and vertex counts from before and
        /// after then decide which wrappers to drop, which to report as changed and which to
        /// create. The change is recorded for undo, the new data made current and the tracker
        /// notified only when finalization succeeds.
        /// </summary>
        public virtual void CreateSubDivFromMeshFinalize(OblaLio.Modeler.ITracker tracker, bool preferTjunctions, double tol)
        {
            SubDivBodyWrapperData D;
            unsafe
            {
                // Every id lookup and wrapper change below goes through D rather than the current
                // field, so the current field can be passed to RecordChange as the prior state
                // afterwards.
                D = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                Subdivision* subDiv = D.SubDiv();

                // now check for differences before and after the call
                int oldNumVerts = subDiv->GetNumVertices();
                int oldNumEdges = subDiv->GetNumEdges();
                int oldNumFaces = subDiv->GetNumFaces();

                // The tolerance is narrowed to float for the native call. The code treats ids as
                // dense from 0 to count-1 on both sides. Anything at or above the new count is
                // taken to be gone, and anything below the old count is taken to survive.
                if (subDiv->FinalizeFromMesh(preferTjunctions, (float)tol, 0,0))
                {
                    int newNumVerts = subDiv->GetNumVertices();
                    int newNumEdges = subDiv->GetNumEdges();
                    int newNumFaces = subDiv->GetNumFaces();

                    // Buckets filled by the passes below and read only when a tracker is given.
                    // HashSet keeps each wrapper once.
                    HashSet<IFace> changedFaces = new HashSet<IFace>();
                    HashSet<IEdge> changedEdges = new HashSet<IEdge>();
                    HashSet<IFace> createdFaces = new HashSet<IFace>();
                    HashSet<IEdge> createdEdges = new HashSet<IEdge>();
                    HashSet<IFace> deletedFaces = new HashSet<IFace>();
                    HashSet<IEdge> deletedEdges = new HashSet<IEdge>();
                    HashSet<IVertex> deletedVertices = new HashSet<IVertex>();

                    int face;
                    int edge;
                    int vert;

                    // Faces whose ids lie between the new and old counts are removed from both
                    // maps of D and disposed when they implement IDisposable. Example: 10 faces
                    // before and 8 after remove ids 8 and 9. The guarding if makes the do-while
                    // run only when the count shrank.
                    if (newNumFaces < oldNumFaces)
                    {
                        face = newNumFaces;

                        do
                        {
                            IFace removed = D.GetIFaceFromFaceId(face);
                            deletedFaces.Add(removed);
                            D.RemoveIFace(removed);
                            D.RemoveFaceId(face);
                            (removed as IDisposable)?.Dispose();
                            ++face;
                        }
                        while (face < oldNumFaces);
                    }


                    // Same tail removal for edges: ids from the new edge count up to the old one
                    // lose their wrappers and are disposed.
                    if (newNumEdges < oldNumEdges)
                    {
                        edge = newNumEdges;

                        do
                        {
                            IEdge removed = D.GetIEdgeFromEdgeId(edge);
                            deletedEdges.Add(removed);
                            D.RemoveIEdge(removed);
                            D.RemoveEdgeId(edge);
                            (removed as IDisposable)?.Dispose();
                            ++edge;
                        }
                        while (edge < oldNumEdges);
                    }

                    // Same tail removal for vertices. Each removed vertex wrapper is collected
                    // into deletedVertices as well as disposed.
                    if (newNumVerts < oldNumVerts)
                    {
                        vert = newNumVerts;

                        do
                        {
                            IVertex removed = D.GetIVertexFromVertexId(vert);
                            deletedVertices.Add(removed);
                            D.RemoveIVertex(removed);
                            D.RemoveVertexId(vert);
                            (removed as IDisposable)?.Dispose();
                            ++vert;
                        }
                        while (vert < oldNumVerts);
                    }

                    // Walks every face id that exists after finalization. Ids below the old count
                    // keep their wrapper and are reported as changed. Ids at or above it get a new
                    // SubDivFaceWrapper owned by this body's registered wrapper and are reported
                    // as created. Example: 8 faces before and 12 after mark 0–7 changed and create
                    // 8–11.
                    face = 0;

                    if (face < newNumFaces)
                    {
                        do
                        {
                            if (face < oldNumFaces)
                                changedFaces.Add(D.GetIFaceFromFaceId(face));
                            else
                            {
                                IFace added = new SubDivFaceWrapper(GetWrapper(this));
                                D.AddItem(added, face);
                                createdFaces.Add(added);
                            }

                            ++face;
                        }
                        while (face < newNumFaces);
                    }

                    // Same split for edges. Old ids are reported as changed, and ids from the old
                    // count upward get new SubDivEdgeWrapper objects added to D.
                    edge = 0;

                    if (edge < newNumEdges)
                    {
                        do
                        {
                            if (edge < oldNumEdges)
                                changedEdges.Add(D.GetIEdgeFromEdgeId(edge));
                            else
                            {
                                IEdge added = new SubDivEdgeWrapper(GetWrapper(this));
                                D.AddItem(added, edge);
                                createdEdges.Add(added);
                            }
                            ++edge;
                        }
                        while (edge < newNumEdges);
                    }

                    // Vertices only get wrappers for ids past the old count. Surviving vertices
                    // are not collected into any set.
                    vert = oldNumVerts;

                    if (oldNumVerts < newNumVerts)
                    {
                        do
                        {
                            IVertex added = new SubDivVertexWrapper(GetWrapper(this));
                            D.AddItem(added, vert);
                            ++vert;
                        }
                        while (vert < newNumVerts);

                    }

                    // Records the current data as the before-state and D as the after-state with
                    // the undo service, then makes D current. This comes before the tracker calls,
                    // so listeners that look up ids see the new state.
                    SubDivUndoable.Instance.RecordChange(GetWrapper(this), m_SubDivBodyWrapperData, D);
                    m_SubDivBodyWrapperData = D;

                    // Notifications are sent only when a tracker is given, and only between Start
                    // and Stop. Each category goes out only if the tracker implements the matching
                    // interface and its Track flag is on. The order is changed faces, changed
                    // edges, created faces, created edges, deleted faces, deleted edges.
                    if (null != tracker)
                    {
                        tracker.Start(null);
                        IChangeFaceTracker changeTracker = tracker as IChangeFaceTracker;
                        if (changeTracker != null && changeTracker.TrackChangeFace)
                        {
                            foreach (IFace item in changedFaces)
                            {
                                changeTracker.OnChangeFace(item);
                            }
                        }

                        IChangeEdgeTracker changeEdgeTracker = tracker as IChangeEdgeTracker;
                        if (changeEdgeTracker != null && changeEdgeTracker.TrackChangeEdge)
                        {
                            foreach (IEdge item in changedEdges)
                            {
                                changeEdgeTracker.OnChangeEdge(item);
                            }
                        }

                        ICreateFaceTracker createTracker = tracker as ICreateFaceTracker;
                        if (createTracker != null && createTracker.TrackCreateFace)
                        {
                            foreach (IFace item in createdFaces)
                            {
                                createTracker.OnCreateFace(item);
                            }
                        }

                        ICreateEdgeTracker createEdgeTracker = tracker as ICreateEdgeTracker;
                        if (createEdgeTracker != null && createEdgeTracker.TrackCreateEdge)
                        {
                            foreach (IEdge item in createdEdges)
                            {
                                createEdgeTracker.OnCreateEdge(item);
                            }
                        }

                        IDeleteFaceTracker deleteTracker = tracker as IDeleteFaceTracker;
                        if (deleteTracker != null && deleteTracker.TrackDeleteFace)
                        {
                            foreach (IFace item in deletedFaces)
                            {
                                deleteTracker.OnDeleteFace(item);
                            }
                        }

                        IDeleteEdgeTracker deleteEdgeTracker = tracker as IDeleteEdgeTracker;
                        if (deleteEdgeTracker != null && deleteEdgeTracker.TrackDeleteEdge)
                        {
                            foreach (IEdge item in deletedEdges)
                            {
                                deleteEdgeTracker.OnDeleteEdge(item);
                            }
                        }

                        tracker.Stop(null);
                    }
                }
            }
        }
        #endregion

        #region Topological Retrieval Functions

        /// <summary>
        /// Every id lookup delegates to the current data object, so results follow whichever state
        /// the last editing method left current. Callers here treat a reverse lookup result of -1
        /// as an item unknown to this body.
        /// </summary>
        public IEdge GetIEdgeFromEdgeId(int edgeId)
        {
            return m_SubDivBodyWrapperData.GetIEdgeFromEdgeId(edgeId);
        }

        public int    GetEdgeIdFromIEdge(IEdge edge)
        {
            return m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(edge);
        }

        public IFace  GetIFaceFromFaceId(int faceId)
        {
            return m_SubDivBodyWrapperData.GetIFaceFromFaceId(faceId);
        }

        public int    GetFaceIdFromIFace(IFace face)
        {
            return m_SubDivBodyWrapperData.GetFaceIdFromIFace(face);
        }

        public IVertex GetIVertexFromVertexId(int vertexId)
        {
            return m_SubDivBodyWrapperData.GetIVertexFromVertexId(vertexId);
        }

        public int    GetVertexIdFromIVertex(IVertex vertex)
        {
            return m_SubDivBodyWrapperData.GetVertexIdFromIVertex(vertex);
        }

        #endregion

        #region ISubDivBodyInternal Members

        public virtual SubDivDisplayStyle GetDisplayStyle()
        {
            return m_SubDivDisplayStyle;
        }

        /// <summary>
        /// Wraps the caller's stream in a StreamWriter and hands it to SaveDataToStream with false.
        /// The file-name overload below opens its own writer and passes true.
        /// </summary>
        public virtual void SaveCageData(Stream stream)
        {
            StreamWriter sw = new StreamWriter(stream);

            SaveDataToStream(sw, false);
        }

        /// <summary>
        /// StreamWriter(filename) creates the file, or overwrites an existing one, and writes UTF-8
        /// text.
        /// </summary>
        public virtual void SaveCageData(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);

            SaveDataToStream(sw, true);
        }

        /// <summary>
        /// Bridges two edges of this body. Both edges must map to ids in the current data; if
        /// either lookup gives -1, nothing runs and false is returned. BridgeEdges runs on a new
        /// data object, and Update follows only on success.
        /// </summary>
        public virtual bool Bridge(IEdge ed1, IEdge ed2, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                bool success = false;

                int edgeId1 = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(ed1);
                int edgeId2 = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(ed2);

                // Both ids are checked before any new data object is created, so a foreign edge
                // costs nothing.
                if (edgeId1 != -1 && edgeId2 != -1)
                {
                    SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);

                    subDivPtr = newData.SubDiv();

                    int oldnumFaces = subDivPtr->GetNumFaces();
                    int oldnumEdges = subDivPtr->GetNumEdges();
                    int oldnumVerts = subDivPtr->GetNumVertices();

                    success = subDivPtr->BridgeEdges(edgeId1, edgeId2);

                    // Update gets the counts read before the bridge and the current field by ref.
                    // Every Update call in this class follows that pattern, which does the
                    // before/after comparison that CreateSubDivFromMeshFinalize spells out by
                    // hand.
                    if (success)
                        newData.Update(tracker, oldnumFaces, oldnumEdges, oldnumVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);
                }

                return success;
            }
        }

        /// <summary>
        /// Splits one edge with SplitEdge on a new data object, then passes the counts from before
        /// the split to Update. The edge id is looked up in the current data, so the edge must
        /// belong to this body.
        /// </summary>
        public virtual bool Split(IEdge edge, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);

                subDivPtr = newData.SubDiv();

                IVertex start = edge.Start;
                IVertex end = edge.End;

                int startVertex = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(start);
                int endVertex = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(end);
                int edgeId = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(edge);

                int oldnumVerts = subDivPtr->GetNumVertices();
                int oldnumEdges = subDivPtr->GetNumEdges();
                int oldnumFaces = subDivPtr->GetNumFaces();

                subDivPtr->SplitEdge(edgeId, 0, 0);

                newData.Update(tracker, oldnumFaces, oldnumEdges, oldnumVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);

                return true;
            }
        }

        /// <summary>
        /// Runs one native subdivision pass on a new data object. Update is called whether or not
        /// Subdivide succeeded, and the native result is returned unchanged.
        /// </summary>
        public virtual bool SubDivide(ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);

                subDivPtr = newData.SubDiv();

                int numVerts = subDivPtr->GetNumVertices();
                int numEdges = subDivPtr->GetNumEdges();
                int numFaces = subDivPtr->GetNumFaces();

                bool succeeded = subDivPtr->Subdivide();

                newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);

                return succeeded;
            }
        }

        /// <summary>
        /// Sets one crease factor on the given edges directly in the current subdivision, with no
        /// undo record and no tracker. When the body has a symmetry plane, each edge's mirror edge
        /// is included as well. Returns true only if at least one edge's stored factor differed and
        /// was written.
        /// </summary>
        public virtual bool CreaseEdgesInPlace(ICollection<IEdge> edges, int creaseFactor)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                subDivPtr = m_SubDivBodyWrapperData.SubDiv();

                // The int factor widens to float so it can be compared with the native value. An
                // edge already at that factor is skipped and does not count as a change.
                float newCreaseFactor = creaseFactor;

                bool changed = false;

                IPlane plane = m_SubDivBodyWrapperData.SymmetryPlane();
                ICollection<IEdge> symEdges = edges; 

                // The HashSet starts with the caller's edges. A mirror edge that was already
                // selected, or an edge that maps onto itself, is therefore written only once.
                if (plane != null)
                {
                    HashSet<IEdge> symEdges_hash = new HashSet<IEdge>(edges);

                    foreach (var edge in edges)
                    {
                        int edstrVert = -1;
                        int edendVert = -1;

                        // Maps both endpoints through GetPartner. A vertex with a partner (not -1)
                        // is replaced by that partner, and one without keeps its own id. Example:
                        // edge 4–9 with partners 14 and 19 becomes 14–19; with a partner only for
                        // 4 it becomes 14–9.
                        for (int i = 0; i < 2; ++i)
                        {
                            IVertex vert;
                            if (i == 0) vert = edge.Start;
                            else vert = edge.End;

                            int vertexId = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(vert);
                            int partnerVert = m_SubDivBodyWrapperData.GetPartner(vertexId);
                            int edFinalVertId = -1;

                            if (partnerVert != -1) edFinalVertId = partnerVert;
                            else edFinalVertId = vertexId;

                            if (i == 0) edstrVert = edFinalVertId;
                            else edendVert = edFinalVertId;
                        }

                        // Looks up the edge joining the two mapped vertices. A result of -1 means
                        // there is no such edge, and that mirror is skipped.
                        int otherEdge = m_SubDivBodyWrapperData.FindEdgeIdFromVertices(edstrVert, edendVert);

                        if (otherEdge != -1)
                        {
                            symEdges_hash.Add(m_SubDivBodyWrapperData.GetIEdgeFromEdgeId(otherEdge));
                        }
                    }
                    symEdges = symEdges_hash;
                }

                // symEdges is the caller's own collection when there is no symmetry plane, and the
                // expanded set otherwise.
                foreach (IEdge iedge in symEdges)
                {
                    int edgeId = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(iedge);

                    // Exact float comparison. Factors written from ints compare cleanly with the
                    // stored value when it came from the same path.
                    if (subDivPtr->GetEdgeCreaseFactor(edgeId) != newCreaseFactor)
                    {
                        changed = true;
                        subDivPtr->SetEdgeCreaseFactor(edgeId, newCreaseFactor);
                    }
                }

                return changed;
            }
        }

        /// <summary>
        /// Vertex counterpart of CreaseEdgesInPlace. It writes the factor straight into the current
        /// subdivision, adds each vertex's symmetry partner when a plane exists, and reports
        /// whether any vertex changed. No undo record or tracker is involved.
        /// </summary>
        public virtual bool CreaseVerticesInPlace(ICollection<IVertex> vertices, int creaseFactor)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                subDivPtr = m_SubDivBodyWrapperData.SubDiv();

                float newCreaseFactor = (float)creaseFactor;

                bool changed = false;

                IPlane plane = m_SubDivBodyWrapperData.SymmetryPlane();
                ICollection<IVertex> symVertices = vertices;

                // Vertices whose partner is -1 add nothing. Partners that were already selected
                // are absorbed by the HashSet.
                if (plane != null)
                {
                    HashSet<IVertex> symVerticesHash = new HashSet<IVertex>(vertices);

                    foreach (var vert in vertices)
                    {
                        int vertexId = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(vert);
                        int partnerVert = m_SubDivBodyWrapperData.GetPartner(vertexId);

                        if (partnerVert != -1)
                        {
                            symVerticesHash.Add(m_SubDivBodyWrapperData.GetIVertexFromVertexId(partnerVert));
                        }
                    }
                    symVertices = symVerticesHash;
                }

                foreach (IVertex ivertex in symVertices)
                {
                    int vertexId = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(ivertex);
                    if (subDivPtr->GetVertexCreaseFactor(vertexId) != newCreaseFactor)
                    {
                        changed = true;
                        subDivPtr->SetVertexCreaseFactor(vertexId, newCreaseFactor);
                    }
                }

                return changed;
            }
        }

        /// <summary>
        /// Bridges exactly two edges in the current subdivision with no undo record. Returns null
        /// when the collection does not hold exactly two items, when either edge has no id, or when
        /// BridgeEdges fails. Otherwise it returns what GetNewOrModifiedFacesAfterInPlaceOperation
        /// produces from the counts read before bridging.
        /// </summary>
        public virtual List<IFace> BridgeInPlace(ICollection<IEdge> edges)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                List<IFace> faces = null;

                if (edges.Count == 2)
                {
                    int edge1 = -1;
                    int edge2 = -1;
                    // Fills edge1 and then edge2 in enumeration order. If the first edge's id is
                    // -1, the second item lands in edge1 and edge2 stays -1, so the check below
                    // rejects the pair either way.
                    foreach (var iedge in edges)
                    {
                        if (edge1 == -1)
                            edge1 = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(iedge);
                        else if (edge2 == -1)
                            edge2 = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(iedge);
                    }

                    if (edge1 != -1 && edge2 != -1)
                    {
                        // Want to make sure the bridging was successful and that it
                        // Actually created a hole (ie: which will create new faces)
                        subDivPtr = m_SubDivBodyWrapperData.SubDiv();

                        int numFaces = subDivPtr->GetNumFaces();
                        int numEdges = subDivPtr->GetNumEdges();
                        int numVerts = subDivPtr->GetNumVertices();

                        // The counts were read before BridgeEdges, so the helper receives the
                        // sizes from before the bridge.
                        if (subDivPtr->BridgeEdges(edge1, edge2))
                        {
                            faces = GetNewOrModifiedFacesAfterInPlaceOperation(numFaces, numEdges, numVerts);
                        }
                    }
                }

                return faces;
            }
        }

        /// <summary>
        /// Appends another subdivision body into this one in place, with no undo record. Only a
        /// collection of exactly one body is accepted; anything else returns false without touching
        /// either body.
        /// </summary>
        public virtual bool CombineDisjointInPlace(ICollection<ISolidBody> otherBodies)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                bool success = false;

                if (otherBodies != null && otherBodies.Count == 1)
                {
                    ISubDivBody otherBod = null;
                    // Takes the single element. The cast throws InvalidCastException if that body
                    // is not an ISubDivBody.
                    foreach (var body in otherBodies)
                    {
                        otherBod = (ISubDivBody)body;
                    }

                    if (otherBod != null)
                    {
                        subDivPtr = m_SubDivBodyWrapperData.SubDiv();

                        int numVerts = subDivPtr->GetNumVertices();
                        int numEdges = subDivPtr->GetNumEdges();
                        int numFaces = subDivPtr->GetNumFaces();

                        // The other body's native pointer is read through its SubDivBodyWrapper,
                        // so the body must be of that concrete type.
                        Subdivision* otherSubDivPtr = ((SubDivBodyWrapper)otherBod).GetSubDivBody();

                        if (subDivPtr->CombineDisjoint(otherSubDivPtr))
                        {
                            success = true;
                            GetNewOrModifiedFacesAfterInPlaceOperation(numFaces, numEdges, numVerts);
                        }
                    }
                }

                return success;
            }
        }

        /// <summary>
        /// Sets an absolute crease factor on the given vertices and collects the edges and faces
        /// around each vertex whose factor actually changed. It reports those as changed, records
        /// the undo step and makes the new data current. tracker is dereferenced unconditionally,
        /// so it must not be null. Returns true whenever nothing throws.
        /// </summary>
        public virtual bool CreaseVertices(ICollection<IVertex> vertices, int creaseFactor, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                float newCreaseFactor = (float)creaseFactor;

                HashSet<int> affectedEdges = new HashSet<int>();
                HashSet<int> affectedFaces = new HashSet<int>();

                foreach (IVertex ivertex in vertices)
                {
                    // Ids come from the current data but are applied to the new data's
                    // subdivision. This relies on a new data object keeping the ids of the one it
                    // was built from.
                    int vertexId = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(ivertex);
                    float currentCreaseFactor = subDivPtr->GetVertexCreaseFactor(vertexId);

                    if (currentCreaseFactor != newCreaseFactor)
                    {
                        subDivPtr->SetVertexCreaseFactor(vertexId, newCreaseFactor);
                        // OneRingEdges and OneRingFaces add ids into the shared sets, so a face or
                        // edge touched by two changed vertices is reported once.
                        OneRingEdges(affectedEdges, vertexId, subDivPtr);
                        OneRingFaces(affectedFaces, vertexId, subDivPtr);
                    }
                }

                // Start is called after the native changes are done. The notices and the undo
                // record both fall between Start and Stop.
                tracker.Start(null);

                IChangeFaceTracker changeTracker = tracker as IChangeFaceTracker;
                if (changeTracker != null && changeTracker.TrackChangeFace)
                {

                    foreach (var faceId in affectedFaces)
                    {
                        // Wrappers are looked up in the current data, before the swap below. Like
                        // the vertex ids above, this relies on ids matching between the two data
                        // objects.
                        IFace modFace = m_SubDivBodyWrapperData.GetIFaceFromFaceId(faceId);
                        changeTracker.OnChangeFace(modFace);
                    }
                }

                IChangeEdgeTracker changeEdgeTracker = tracker as IChangeEdgeTracker;
                if (changeEdgeTracker != null && changeEdgeTracker.TrackChangeEdge)
                {
                    foreach (var edgeId in affectedEdges)
                    {
                        IEdge iedge = m_SubDivBodyWrapperData.GetIEdgeFromEdgeId(edgeId);
                        changeEdgeTracker.OnChangeEdge(iedge);
                    }
                }

                // The before-state is recorded with the undo service, and then the new data
                // becomes current, still inside the tracker's Start and Stop.
                SubDivUndoable.Instance.RecordChange(GetWrapper(this), m_SubDivBodyWrapperData, newData);
                m_SubDivBodyWrapperData = newData;

                tracker.Stop(null);
            }
            return true;
        }

        /// <summary>
        /// Moves each vertex's crease factor one notch up (more) or down, clamped to the range 0 to
        /// 10. Vertices already at the limit in the requested direction are skipped, so they add no
        /// edges or faces to the report. The rest follows the absolute-factor overload, including
        /// the requirement that tracker is not null.
        /// </summary>
        public virtual bool CreaseVertices(ICollection<IVertex> vertices, bool more, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                HashSet<int> affectedEdges = new HashSet<int>();
                HashSet<int> affectedFaces = new HashSet<int>();

                foreach (IVertex ivertex in vertices)
                {
                    int vertexId = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(ivertex);

                    float currentCreaseFactor = subDivPtr->GetVertexCreaseFactor(vertexId);

                    // Only perform the change if we haven't reached the min/max for this vertex
                    if ((currentCreaseFactor < 10 && more) || (currentCreaseFactor > 0 && !more))
                    {
                        float nextCreaseFactor = currentCreaseFactor;

                        // If we are increasing the creaseFactor set it to the next 'notch'
                        if (more)
                        {
                            // Example: 3.0 becomes 4.0. A fractional 9.5 becomes 10.5 and is
                            // clamped to 10.
                            nextCreaseFactor = currentCreaseFactor + 1.0f;

                            // This caps the crease factor at a reasonable limit
                            if (nextCreaseFactor > 10)
                                nextCreaseFactor = 10;
                        }
                        // If we are decreasing the creaseFactor set it to the previous 'notch'
                        else
                        {
                            // Example: 2.0 becomes 1.0. A fractional 0.4 becomes -0.6 and is
                            // clamped to 0.
                            nextCreaseFactor = currentCreaseFactor - 1.0f;

                            if (nextCreaseFactor < 0)
                                nextCreaseFactor = 0;
                        }

                        // Set the notched value and record the affected edges and faces
                        subDivPtr->SetVertexCreaseFactor(vertexId, nextCreaseFactor);
                        OneRingEdges(affectedEdges, vertexId, subDivPtr);
                        OneRingFaces(affectedFaces, vertexId, subDivPtr);
                    }
                }

                tracker.Start(null);

                IChangeFaceTracker changeTracker = tracker as IChangeFaceTracker;
                if (changeTracker != null && changeTracker.TrackChangeFace)
                {

                    foreach (var faceId in affectedFaces)
                    {
                        IFace modFace = m_SubDivBodyWrapperData.GetIFaceFromFaceId(faceId);
                        changeTracker.OnChangeFace(modFace);
                    }
                }

                IChangeEdgeTracker changeEdgeTracker = tracker as IChangeEdgeTracker;
                if (changeEdgeTracker != null && changeEdgeTracker.TrackChangeEdge)
                {
                    foreach (var edgeId in affectedEdges)
                    {
                        IEdge iedge = m_SubDivBodyWrapperData.GetIEdgeFromEdgeId(edgeId);
                        changeEdgeTracker.OnChangeEdge(iedge);
                    }
                }

                SubDivUndoable.Instance.RecordChange(GetWrapper(this), m_SubDivBodyWrapperData, newData);
                m_SubDivBodyWrapperData = newData;

                tracker.Stop(null);
            }
            return true;
        }

        /// <summary>
        /// Returns the same value as GetFaceIdFromIFace: the face's id in the current data, or -1
        /// when the face is not found there.
        /// </summary>
        public virtual int GetFaceIndex(IFace iFace)
        {
            return m_SubDivBodyWrapperData.GetFaceIdFromIFace(iFace);
        }

        /// <summary>
        /// Splits a face using two edges, each paired with its own parameter narrowed to float for
        /// the native SplitFace call. Update runs only when the split reports success, and that
        /// result is returned.
        /// </summary>
        public virtual bool SplitFace(IEdge ed0, double t0, IEdge ed1, double t1, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                bool success = false;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                int ed0_id = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(ed0);
                int ed1_id = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(ed1);

                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();

                success = subDivPtr->SplitFace(ed0_id, (float)t0, ed1_id, (float)t1);

                if (success)
                {
                    newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);
                }

                return success;
            }
        }

        /// <summary>
        /// Writes the current plane, or null, into symmetryPlane and returns whether a plane
        /// exists.
        /// </summary>
        public virtual bool HasSymmetry(ref IPlane symmetryPlane)
        {
            symmetryPlane = null;

            IPlane symPlane = m_SubDivBodyWrapperData.SymmetryPlane();
            symmetryPlane = symPlane;

            return symPlane != null;
        }

        /// <summary>
        /// Sets the plane directly on the current data and pairs the vertices across it, with no undo
        /// record and no tracker.
        /// </summary>
        public virtual bool SetSymmetry(IPlane symmetryPlane)
        {
            m_SubDivBodyWrapperData.SetSymmetryPlane(symmetryPlane);
            // Called after SetSymmetryPlane so the vertex pairing is computed with the new plane
            // already stored. It pairs over the full Vertices collection.
            m_SubDivBodyWrapperData.FindSymmetricVertices(Vertices);
            return true;
        }

        /// <summary>
        /// Clears the plane and the vertex pairing on a new data object and hands it to Update with
        /// unchanged counts, so no topology is added or removed. Returns false without doing
        /// anything when no plane is set.
        /// </summary>
        public virtual bool RemoveSymmetry(ITracker tracker)
        {
            unsafe
            {
                bool success = false;

                if (m_SubDivBodyWrapperData.SymmetryPlane() != null)
                {
                    SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                    Subdivision* subDivPtr = newData.SubDiv();

                    int numFaces = subDivPtr->GetNumFaces();
                    int numEdges = subDivPtr->GetNumEdges();
                    int numVerts = subDivPtr->GetNumVertices();

                    newData.SetSymmetryPlane(null);
                    newData.SetSymmetryVertices(null);
                    newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);
                    success = true;
                }

                return success;
            }
        }

        /**
           This takes a body and a neighborhood, then calculates the proportion to the neighbor
        */
        private Dictionary<int, float> CalculateProportion(HashSet<int> selectedVertexIds, double distance)
        {
            // FindProportion returns a value per vertex id for the neighbourhood, which the public
            // overload later divides by distance. The selected vertices are then added with 0.
            // Dictionary.Add throws on an existing key, so this relies on FindProportion leaving
            // the selected ids out.
            var retProportion = ModifySubdiv.FindProportion(m_SubDivBodyWrapperData, distance, selectedVertexIds);

            foreach (int vert in selectedVertexIds)
            {
                retProportion.Add(vert, 0);
            }

            IPlane symPlane = null;
            if (HasSymmetry(ref symPlane))
            {
                // Each value is boxed in a one-element array. Updating a partner's entry while
                // enumerating symmetryMap then changes the array rather than the dictionary, and
                // modifying a dictionary during enumeration would throw.
                Dictionary<int, float[]> symmetryMap = new Dictionary<int, float[]>();
                Dictionary<int, float> missingPartners = new Dictionary<int, float>();

                foreach (var entry in retProportion)
                {
                    float[] value = new float[1];
                    value[0] = entry.Value;
                    symmetryMap.Add(entry.Key, value);
                }

                // Gives each pair of partners the smaller of their two values. Example: vertex 3
                // holds 0.5 and its partner 7 holds 0.2; on reaching 3, the partner is not larger,
                // so 3 becomes 0.2. Had 7 held 0.8, it would have been lowered to 0.5.
                foreach (var entry in symmetryMap)
                {
                    int symVertexId = m_SubDivBodyWrapperData.GetPartner(entry.Key);

                    // Barring partner doesn't exist, these checks try to generate symmetrical
                    // Thicken values
                    if (symVertexId != -1)
                    {
                        float[] symValue;
                        if (symmetryMap.TryGetValue(symVertexId, out symValue))
                        {
                            // Take the minimum value of the two
                            double distanceFromSelected = symValue[0];
                            if (distanceFromSelected > entry.Value[0])
                            {
                                symValue[0] = entry.Value[0];
                            }
                            else
                            {
                                float[] entryValue;
                                if (symmetryMap.TryGetValue(entry.Key, out entryValue))
                                {
                                    entryValue[0] = symValue[0];
                                }
                            }
                        }
                        else
                        {
                            // A partner outside the neighbourhood takes its partner's value, so
                            // the result covers both sides of the plane.
                            missingPartners.Add(symVertexId, entry.Value[0]);
                        }
                    }
                }

                // Rebuilds the result from the equalised arrays and then appends the missing
                // partners. A missing partner is never already a key here, since its TryGetValue
                // in symmetryMap failed and that map's keys did not change.
                retProportion.Clear();
                foreach (var entry in symmetryMap)
                {
                    retProportion.Add(entry.Key, entry.Value[0]);
                }

                foreach (var entry in missingPartners)
                {
                    retProportion.Add(entry.Key, entry.Value);
                }
            }
            return retProportion;
        }

        /// <summary>
        /// Turns the raw per-vertex values into weights for the selection and its neighbourhood.
        /// Returns null when the selection is empty or distance is not positive. Returns an empty
        /// dictionary when no selected vertex maps to an id or nothing comes back.
        /// </summary>
        public virtual Dictionary<IVertex, double> CalculateProportion(ICollection<IVertex> selectedVertices, double distance)
        {
            Dictionary<IVertex, double> dict = null;

            if (selectedVertices.Count > 0 && distance > 0)
            {
                dict = new Dictionary<IVertex, double>();

                // Convert IVertex to int
                HashSet<int> selectedVertexIds = new HashSet<int>();
                foreach (IVertex vert in selectedVertices)
                {
                    int vertId = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(vert);
                    // Vertices that do not belong to this body (id -1) are dropped.
                    if (vertId != -1)
                    {
                        selectedVertexIds.Add(vertId);
                    }
                }

                // Do proportion on ints
                Dictionary<int, float> dictBase = CalculateProportion(selectedVertexIds, distance);

                if (dictBase != null && dictBase.Count > 0)
                {
                    // Convert ints back to an IVertex
                    foreach (var pair in dictBase)
                    {
                        int vertId = pair.Key;
                        IVertex vert = m_SubDivBodyWrapperData.GetIVertexFromVertexId(vertId);
                        if (vert != null)
                        {
                            // The weight is 1 minus the value divided by distance. With distance
                            // 2, a selected vertex (value 0) gets 1.0, and a vertex at 0.5 gets
                            // 0.75.
                            double proportion = 1.0 - ((double)pair.Value / distance);
                            dict.Add(vert, proportion);
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Faces and Edges copy the data's items into a new list on each call, so callers may add
        /// to or remove from it without touching the maps. Vertices below returns the data's
        /// collection without wrapping it.
        /// </summary>
        public virtual ICollection<IFace> Faces
        {
            get
            {
                return new List<IFace>(m_SubDivBodyWrapperData.Faces());
            }
        }

        public virtual ICollection<IEdge> Edges
        {
            get
            {
                return new List<IEdge>(m_SubDivBodyWrapperData.Edges());
            }
        }

        public virtual ICollection<IVertex> Vertices
        {
            get
            {
                return m_SubDivBodyWrapperData.Vertices();
            }
        }

        /// <summary>
        /// Only the first edge in the collection is collapsed, on a new data object. Update runs
        /// whether or not the collapse succeeded, and the native result is returned.
        /// </summary>
        public virtual bool CollapseEdges(ICollection<IEdge> edgesToCollapse, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                // Get the first edge, as only one can be collapsed at a time
                var firstEdge = CollectionHelper.GetFirstMember(edgesToCollapse);
                int firstEdgeId = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(firstEdge);

                int numVerts = subDivPtr->GetNumVertices();
                int numEdges = subDivPtr->GetNumEdges();
                int numFaces = subDivPtr->GetNumFaces();

                bool success = subDivPtr->CollapseEdge(firstEdgeId);

                newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);

                return success;
            }
        }

        public virtual BodyType Type
        {
            get
            {
                return BodyType.Subdiv;
            }
        }

        public virtual IMultiValueDictionary<IFace, IEdge> DeleteFilletFaces(ICollection<IFace> fillets, RemoveFilletOptions rfo, ITracker tracker, IModelerStatus status, ref ICollection<IEdge> unmanagedEdges, bool doFailSafe, ref ICollection<ITopology> failSafeEntities)
        {
            throw new NotImplementedException("InternalBody::IBody_DeleteFilletFaces" + " Not implemented for InternalBody.");
        }
        public virtual IMultiValueDictionary<IFace, IEdge> DeleteFilletFaces2(ICollection<IFace> fillets, RemoveFilletOptions rfo, ITracker tracker, IModelerStatus status, IMultiValueDictionary<IFace, IEdge> capInfo)
        {
            throw new NotImplementedException("InternalBody::IBody_DeleteFilletFaces2" + " Not implemented for InternalBody.");
        }

        public virtual bool MakeSolidFromFaces(ICollection<IFace> faceList, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_MakeSolidFromFaces" + " Not implemented for InternalBody.");
        }

        public virtual BodyVolume FaceEncloseVolume(IFace seedFace, bool seedForward, bool fixFaceSideUse)
        {
            throw new NotImplementedException("InternalBody::IBody_FaceEncloseVolume" + " Not implemented for InternalBody.");
        }

        public virtual bool DeleteSliverFaces(ICollection<IFace> faces, double tolerance, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::IBody_DeleteSliverFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool Offset(double iOffsetDistance, bool iAllowNonManifold, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::Offset" + " Not implemented for InternalBody.");
        }

        public virtual bool OffsetFaces(ICollection<KeyValuePair<IFace, double>> faceOffsets, bool allowNonManifold, bool doRBI, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::OffsetFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool TaperFaces(ICollection<IFace> faces, IPlane partingPlane, double taperAngle, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::TaperFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool EdgeTaperFaces(ICollection<KeyValuePair<IFace, IEdge>> faceEdges, Direction taperDirection, double taperAngle, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::EdgeTaperFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool ShadowTaperFaces(ICollection<IFace> faces, Direction taperDirection, double taperAngle, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::ShadowTaperFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool CapOpening(ICollection<IEdge> laminarEdgeLoop, ITracker tracker, Box box, bool useCoverOnFailure)
        {
            throw new NotImplementedException("InternalBody::IBody_CapOpening" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IFace> IBody_CapOpening(ICollection<IEdge> laminarEdgeLoop, ISolidBody fillSheet, bool tryRemoveLoop, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_CapOpening" + " Not implemented for InternalBody.");
        }

        public virtual bool TightenEdges(ICollection<IEdge> iEdges)
        {
            throw new NotImplementedException("InternalBody::IBody_TightenEdges" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IFace> GetFaces(OblaLio.Geometry.Box box)
        {
            throw new NotImplementedException("InternalBody::GetFaces" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IEdge> GetEdges(OblaLio.Geometry.Box box)
        {
            throw new NotImplementedException("InternalBody::GetEdges" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IFace> GetNonAdjacentFaces(IFace seedFace, OblaLio.Geometry.Box box)
        {
            throw new NotImplementedException("InternalBody::GetNonAdjacentFaces" + " Not implemented for InternalBody.");
        }

        #region SelectGeometry

        /// <summary>
        /// Casts one ray from each origin along the given direction and collects
        /// the selected geometry of each ray.
        /// </summary>
        public virtual IList<IList<ISelectedGeometry>> SelectGeometry(Direction iRayDirection, double iRayRadius, ICollection<Point3D> iRayOrigins, ICollection<IFace> iFaces, bool tightTolerance, double iMaxDist, bool iNeedUV)
        {
            // Each origin becomes one Line along the shared direction and is passed to the
            // single-ray overload. Results that come back null are dropped, so the outer list can
            // be shorter than iRayOrigins and its positions need not match the origins.
            List<IList<ISelectedGeometry>> ret = new List<IList<ISelectedGeometry>>();
            foreach (var origin in iRayOrigins)
            {
                ILine ray = new Line(origin, iRayDirection);
                var selected = SelectGeometry(ray, iFaces, iMaxDist, iNeedUV);
                if (null != selected)
                {
                    ret.Add(selected);
                }
            }
            return ret;
        }

        public virtual IList<ISelectedGeometry> SelectGeometry(ILine ray, ICollection<IFace> faces, double maxDist, bool needUV)
        {
            throw new NotImplementedException("InternalBody::SelectGeometry" + " Not implemented for InternalBody.");
        }

        public virtual bool IsGeometrySelected(ILine ray, ICollection<IFace> faces, double maxDist)
        {
            throw new NotImplementedException("InternalBody::IBody_IsGeometrySelected" + " Not implemented for InternalBody.");
        }

        #endregion SelectGeometry

        #region DefeatureMethods

        public virtual bool SimplifyFaceSurface(IFace targetFace, SimplifySurfaceOptions simpOptions, ref SimplifySurfaceResults simpResults)
        {
            {
                return false;
            }
        }

        public virtual bool SimplifyFaceSurfaceModeler(IFace targetFace, ITracker tracker, double tol)
        {
            {
                return false;
            }
        }

        public virtual bool MakeFaceNormalConsistentWithSurface()
        {
            throw new NotImplementedException("InternalBody::IBody_MakeFaceNormalsConsistentWithSurface" + " Not implemented for InternalBody.");
        }

        #endregion DefeatureMethods

        #region Reprs

        public virtual IWireRendering GetWireRendering(OblaLio.RenderingMode renderingMode, OblaLio.Geometry.Matrix trans, Visibility? visibility)
        {
            {
                return null;
            }
        }

        public virtual IBodyRendering GetFacetRenderingWithText(IEnumerable<KeyValuePair<IFace, IList<IList<ISolidBody>>>> faceToText, Dictionary<IFace, Pair<bool, ICollection<ITrimmedCurve>>> creases, TessellationInfo tessellationInfo)
        {
            throw new NotImplementedException("InternalBody::IBody_GetFacetRenderingWithText" + " Not implemented for InternalBody.");
        }

        public virtual IBodyRendering GetFacetRendering(TessellationInfo bodyTessInfo, IEnumerable<KeyValuePair<IFace, TessellationInfo>> tessellationInfo)
        {
            {
                return null;
            }
        }

        public virtual void RepairEdges(ICollection<IEdge> edges)
        {
            throw new NotImplementedException("InternalBody::IBody_RepairEdges" + " Not implemented for InternalBody.");
        }

        public virtual bool GetGlobalMesh(IFacetBody fb, TessellationInfo tessellationInfo)
        {
            throw new NotImplementedException("InternalBody::IBody_GetGlobalMesh" + " Not implemented for InternalBody.");
        }

        #endregion Reprs

        public virtual bool RepairFins(ICollection<IFace> faces, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_RepairFins" + " Not implemented for InternalBody.");
        }

        public virtual bool SimplifyEdgeCurves(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_SimplifyEdgeCurves" + " Not implemented for InternalBody.");
        }

        public virtual bool DeleteEdges(ICollection<IEdge> edges, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_DeleteEdges" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IBlendedEdge> BlendEdges(ICollection<IBlendDetails> details, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_BlendEdges" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IBlendedEdge> VertexBlendEdges(ICollection<IEdge> edges, double radius, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_VertexBlendEdges" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IBlendedEdge> ChamferEdges(ICollection<IBlendDetails> details, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ChamferEdges" + " Not implemented for InternalBody.");
        }

        /// <summary>
        /// Writes each value as the face wrapper's nominal id; the attribute type is not consulted.
        /// Every key must be a SubDivFaceWrapper, or the cast throws.
        /// </summary>
        public virtual bool SetFaceAttributes(AttributeType type, IDictionary<IFace, string> faceToValue)
        {
            foreach (var item in faceToValue)
            {
                var face = (SubDivFaceWrapper)item.Key;
                face.m_NominalID = item.Value;
            }
            return true;
        }

        /// <summary>
        /// Writes each value as the edge wrapper's nominal id, whatever the attribute type. Every
        /// key must be a SubDivEdgeWrapper, or the cast throws.
        /// </summary>
        public virtual bool SetEdgeAttributes(AttributeType type, IDictionary<IEdge, string> edgeToValue)
        {
            foreach (var item in edgeToValue)
            {
                var edge = (SubDivEdgeWrapper)item.Key;
                edge.m_NominalID = item.Value;
            }
            return true;
        }

        public virtual IAssociation<IFace, int> CreateFaceIdentifiers()
        {
            throw new NotImplementedException("InternalBody::CreateFaceIdentifiers" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<ICollection<IFace>> GetFaceNetworks()
        {
            throw new NotImplementedException("InternalBody::GetFaceNetworks" + " Not implemented for InternalBody.");
        }

        /// <summary>
        /// Groups the boundary edges (edges with exactly one face) into connected sets of edges
        /// that share vertices. Returns null for a closed body. Each set is a connected component,
        /// not an ordered chain; its edges come out in HashSet order. Example: edges A (v1–v2), B
        /// (v2–v3) and C (v7–v8) give two lists, {A, B} and {C}.
        /// </summary>
        public virtual ICollection<IList<IEdge>> GetLaminarEdgeChains()
        {
            ICollection<IList<IEdge>> edgeChains = null;

            if (!IsClosedBody)
            {
                edgeChains = new List<IList<IEdge>>();
                var laminarEdges = new HashSet<IEdge>(GetLaminarEdges());
                Dictionary<IVertex, List<IEdge>> vertexDic = new Dictionary<IVertex, List<IEdge>>();

                // Indexes every boundary edge under both of its endpoints, so the search below can
                // step from a vertex to all boundary edges touching it.
                foreach (var edge in laminarEdges)
                {
                    // Add the edge under its start vertex and under its end vertex.
                    // Edges sharing a vertex end up in the same list.
                    List<IEdge> startList = null;
                    if (!vertexDic.TryGetValue(edge.Start, out startList))
                    {
                        startList = new List<IEdge>();
                        vertexDic.Add(edge.Start, startList);
                    }

                    startList.Add(edge);

                    List<IEdge> endList = null;
                    if (!vertexDic.TryGetValue(edge.End, out endList))
                    {
                        endList = new List<IEdge>();
                        vertexDic.Add(edge.End, endList);
                    }

                    endList.Add(edge);
                }

                // Find the next unvisited vertex

                HashSet<IVertex> visitedVertices = new HashSet<IVertex>();
                // Each vertex not yet visited starts a new component. The search marks every
                // vertex of a component as visited, so no component is produced twice.
                foreach (var vertexPair in vertexDic)
                {
                    if (!visitedVertices.Contains(vertexPair.Key))
                    {
                        // And then find all the connected edges
                        HashSet<IVertex> foundVertexStack = new HashSet<IVertex>();
                        HashSet<IEdge> connectEdgeSet = new HashSet<IEdge>();
                        // Put the first vertex found in the stack
                        foundVertexStack.Add(vertexPair.Key);
                        while (foundVertexStack.Count > 0)
                        {
                            // Pick up a vertex from the stack in turn
                            IVertex vertex = foundVertexStack.FirstOrDefault();
                            // The pending set works as a to-do list. Removing the picked vertex
                            // and marking it visited before expanding it keeps it from being
                            // queued again.
                            foundVertexStack.Remove(vertex);
                            visitedVertices.Add(vertex);

                            List<IEdge> vertexEdges = null;
                            if (vertexDic.TryGetValue(vertex, out vertexEdges))
                            {
                                // Every edge at the vertex joins the component, and any endpoint
                                // not yet visited is queued. The HashSet ignores a vertex queued
                                // twice.
                                foreach (var edge in vertexEdges)
                                {
                                    connectEdgeSet.Add(edge);
                                    // Add the two connected vertex of this edge to the stack for searching
                                    if (!visitedVertices.Contains(edge.Start))
                                    {
                                        foundVertexStack.Add(edge.Start);
                                    }

                                    if (!visitedVertices.Contains(edge.End))
                                    {
                                        foundVertexStack.Add(edge.End);
                                    }
                                }
                            }
                        }
                        // There are edges found connect to the start vertex
                        if (connectEdgeSet.Count > 0)
                        {
                            edgeChains.Add(new List<IEdge>(connectEdgeSet));
                        }
                    }
                }
            }
            return edgeChains;
        }

        /// <summary>
        /// Collects edges with exactly one adjacent face. IsClosedBody uses the same one-face test.
        /// </summary>
        public virtual ICollection<IEdge> GetLaminarEdges()
        {
            List<IEdge> laminarEdges = new List<IEdge>();
            foreach (var iedge in Edges)
            {
                if (iedge.Faces.Count == 1)
                    laminarEdges.Add(iedge);
            }
            return laminarEdges;
        }

        public virtual ICollection<ICollection<IFace>> GetInnerFaces()
        {
            throw new NotImplementedException("InternalBody::IBody_GetInnerFaces" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IShell> Shells
        {
            get
            {
                return new List<IShell>();
            }
        }

        public virtual ILoop EdgeListIsInnerLoop(ICollection<IEdge> edgeList)
        {
            throw new NotImplementedException("InternalBody::EdgeListIsInnerLoop" + " Not implemented for InternalBody.");
        }

        public virtual IList<IList<IFace>> PatternFaces(IList<IFace> faces, IList<Matrix> transforms, int seedIndex, bool bPatternFacesConnected, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::PatternFaces" + " Not implemented for InternalBody.");
        }
        public virtual IList<IList<IFace>> PatternFaces(IList<IFace> faces, IList<Matrix> transforms, int seedIndex, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::PatternFaces" + " Not implemented for InternalBody.");
        }


        public virtual bool ImprintBodies(IBodyWithFaces toolBody, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::ImprintBodies" + " Not implemented for InternalBody.");
        }


        public virtual bool FacesContainPoint(Point3D point, IList<IFace> faceList, IList<int> faceSense)
        {
            throw new NotImplementedException("InternalBody::FacesContainPoint" + " Not implemented for InternalBody.");
        }

        public virtual bool Tolerize(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_Tolerize" + " Not implemented for InternalBody.");
        }

        public virtual bool MoveSeams(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_MoveSeams" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IFace> ApplyEntityEntityBlend(ITopology ent1, ITopology ent2, double radius, Point3D? helpPnt, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ApplyEntityEntityBlend" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IFace> BlendFaces(ICollection<IFace> supports1, ICollection<IFace> supports2, double radius, EdgeConvexity convexity, Point3D? helpPnt, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_BlendFaces" + " Not implemented for InternalBody.");
        }

        /// <summary>
        /// Thickens the cage by the given distance.
        /// </summary>
        /// <param name="distance">The distance of the shift.</param>
        /// <param name="options">The thicken options; when null, both sides and checks are off.</param>
        /// <param name="errorInfo">Receives an unknown error when the operation fails.</param>
        public virtual bool Thicken(double distance, ThickenOptions options, ITracker tracker, IModelerStatus status, ThickenErrorInfo errorInfo)
        {
            // A null options object maps to false for all three flags. Any failure is reported as
            // ErrorType.Unknown, and a null errorInfo is allowed.
            bool success = Thicken(distance, ((null != options) ? options.BothSides : false), tracker, status, ((null != options) ? options.CheckRemoteFaceFaceIntersections : false), ((null != options) ? options.CheckResult : false));

            if (success == false && errorInfo != null)
            {
                errorInfo.Error = ThickenErrorInfo.ErrorType.Unknown;
            }

            return success;
        }

        #region Thicken

        /// <summary>
        /// Runs ThickenCage on a new data object, with the distance narrowed to float and bothSides
        /// passed on. Update runs only on success.
        /// </summary>
        public virtual bool Thicken(double distance, bool bothSides, ITracker tracker, IModelerStatus status, bool checkRemoteFaceFaceIntersections, bool checkResult)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();

                bool success = subDivPtr->ThickenCage((float)distance, true, bothSides);

                if (success)
                    newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);

                return success;
            }
        }

        public virtual void OffsetByThicken(double distance, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::IBody_OffsetByThicken" + " Not implemented for InternalBody.");
        }

        #endregion Thicken

        public virtual bool RepairSelfIntersections(ICollection<IFace> faces, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_RepairSelfIntersections" + " Not implemented for InternalBody.");
        }

        public virtual bool ExtendEdgesUptoBody(ICollection<IList<IEdge>> laminarLoops, ICollection<bool> laminarLoopConcavities, ExtendFacesetType extendType, IList<ICollection<IEdge>> resultLaminarLoops, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ExtendEdgesUptoBody" + " Not implemented for InternalBody.");
        }

        public virtual bool TransformFaces(ICollection<IFace> facesToTransform, Matrix matrix, RepairOptions repairOptions, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::IBody_TransformFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool ReplaceFaceGeometry(ICollection<IFaceGeometry> faceGeometries, ICollection<IEdgeGeometry> edgeGeometries, ICollection<IVertexGeometry> vertexGeometries, ReplaceGeometryHints hints, RepairOptions repairOptions, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::IBody_ReplaceFaceGeometry" + " Not implemented for InternalBody.");
        }

        public virtual bool ReplaceFaceSurface(IFace targetFace, ReplaceFaceOptions options, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ReplaceFaceSurface" + " Not implemented for InternalBody.");
        }

        public virtual bool ReplaceEdgeGeometry(ICollection<IEdgeGeometry> edgeGeometries, ITracker tracker)
        {
            {
                return false;
            }
        }

        public virtual bool CombineLaminarLoops(IList<IEdge> loopOne, IList<IEdge> loopTwo, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_CombineLaminarLoops" + " Not implemented for InternalBody.");
        }

        public virtual bool ExtendEdgesUpToBox(ICollection<IList<IEdge>> laminarLoops, Box pastBox, ITracker tracker, ref ICollection<IFace> newPlanarFaces)
        {
            throw new NotImplementedException("InternalBody::IBody_ExtendEdgesUpToBox" + " Not implemented for InternalBody.");
        }

        public virtual bool ExtendLaminarLoops(ICollection<IList<IEdge>> laminarLoops, double extendDistance, SheetExtendOptions extendOptions, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ExtendLaminarLoops" + " Not implemented for InternalBody.");
        }

        public virtual bool Extend(ICollection<IEdge> edges, double distance, SheetExtendOptions options, ICollection<IEdge> outEdges, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Extend" + " Not implemented for InternalBody.");
        }

        public virtual bool Extend(ICollection<IEdge> edges, double distance, ICollection<IEdge> outEdges, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Extend" + " Not implemented for InternalBody.");
        }

        public virtual bool IBody_SewEdges(ICollection<IEdge> edges, double tol, ITracker tracker, bool combineBodies, bool runMultiThreaded, bool removeSplitVertices)
        {
            throw new NotImplementedException("InternalBody::IBody_SewEdges" + " Not implemented for InternalBody.");
        }


        public virtual bool SewEdges(ICollection<KeyValuePair<IEdge, IEdge>> edgepairs, double tol, ITracker tracker, bool combineBodies, bool runMultiThreaded, bool removeSplitVertices)
        {
            throw new NotImplementedException("InternalBody::SewEdges" + " Not implemented for InternalBody.");
        }

        /// <summary>
        /// Acts on the first edge in the collection only: ShellEdge runs on a new data object,
        /// followed by Update with the counts from before.
        /// </summary>
        public virtual void DeleteMergeableEdges(ICollection<IEdge> edges, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                IEdge edge = null;

                // Grab first selected edge
                foreach (var edgesIter in edges)
                {
                    edge = edgesIter;
                    break;
                }

                int edgeId = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(edge);

                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();

                subDivPtr->ShellEdge(edgeId, true);

                newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);
            }
        }

        public virtual bool ProjectCurve(ITrimmedCurve curve, double accuracy, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ProjectCurve" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<ITrimmedCurve> GetImprintedCurves(IEnumerable<ITrimmedCurve> curves, ICollection<IFace> facesToUse)
        {
            throw new NotImplementedException("InternalBody::IBody_GetImprintedCurves" + " Not implemented for InternalBody.");
        }

        public virtual IMultiValueDictionary<ITrimmedCurve, IEdge> ImprintCurves(IEnumerable<ITrimmedCurve> curves, ICollection<IFace> facesToUse, ITracker tracker, IProgressTrackerTask progressTask)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintCurves" + " Not implemented for InternalBody.");
        }

        public virtual IMultiValueDictionary<ITrimmedCurve, IEdge> ImprintCurves(IEnumerable<ITrimmedCurve> curves, ICollection<IFace> facesToUse, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintCurves" + " Not implemented for InternalBody.");
        }

        public virtual IMultiValueDictionary<ITrimmedCurve, IEdge> ImprintCurves(IEnumerable<ITrimmedCurve> curves)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintCurves" + " Not implemented for InternalBody.");
        }

        public virtual bool ImprintWire(ISolidBody tool, double tol, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintWire" + " Not implemented for InternalBody.");
        }

        public virtual bool ImprintWire(ISolidBody tool)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintWire" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IEdgePair> ImprintBody(IBodyWithFaces tool, bool imprintOnTool, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintBody" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IEdgePair> ImprintFaces(ICollection<IFace> targetFaces, ICollection<IFace> toolFaces, bool imprintOnTool, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintFaces" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IImprintFaceResult> IBody_ImprintFaces(ICollection<IFace> targetFaces, IBodyWithFaces toolBody, ICollection<IFace> toolFaces, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ImprintFaces" + " Not implemented for InternalBody.");
        }


        public virtual CollisionType GetCollisionType(ISolidBody toolBody, Matrix transform, Matrix toolTransform)
        {
            throw new NotImplementedException("InternalBody::GetCollisionType" + " Not implemented for InternalBody.");
        }
        public virtual CollisionType GetCollisionType(ISolidBody toolBody)
        {
            throw new NotImplementedException("InternalBody::GetCollisionType" + " Not implemented for InternalBody.");
        }

        public virtual bool FinishChop(ICollection<IBodyIntersectionGraph> intersectionGraphs, ICollection<IFace> selectedFaces, ICollection<IEdge> selectedEdges, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_FinishChop" + " Not implemented for InternalBody.");
        }

        public virtual bool GetSliceIntersections(ISurface inputPlaneOrCyl, ref IBodyIntersectionGraph intGraph)
        {
            throw new NotImplementedException("InternalBody::IBody_GetSliceIntersections" + " Not implemented for InternalBody.");
        }

        public virtual ICollection<IBodyIntersectionResult> GetIntersections(Matrix targetTransform, ICollection<IFace> targetFaces, IBodyWithFaces toolBody, Matrix toolTransform, ICollection<IFace> toolFaces, double tolerance)
        {
            throw new NotImplementedException("InternalBody::IBody_GetIntersections" + " Not implemented for InternalBody.");
        }

        public virtual bool FixFaceNormals(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_FixFaceNormals" + " Not implemented for InternalBody.");
        }

        public virtual void Reverse(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_Reverse" + " Not implemented for InternalBody.");
        }

        public virtual bool DebugBody(DebugBodyOptions options, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_DebugBody" + " Not implemented for InternalBody.");
        }

        /// <summary>
        /// Returns a list of the faces of the body whose face type is rubber.
        /// </summary>
        public virtual ICollection<IFace> RubberFaces
        {
            get
            {
                return new List<IFace>();
            }
        }

        /// <summary>
        /// True unless some edge has exactly one face; the loop stops at the first such edge. A
        /// body with no edges counts as closed.
        /// </summary>
        public virtual bool IsClosedBody
        {
            get
            {
                bool isClosed = true;
                foreach (var iedge in Edges)
                {
                    int edgeFaces = iedge.Faces.Count;
                    if (edgeFaces == 1)
                    {
                        isClosed = false;
                        break;
                    }
                }
                return isClosed;
            }
        }

        public virtual bool IsValid
        {
            get
            {
                throw new NotImplementedException("InternalBody::IsValid::get" + " Not implemented for InternalBody.");
            }
        }

        public virtual void DeleteMergeableVertices(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBodyWithEdges_DeleteMergeableVertices" + " Not implemented for InternalBody.");
        }

        public virtual void SetEdgesMergeAttribute(ICollection<IEdge> edges, bool merge)
        {
        }

        public virtual void SetVerticesMergeAttribute(ICollection<IVertex> vertices, bool merge)
        {
            throw new NotImplementedException("InternalBody::SetVerticesMergeAttribute" + " Not implemented for InternalBody.");
        }

        public virtual bool QueryEdgesWithBigDihedralAngle(double angTolDegrees, ref ICollection<IEdge> edges)
        {
            throw new NotImplementedException("InternalBody::IBody_QueryEdgesWithBigDihedralAngle" + " Not implemented for InternalBody.");
        }

        public virtual bool QueryEdgesWithBigGap(double gapTol, ref ICollection<IEdge> edges, ref IList<double> gaps)
        {
            throw new NotImplementedException("InternalBody::IBody_QueryEdgesWithBigGap" + " Not implemented for InternalBody.");
        }

        public virtual bool QACheckFaces(int level, ref ICollection<IFace> badFaces)
        {
            throw new NotImplementedException("InternalBody::IBody_QACheckFaces" + " Not implemented for InternalBody.");
        }

        public virtual bool QAPreciseFacetCount(ref int count)
        {
            throw new NotImplementedException("InternalBody::IBody_QAPreciseFacetCount" + " Not implemented for InternalBody.");
        }

        public virtual bool QASurfaceControlPointCount(ref int count)
        {
            throw new NotImplementedException("InternalBody::IBody_QASurfaceControlPointCount" + " Not implemented for InternalBody.");
        }

        public virtual bool QAMedianEdgeTol(ref double tolMed, ref double tolMax)
        {
            throw new NotImplementedException("InternalBody::IBody_QAMedianEdgeTol" + " Not implemented for InternalBody.");
        }

        public virtual bool QAMedianEdgeDihedralAngleDeg(ref double ang)
        {
            throw new NotImplementedException("InternalBody::IBody_QAMedianEdgeDihedralAngleDeg" + " Not implemented for InternalBody.");
        }

        public virtual bool QAVertexTolMaxAndMedian(ref double maxTol, ref double medianTol)
        {
            throw new NotImplementedException("InternalBody::IBody_QAVertexTolMaxAndMedian" + " Not implemented for InternalBody.");
        }

        public virtual OblaLio.Geometry.Box GetExactCostlyBoundingBox(Matrix trans)
        {
            throw new NotImplementedException("InternalBody::IBody_GetExactCostlyBoundingBox" + " Not implemented for InternalBody.");
        }

        public virtual bool JournalMassProperties(string journalName)
        {
            throw new NotImplementedException("InternalBody::IBody_JournalMassProperties" + " Not implemented for InternalBody.");
        }

        public virtual bool TryGetMassProperties(ref double volumeOrArea, ref OblaLio.Geometry.Point3D centerOfMass, bool doAxes, ref IList<Pair<double, OblaLio.Geometry.Direction> > principalMomentsAndAxes, ref double relAccy)
        {
            return false;
        }

        public virtual IList<Triple<string, string, string>> GetMaterialProperties()
        {
            throw new NotImplementedException("InternalBody::IBody_GetMaterialProperties" + " Not implemented for InternalBody.");
        }
        public virtual void SetMaterialProperties(IList<Triple<string, string, string>> materialProperties)
        {
            throw new NotImplementedException("InternalBody::IBody_SetMaterialProperties" + " Not implemented for InternalBody.");
        }

        public virtual bool DoubleOut(ref double x)
        {
            throw new NotImplementedException("InternalBody::IBody_DoubleOut" + " Not implemented for InternalBody.");
        }

        public virtual void DeleteMergeableTopology(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_DeleteMergeableTopology" + " Not implemented for InternalBody.");
        }

        #region ISpatial Members

        public virtual ISolidBody Mirror(IPlane plane, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Mirror" + " Not implemented for InternalBody.");
        }

        public virtual void Scale(NonUniformScale scale, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Scale" + " Not implemented for InternalBody.");
        }

        public virtual Point3D ProjectPoint(Point3D point)
        {
            throw new NotImplementedException("InternalBody::ISpatial_ProjectPoint" + " Not implemented for InternalBody.");
        }

        public virtual Point3D ProjectPoint(Point3D point, ref ITopology topy)
        {
            throw new NotImplementedException("InternalBody::ISpatial_ProjectPoint" + " Not implemented for InternalBody.");
        }

        public virtual int RGB
        {
            get
            {
                throw new NotImplementedException("InternalBody::RGB::get" + " Not implemented for InternalBody.");
            }
            set
            {
                throw new NotImplementedException("InternalBody::RGB::set" + " Not implemented for InternalBody.");
            }
        }

        public virtual double Transparency
        {
            get
            {
                throw new NotImplementedException("InternalBody::Transparency::get" + " Not implemented for InternalBody.");
            }
            set
            {
                throw new NotImplementedException("InternalBody::Transparency::set" + " Not implemented for InternalBody.");
            }
        }

        /// <summary>
        /// IsEmpty and IsDeleted both reduce to the data reference being null, which is the state
        /// ReleaseData leaves.
        /// </summary>
        public virtual bool IsEmpty
        {
            get
            {
                return m_SubDivBodyWrapperData == null;
            }
        }

        public virtual bool IsManifold
        {
            get
            {
                throw new NotImplementedException("InternalBody::IsManifold::get" + " Not implemented for InternalBody.");
            }
        }

        public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, OblaLio.Geometry.ModelerBehavior modelerBehavior, ref Point3D extremePoint)
        {
            throw new NotImplementedException("InternalBody::IBody_TryGetExtremePoint" + " Not implemented for InternalBody.");
        }

        public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ref Point3D extremePoint)
        {
            throw new NotImplementedException("InternalBody::IBody_TryGetExtremePoint" + " Not implemented for InternalBody.");
        }

        #endregion ISpatial Members

        #region IHasAttributes Members

        /// <summary>
        /// Only NominalID is supported; every other attribute type reads as null.
        /// </summary>
        public virtual string GetAttribute(AttributeType type)
        {
            switch (type)
            {
                case AttributeType.NominalID:
                    return m_NominalID;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Other attribute types are ignored without error.
        /// </summary>
        public virtual void SetAttribute(AttributeType type, string value)
        {
            switch (type)
            {
                case AttributeType.NominalID:
                    m_NominalID = value;
                    break;
            }
        }

        /// <summary>
        /// Always clears the body's own nominal id. With Traversal.Region, it also asks every face
        /// and edge to clear theirs; vertices are not visited.
        /// </summary>
        public virtual void RemoveAttributes(Traversal traversal)
        {
            m_NominalID = null;

            if (Traversal.Region == traversal)
            {
                foreach (IFace face in Faces)
                {
                    face.RemoveAttributes(traversal);
                }

                foreach (IEdge edge in Edges)
                {
                    edge.RemoveAttributes(traversal);
                }
            }
        }

        #endregion IHasAttributes Members

        #region ITransform Members

        /// <summary>
        /// Moves the cage by transforming every vertex, with null passed as the third argument.
        /// </summary>
        public virtual void Transform(Matrix trans)
        {
            this.TransformVertices(Vertices, trans, null);
        }

        #endregion ITransform Members

        #region ITopology Members

        public virtual IAssociation<IEdge, int> CreateEdgeIdentifiers()
        {
            throw new NotImplementedException("InternalBody::CreateEdgeIdentifiers" + " Not implemented for InternalBody.");
        }

        public virtual IBody Body
        {
            get
            {
                throw new NotImplementedException("InternalBody::ITopology_Body::get" + " Not implemented for InternalBody");
            }
        }

        public virtual ITopologyExtreme GetExtreme(IFrame frame)
        {
            throw new NotImplementedException("InternalBody::ITopology_GetExtreme" + " Not implemented for InternalBody.");
        }

        public virtual IModel Model
        {
            get
            {
                throw new NotImplementedException("InternalBody::Model::get" + " Not implemented for InternalBody.");
            }
        }

        public virtual bool IsDeleted
        {
            get
            {
                return m_SubDivBodyWrapperData == null;
            }
        }

        #endregion ITopology Members

        public virtual string DebugToString()
        {
            throw new NotImplementedException("InternalBody::IDebugPrint_DebugToString" + " Not implemented for InternalBody.");
        }
        public virtual void DebugWrite()
        {
            throw new NotImplementedException("InternalBody::IDebugPrint_DebugWrite" + " Not implemented for InternalBody.");
        }

        public virtual bool ContainsPoint(Point3D point)
        {
            throw new NotImplementedException("InternalBody::ISpatial_ContainsPoint" + " Not implemented for InternalBody.");
        }

        public virtual ISolidBody SplitBeamAtPoints(Point3D[] splitPts)
        {
            throw new NotImplementedException("InternalBody::IBody_SplitBeamAtPoints" + " Not implemented for InternalBody");
        }

        #region Defeaturing

        #region Debugging

        public virtual bool CheckForBadFaceting(TessellationInfo tessellationInfo, ref ICollection<IFace> badFaces, ref ICollection<IEdge> badEdges)
        {
            throw new NotImplementedException("InternalBody::IBody_CheckForBadFaceting" + " Not implemented for InternalBody");
        }

        public virtual ICollection<IFace> CheckForGapFaces(double clearance, OblaLio.Geometry.Box box, OblaLio.Geometry.Box[] faceBoxes, ProgressTrackerTask progressTask, int stepSize, ref int counter, ref int nextStep)
        {
            throw new NotImplementedException("InternalBody::IBody_CheckForGapFaces" + " Not implemented for InternalBody");
        }

        public virtual ICollection<ITrimmedCurve> IntersectCurve(ITrimmedCurve trimCurve)
        {
            throw new NotImplementedException("InternalBody::IBody_IntersectCurve" + " Not implemented for InternalBody");
        }
        #endregion Debugging

        #region SplineConversion
        public virtual ISolidBody ConvertToSpline()
        {
            throw new NotImplementedException("InternalBody::IBody_ConvertToSpline" + " Not implemented for InternalBody");
        }
        #endregion

        #region Simplifying
        public virtual bool ReplaceEdgesWithTVertices(ICollection<IEdge> edgesToCollapse, double tolerance, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ReplaceEdgesWithTVertices" + " Not implemented for InternalBody");
        }

        public virtual bool ReduceFace(IFace face, ITracker tracker, double shapeValue, bool keepParameterization, int subDivisions)
        {
            throw new NotImplementedException("InternalBody::IBody_ReduceFace" + " Not implemented for InternalBody");
        }

        public virtual ICollection<Quadruple<IFace, Point3D[], int, int>> FindFacesToReduce(double complexity, int maxKnotNumber)
        {
            throw new NotImplementedException("InternalBody::IBody_FindFacesToReduce" + " Not implemented for InternalBody");
        }

        public virtual bool Warp(ICollection<IFace> bendFaceCopies, ICollection<IEdge> fixedEdges, ICollection<IFace> adjFaceCopies, double bendAllowance, double chordLength, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Warp" + " Not implemented for InternalBody");
        }

        public virtual bool Warp(ISurface surfaceToWarp, ISurface warpVector, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Warp" + " Not implemented for InternalBody");
        }

        public virtual bool Warp(string lawString, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Warp" + " Not implemented for InternalBody");
        }

        #region Sliver faces to delete

        public virtual ICollection<IFace> DetectSliverFaces(double tolerance)
        {
            throw new NotImplementedException("InternalBody::IBody_DetectSliverFaces" + " Not implemented for InternalBody");
        }
        #endregion

        public virtual bool RemoveTinyEdges(double tolerance, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_RemoveTinyEdges" + " Not implemented for InternalBody");
        }

        public virtual bool Repair(int repairLevel, double repairTolerance, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_Repair" + " Not implemented for InternalBody");
        }
        #endregion Simplifying

        #region Checking

        public virtual bool CheckDiscontinuities(IList<IFace> errorFaces, IList<IEdge> errorEdges)
        {
            throw new NotImplementedException("InternalBody::IBody_CheckDiscontinuities" + " Not implemented for InternalBody");
        }

        public virtual bool CheckEntities(ICollection<ITopology> entities, ModelerCheckLevel level, bool showWarnings, IList<CheckMessage> checkMessages)
        {
            throw new NotImplementedException("InternalBody::IBody_CheckEntities" + " Not implemented for InternalBody");
        }
        #endregion --- Checking

        public virtual bool Check(ModelerCheckLevel level, bool showWarnings, IList<CheckMessage> checkMessages)
        {
            return true;
        }

        public virtual bool Prune(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::Prune" + " Not implemented for InternalBody");
        }

        public virtual bool SelectivelySplit(ICollection<Pair<IFace, IFace>> facePairs, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_SelectivelyIntersect" + " Not implemented for InternalBody");
        }

        /// <summary>
        /// Shells the body with ThickenShell on a new data object and returns a map from each
        /// original face to a face added by the shell. The map pairs id m with id m + numFaces.
        /// This relies on the native call appending the new faces after the originals, in the same
        /// order. Example: a body with 6 faces maps ids 0–5 to 6–11.
        /// </summary>
        public virtual IDictionary<IFace, IFace> Shell(double offset, ICollection<IFace> pierceFaces, ITracker tracker, IModelerStatus status)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;
                int m;
                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();

                // The offset is narrowed to float, and false is passed as the second argument.
                bool completed = subDivPtr->ThickenShell((float)offset, false);
                if (completed)
                {
                    newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);
                }

                // The ids are looked up after Update, through whichever data object is current at
                // that point.
                Dictionary<IFace, IFace> ret = new Dictionary<IFace, IFace>();
                for (m = 0; m < numFaces; ++m)
                {
                    IFace face1 = m_SubDivBodyWrapperData.GetIFaceFromFaceId(m);
                    IFace face2 = m_SubDivBodyWrapperData.GetIFaceFromFaceId(m + numFaces);
                    ret.Add(face1, face2);
                }

                return ret;
            }
        }
        public virtual ISolidBody IcepakEnclosure(ITracker tracker, IList<bool> iThinOptions, ref bool oWarningNeeded)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakEnclosure" + " Not implemented for InternalBody");
        }

        public virtual bool IcepakEnclosureParameters(ITracker tracker, Matrix iTransform, ref IList<bool> oOpenSides, ref IList<double> oSideThickness)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakEnclosureParameters" + " Not implemented for InternalBody");
        }

        public virtual IList<ISolidBody> IcepakSimplify(ITracker tracker, int SimplifyLevel, Matrix transform, bool cleanup, bool split, int enforceAxis, int pointsOnArc, double lengthThreshold)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakSimplify" + " Not implemented for InternalBody");
        }

        public virtual int IcepakIdentify(ITracker tracker, bool searchForExtrusionWithCurvedEdges, Matrix transform, bool allowShelledBox)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakIdentify" + " Not implemented for InternalBody");
        }

        public virtual bool IcepakFacets(ITracker tracker, int facetQuality, Matrix transform, ref int numNodes, ref IList<double> nodes, ref int numFacets, ref IList<int> facets)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakFacets" + " Not implemented for InternalBody");
        }

        public virtual IList<ISolidBody> IcepakOpening(ITracker tracker, IFace face, bool createValidIcepakBodies)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakOpening" + " Not implemented for InternalBody");
        }

        public virtual ISolidBody IcepakFan(ITracker tracker, IFace face1, IFace face2, Matrix face1BodyTransform, Matrix face2BodyTransform, ISolidBody otherBody, ref int errorCode)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakFan" + " Not implemented for InternalBody");
        }

        public virtual ISolidBody IcepakGrilleFromOpenings(ITracker tracker, IList<ISolidBody> openings, int grilleType, ref double freeAreaRatio)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakGrilleFromOpenings" + " Not implemented for InternalBody");
        }

        public virtual ISolidBody IcepakGrilleFromPolygonalSheet(ITracker tracker, IFace faceToCreateGrill, ref double freeAreaRatio)
        {
            throw new NotImplementedException("InternalBody::IBody_IcepakGrilleFromPolygonalSheet" + " Not implemented for InternalBody");
        }

        public virtual void ConvertToSheet()
        {
            throw new NotImplementedException("InternalBody::IBody_ConvertToSheet" + " Not implemented for InternalBody");
        }

        public virtual bool CoverByAdvanced(IDictionary<IEdge, bool> loopEdgesWithTangEnforcement, bool isTangent, IList<Pair<ITrimmedCurve, bool>> guideCurves, ITracker bodyTracker, ref string message)
        {
            throw new NotImplementedException("InternalBody::IBody_CoverByAdvanced" + " Not implemented for InternalBody");
        }

        public virtual bool AssignGhostSurfaces(IMultiValueDictionary<IFace, FilletGhost> allFacesEdgesToOwnedGhosts)
        {
            throw new NotImplementedException("InternalBody::IBody_AssignGhostSurfaces" + " Not implemented for InternalBody");
        }

        public virtual bool SewNonManifold(ICollection<ISolidBody> tools, double gapWidth, ITracker tracker, IProgressTrackerTask progressTask)
        {
            throw new NotImplementedException("InternalBody::IBody_SewNonManifold" + " Not implemented for InternalBody");
        }

        /// <summary>
        /// Applies a sew handle built by SewInit. Bodies other than this one that own an edge of a
        /// found pair are first merged into this body. StitchCage then joins the cage within the
        /// handle's tolerance, and trackers hear about the faces and edges the merge added. Returns
        /// the StitchCage result.
        /// </summary>
        public virtual bool SewApply(ISewHandle handle, bool doClean, ITracker tracker, IProgressTrackerTask progressTask)
        {
            unsafe
            {
                // The handle must be the SewHandle class; the cast throws for other ISewHandle
                // types. The value from GetInitTolerance serves both as the pair-search value and
                // as the stitch tolerance.
                SewHandle sewHandle = ((SewHandle)handle);
                double gapSquared = sewHandle.GetInitTolerance();
                SubDivBodyWrapper target = GetWrapper(this);

                // Collect the other bodies taking part in the sewing
                var bodyList = new Set<ISolidBody>();

                // FindEdgePairs gets the same tolerance value that StitchCage receives later.
                IEnumerable<ISewHandleEdgePair> handleEdgePairs = handle.FindEdgePairs(gapSquared);

                foreach (var pair in handleEdgePairs)
                {
                    var sewPair = pair.GetEdgePair();

                    var edge0 = sewPair.TargetEdge;
                    var edge1 = sewPair.ToolEdge;

                    ISolidBody body0 = (ISolidBody)edge0.Body;
                    ISolidBody body1 = (ISolidBody)edge1.Body;

                    // The Set collects each foreign body once, however many pairs it takes part
                    // in.
                    if (body0 != target)
                        bodyList.Add(body0);

                    if (body1 != target)
                        bodyList.Add(body1);
                }

                // Counts taken before the merge. They mark where the edges and faces added by the
                // merge begin.
                int old_numEdges = Edges.Count;
                int old_numFaces = Faces.Count;
                ICollection<IEdge> newEdges = null;
                SubDivBodyWrapperData D;

                if (bodyList.Count > 0)
                {
                    // The merge runs with a null tracker; creation notices are sent below, after
                    // stitching, instead.
                    target.CombineDisjoint(bodyList, true, null);

                    // grab the new subDiv
                    D = m_SubDivBodyWrapperData;

                    // Keep track of the new Edges
                    newEdges = new List<IEdge>();
                    // After the merge, the current data holds the combined body, so D is that
                    // object. Edges from the old count to the combined count are the ones the
                    // merge brought in. Example: 12 edges before and 20 after gives ids 12–19.
                    int combinedNumEdges = Edges.Count;

                    int i = old_numEdges;
                    if (old_numEdges < combinedNumEdges)
                    {
                        do
                        {
                            IEdge e = m_SubDivBodyWrapperData.GetIEdgeFromEdgeId(i);
                            newEdges.Add(e);
                            ++i;
                        }
                        while (i < combinedNumEdges);
                    }
                }
                else
                {
                    // With nothing to merge, the stitch runs on a new data object, like the other
                    // edits.
                    D = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                }

                Subdivision* subDivPtr = D.SubDiv();

                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();

                // The stitch runs on D, which is either the merged current data or a new object
                // built from it.
                bool stitched = subDivPtr->StitchCage((float)gapSquared);
                if (stitched)
                {
                    // nothingCombined tells Update whether a merge happened earlier in this call.
                    // The current field is passed by ref, as in the other edits.
                    bool nothingCombined = bodyList.Count == 0;

                    D.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData, nothingCombined);

                    // Now check each new edge against the tracker
                    // and trigger notifications accordingly
                    if (bodyList.Count > 0 && null != tracker)
                    {
                        // Face Tracker notification
                        ICreateFaceTracker createFaceTracker = tracker as ICreateFaceTracker;
                        if (createFaceTracker != null && createFaceTracker.TrackCreateFace == true)
                        {
                            // numFaces is the count after the merge and before the stitch, so this
                            // range covers the faces the merge added.
                            int faceCount = old_numFaces;
                            if (old_numFaces < numFaces)
                            {
                                do
                                {
                                    IFace newFace = m_SubDivBodyWrapperData.GetIFaceFromFaceId(faceCount);
                                    createFaceTracker.OnCreateFace(newFace);
                                    ++faceCount;
                                }
                                while (faceCount < numFaces);
                            }
                        }

                        // Edge Tracker notification .. notifies only the newly added edges
                        ICreateEdgeTracker createEdgeTracker = tracker as ICreateEdgeTracker;
                        if (createEdgeTracker != null && createEdgeTracker.TrackCreateEdge == true)
                        {
                            foreach (IEdge newEdge in newEdges)
                            {
                                // Edges the stitch removed no longer have an id, so they are left
                                // out of the report.
                                int iedge_f = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(newEdge);
                                // Only edges still in the body (id not -1) are reported.
                                iedge_f += 1;
                                if (0 != iedge_f)
                                {
                                    createEdgeTracker.OnCreateEdge(newEdge);
                                }
                            }
                        }

                        tracker.Stop(null);
                    }
                }

                return stitched;
            }
        }

        public virtual bool Sew(ICollection<ISolidBody> tools, double gapWidth, bool allowNonManifold, ITracker tracker, IProgressTrackerTask progressTask)
        {
            throw new NotImplementedException("InternalBody::IBody_Sew" + " Not implemented for InternalBody");
        }

        public virtual bool SewNew(ICollection<ISolidBody> tools, double gapWidth, bool allowNonManifold, ITracker tracker, IProgressTrackerTask progressTask)
        {
            throw new NotImplementedException("InternalBody::IBody_SewNew" + " Not implemented for InternalBody");
        }

        /// <summary>
        /// Finds pairs of boundary edges whose ends lie within gapWidth of each other, both within
        /// one body and across bodies. It packs them into a SewHandle for SewApply. A null tools
        /// collection throws, each edge ends up in at most one pair, and no body is modified.
        /// </summary>
        public virtual ISewHandle SewInit(ICollection<ISolidBody> tools, double gapWidth, bool allowNonManifold, bool doPreview, ITracker tracker, IProgressTrackerTask progressTask)
        {
            unsafe
            {
                // make sure tools isn't null
                if (tools == null)
                {
                    throw new ArgumentNullException("IBody.IBody_SewInit", "ICollection<IBody> tools");
                }

                List<List<IEdge>> laminarEdgesList = new List<List<IEdge>>();
                // Distances are compared squared, which avoids square roots. Example: gapWidth 0.1
                // gives 0.01, so endpoints 0.05 apart (squared 0.0025) match.
                double gapSquared = (gapWidth * gapWidth);
                List<Tuple<IEdge, IEdge, double>> pairs = new List<Tuple<IEdge, IEdge, double>>();

                // get the inital state of the target body
                if (!IsClosedBody)
                {
                    // Each open body contributes one list and closed bodies contribute none, so a
                    // list's index does not identify a body.
                    var list = new List<IEdge>(GetLaminarEdges());
                    laminarEdgesList.Add(list);
                }

                // for each tool body collect its laminar edges in laminarEdgesList
                foreach (var toolBody in tools)
                {
                    // Tools must implement IBodyWithFacesInternal, and their boundary edges must
                    // be ISubDivEdge for the casts below.
                    IBodyWithFacesInternal toolInternal = (IBodyWithFacesInternal)toolBody;
                    if (!toolInternal.IsClosedBody)
                    {
                        var list = new List<IEdge>(toolInternal.GetLaminarEdges());
                        laminarEdgesList.Add(list);
                    }
                }

                // The first pass pairs edges within the same list. Each edge is compared only with
                // the ones after it, so no pair is tested twice.
                for (int i = 0; i < laminarEdgesList.Count; ++i)
                {
                    var firstList = laminarEdgesList[i];

                    for (int j = 0; j < firstList.Count; ++j)
                    {
                        var firstEdge = (ISubDivEdge)firstList[j];
                        if (null != firstEdge)
                        {
                            var firstEdgeStart = firstEdge.StartPtControlCage();
                            var firstEdgeEnd = firstEdge.EndPtControlCage();

                            // Two edges match when both ends line up, either in the same direction
                            // (start with start, end with end) or reversed (end with start, start
                            // with end), with each end closer than the gap.
                            for (int k = j + 1; k < firstList.Count; ++k)
                            {
                                var secondEdge = (ISubDivEdge)firstList[k];
                                if (null != secondEdge)
                                {
                                    var secondEdgeStart = secondEdge.StartPtControlCage();
                                    var secondEdgeEnd = secondEdge.EndPtControlCage();

                                    // Check distance pairings
                                    if ((Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeStart, secondEdgeStart) < gapSquared &&
                                            Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeEnd, secondEdgeEnd) < gapSquared) ||
                                        (Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeEnd, secondEdgeStart) < gapSquared &&
                                            Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeStart, secondEdgeEnd) < gapSquared))
                                    {
                                        pairs.Add(new Tuple<IEdge, IEdge, double>(firstEdge, secondEdge, gapWidth));

                                        // No longer need to search these, as we've matched them already
                                        firstList[j] = null;
                                        // Matched entries are nulled in place. The null checks
                                        // then skip them in later iterations and in the second
                                        // pass.
                                        firstList[k] = null;

                                        // There's only one match for an edge, so no need to keep searching
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The second pass pairs edges across different lists, comparing each list only
                // with the lists after it. The k loop stops as soon as the current edge is
                // matched, because its slot becomes null.
                for (int i = 0; i < laminarEdgesList.Count; ++i)
                {
                    var firstList = laminarEdgesList[i];

                    for (int j = 0; j < firstList.Count; ++j)
                    {
                        var firstEdge = (ISubDivEdge)firstList[j];
                        if (null != firstEdge)
                        {
                            var firstEdgeStart = firstEdge.StartPtControlCage();
                            var firstEdgeEnd = firstEdge.EndPtControlCage();

                            for (int k = i + 1; k < laminarEdgesList.Count && null != firstList[j]; ++k)
                            {
                                var secondList = laminarEdgesList[k];

                                for (int l = 0; l < secondList.Count; ++l)
                                {
                                    var secondEdge = (ISubDivEdge)secondList[l];
                                    if (null != secondEdge)
                                    {
                                        var secondEdgeStart = secondEdge.StartPtControlCage();
                                        var secondEdgeEnd = secondEdge.EndPtControlCage();

                                        // Check distance pairings
                                        if ((Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeStart, secondEdgeStart) < gapSquared &&
                                                Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeEnd, secondEdgeEnd) < gapSquared) ||
                                            (Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeEnd, secondEdgeStart) < gapSquared &&
                                                Point3D.GetDistanceSquaredOfTwoPoints(firstEdgeStart, secondEdgeEnd) < gapSquared))
                                        {
                                            pairs.Add(new Tuple<IEdge, IEdge, double>(firstEdge, secondEdge, gapWidth));

                                            // No longer need to search these, as we've matched them already
                                            firstList[j] = null;
                                            secondList[l] = null;

                                            // There's only one match for an edge, so no need to keep searching
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                SewHandle ret;
                // The handle's first argument is 1 when at least one pair was found and 0
                // otherwise; the pairs list is passed either way.
                if (pairs.Count > 0)
                    ret = new SewHandle(1, null, pairs, gapWidth);
                else
                    ret = new SewHandle(0, null, pairs, gapWidth);

                return ret;
            }
        }

        public virtual bool ProjectAndImprintWireBody(IBody wireToProject, ref IList<IEdge> newEdges, ITracker tracker, double tolerance)
        {
            throw new NotImplementedException("InternalBody::IBody_ProjectAndImprintWireBody" + " Not implemented for InternalBody");
        }

        public virtual bool ProjectAndImprintWireBody(IBody wireToProject, ref IList<IEdge> newEdges, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ProjectAndImprintWireBody" + " Not implemented for InternalBody");
        }

        public virtual bool ReplaceFacesWithSheet(ICollection<IFace> faces, ISolidBody sheet, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_ReplaceFacesWithSheet" + " Not implemented for InternalBody");
        }

        public virtual ISolidBody RemoveFaces(ICollection<IFace> faces, HealAction parentHealAction, HealAction childHealAction)
        {
            throw new NotImplementedException("InternalBody::IBody_RemoveFaces" + " Not implemented for InternalBody");
        }

        public virtual bool UncoverFaces(ICollection<IFace> faces)
        {
            throw new NotImplementedException("InternalBody::IBody_UncoverFaces" + " Not implemented for InternalBody");
        }

        public virtual bool HasIntersections(IBody iOtherBody, double tol)
        {
            throw new NotImplementedException("InternalBody::IBody_HasIntersections" + " Not implemented for InternalBody");
        }

        public virtual bool FormsBaffle(IBody surface, Matrix transform, Matrix surfaceTransform, double tol)
        {
            throw new NotImplementedException("InternalBody::IBody_FormsBaffle" + " Not implemented for InternalBody");
        }

        /// <summary>
        /// Converts the faces with ConvertToCAD and merges the results into one body. The first
        /// body returned becomes the target, and the rest are combined into it with
        /// CombineDisjoint. Returns null when conversion yields no body.
        /// </summary>
        public virtual ISolidBody CopyFaces(ICollection<IFace> faces, ITracker tracker)
        {
            ISolidBody ret = null;
            List<IFace> facesList = new List<IFace>(faces);
            ICollection<ISolidBody> convertedBodies = ConvertToCAD(facesList, tracker, null, true);

            if (convertedBodies.Count > 0)
            {
                var bodiesList = new List<ISolidBody>();

                //get the only body and make it as the target
                //put the other bodies into tool collection

                foreach (var body in convertedBodies)
                {
                    // The enumeration order of the converted bodies decides the target: the first
                    // one becomes the result.
                    if (ret == null)
                    {
                        ret = body;
                    }
                    else
                    {
                        bodiesList.Add(body);
                    }
                }

                //Combine the other bodies into the target
                if (bodiesList.Count > 0)
                    ((IBodyOperations<ISolidBody>)ret).CombineDisjoint(bodiesList, true, null);
            }

            return ret;
        }

        public virtual ICollection<ISolidBody> CopyFaces2(ICollection<IFace> faces, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_CopyFaces2" + " Not implemented for InternalBody");
        }

        /// <summary>
        /// Same merge as CopyFaces, but ConvertToCAD receives no tracker.
        /// </summary>
        public virtual ISolidBody CopyFacesIntoNewBody(ICollection<IFace> faces)
        {
            ISolidBody ret = null;
            List<IFace> facesList = new List<IFace>(faces);

            ICollection<ISolidBody> allBodies = ConvertToCAD(facesList, null, null, true);

            if (allBodies.Count > 0)
            {
                var bodiesList = new List<ISolidBody>();

                //get the only body and make it as the target
                //put the other bodies into tool collection

                foreach (var body in allBodies)
                {
                    if (ret == null)
                    {
                        ret = body;
                    }
                    else
                    {
                        bodiesList.Add(body);
                    }
                }

                //Combine the other bodies into the target
                if (bodiesList.Count > 0)
                    ((IBodyOperations<ISolidBody>)ret).CombineDisjoint(bodiesList, true, null);
            }

            return ret;
        }

        public virtual bool SeparateEachFace(ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_SeparateEachFace" + " Not implemented for InternalBody");
        }

        public virtual ISolidBody SeparateFaces(ICollection<IFace> faces, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_SeparateFaces" + " Not implemented for InternalBody");
        }

        public virtual bool SnapTangnet(IFace face1, IFace face2, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_SnapTangent" + " Not implemented for InternalBody");
        }

        public virtual bool DeformableMovePoint(ICollection<IFace> affectedFaces, IFace pointFace, Point3D point, Point3D targetPoint, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_DeformableMovePoint" + " Not implemented for InternalBody");
        }

        public virtual bool DeformableReplaceEdge(IEdge edge, ITrimmedCurve target, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_DeformableReplaceEdge" + " Not implemented for InternalBody");
        }

        public virtual bool Glue(ISolidBody tool, ICollection<IFace> toolFaces, ICollection<IFace> targetFaces, ITracker tracker, IModelerStatus modelerStatus)
        {
            throw new NotImplementedException("InternalBody::IBody_Glue" + " Not implemented for InternalBody");
        }

        /// <summary>
        /// Appends each tool's subdivision to a new data object and creates wrappers for the ids
        /// added. It reports new faces and edges, records the undo step and makes the new data
        /// current. Every tool must be a SubDivBodyWrapper. Returns true whenever nothing throws.
        /// </summary>
        public virtual bool CombineDisjoint(ICollection<ISolidBody> tools, bool keepTargetFirst, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDivPtr = null;

                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                subDivPtr = newData.SubDiv();

                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();

                // The wrapper creation after this loop assumes each combine appends its ids after
                // the existing ones.
                foreach (var tool in tools)
                {
                    SubDivBodyWrapper wrapper = (SubDivBodyWrapper)tool;
                    Subdivision* toolSubDiv = wrapper.GetSubDivBody();

                    subDivPtr->CombineDisjoint(toolSubDiv);
                }

                if (subDivPtr != null)
                {
                    int newNumFaces = subDivPtr->GetNumFaces();
                    int newNumEdges = subDivPtr->GetNumEdges();
                    int newNumVerts = subDivPtr->GetNumVertices();

                    // Create wrappers for the topology added by the combine
                    for (int faceId = numFaces; faceId < newNumFaces; ++faceId)
                    {
                        // Example: 6 faces before and 10 after create wrappers for ids 6–9. The
                        // same range is reported to the face tracker below.
                        IFace face = new SubDivFaceWrapper(GetWrapper(this));
                        newData.AddItem(face, faceId);
                    }

                    for (int edgeId = numEdges; edgeId < newNumEdges; ++edgeId)
                    {
                        IEdge edge = new SubDivEdgeWrapper(GetWrapper(this));
                        newData.AddItem(edge, edgeId);
                    }

                    for (int vertexId = numVerts; vertexId < newNumVerts; ++vertexId)
                    {
                        IVertex vertex = new SubDivVertexWrapper(GetWrapper(this));
                        newData.AddItem(vertex, vertexId);
                    }

                    // New vertices get wrappers but no notice; only the face and edge creation
                    // trackers are called.
                    if (null != tracker)
                    {
                        tracker.Start(null);

                        ICreateFaceTracker createFaceTracker = tracker as ICreateFaceTracker;
                        if (createFaceTracker != null && createFaceTracker.TrackCreateFace)
                        {
                            for (int faceId = numFaces; faceId < newNumFaces; ++faceId)
                            {
                                createFaceTracker.OnCreateFace(newData.GetIFaceFromFaceId(faceId));
                            }
                        }

                        ICreateEdgeTracker createEdgeTracker = tracker as ICreateEdgeTracker;
                        if (createEdgeTracker != null && createEdgeTracker.TrackCreateEdge)
                        {
                            for (int edgeId = numEdges; edgeId < newNumEdges; ++edgeId)
                            {
                                createEdgeTracker.OnCreateEdge(newData.GetIEdgeFromEdgeId(edgeId));
                            }
                        }
                    }

                    // The undo recording and the swap run with or without a tracker. With one,
                    // they fall between Start and Stop.
                    SubDivUndoable.Instance.RecordChange(GetWrapper(this), m_SubDivBodyWrapperData, newData);
                    m_SubDivBodyWrapperData = newData;

                    if (null != tracker)
                    {
                        tracker.Stop(null);
                    }
                }
            }
            return true;
        }

        public virtual bool DeletePieces(ICollection<IFace> seedFaces, ITracker tracker)
        {
            throw new NotImplementedException("InternalBody::IBody_DeletePieces" + " Not implemented for InternalBody");
        }

        public virtual ICollection<ISolidBody> SeparateDisjoint(bool rearrangeLumps)
        {
            return CollectionHelper.CreateNonNull(new ISolidBody[0]);
        }

        #region BooleanMethods

        public virtual bool Fuse(ICollection<ISolidBody> tools, bool allowNonManifold, bool allowDisjoint, bool mergeImprinted, ITracker tracker, ref bool wouldBeNonManifold, IModelerStatus modelerStatus)
        {
            throw new NotImplementedException("InternalBody::IBody_Fuse" + " Not implemented for InternalBody");
        }

        public virtual bool Fuse(ICollection<ISolidBody> tools, bool allowNonManifold, bool allowDisjoint, bool mergeImprinted, ITracker tracker, IModelerStatus modelerStatus)
        {
            throw new NotImplementedException("InternalBody::IBody_Fuse" + " Not implemented for InternalBody");
        }

        public virtual bool Merge(ICollection<ISolidBody> tools, MergeBodiesOptions mergeOptions, ITracker tracker, IModelerStatus modelerStatus, ref BooleanFailureInfo info)
        {
            throw new NotImplementedException("InternalBody::IBody_Merge" + " Not implemented for InternalBody");
        }

        public virtual bool Merge(ICollection<ISolidBody> tools, MergeBodiesOptions mergeOptions, ITracker tracker, IModelerStatus modelerStatus)
        {
            throw new NotImplementedException("InternalBody::IBody_Merge" + " Not implemented for InternalBody");
        }

        public virtual ICollection<ISolidBody> SeparateManifold(SeparateOptions options)
        {
            throw new NotImplementedException("InternalBody::IBody_SeparateManifold" + " Not implemented for InternalBody");
        }

        #endregion BooleanMethods

        public virtual bool PointDistance(IEnumerable<Point3D> pts, int numPts, ref IList<double> distances, ref IList<Point3D> outPts, ProgressTrackerTask progressTracker, TessellationInfo ti)
        {
            throw new NotImplementedException("InternalBody::IBody_PointDistance" + " Not implemented for InternalBody");
        }

        public virtual bool GetNonManifoldTopology(ref ICollection<IEdge> edges, ref ICollection<IVertex> vertices)
        {
            edges = new List<IEdge>();
            vertices = new List<IVertex>();

            return false;
        }

        public virtual bool AnyRubberTopology(ICollection<ITopology> topology)
        {
            throw new NotImplementedException("InternalBody::IBody_AnyRubberTopology" + " Not implemented for InternalBody");
        }
        #endregion Defeaturing

        #region ISolidBody Members

        /// <summary>
        /// Creates a separate body from a new data object. Its maps are cleared and refilled with
        /// fresh wrappers, owned by the new SubDivBodyWrapper, for every face, edge and vertex id,
        /// counted from this body's subdivision. Copy trackers receive each original face and edge
        /// paired with its copy.
        /// </summary>
        public virtual ISolidBody Copy(ITracker tracker)
        {
            unsafe
            {
                Subdivision* topoSubdiv;
                SubDivBodyWrapper subDivBodyWrapper;

                // Create a Brand New SubDivBodyWrapperData
                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                InternalBody newInternalBody = new InternalBody(newData);
                subDivBodyWrapper = new SubDivBodyWrapper(newInternalBody);

                // The maps are cleared before any wrapper is added, so afterwards each id is bound
                // only to a wrapper owned by the copy.
                newData.ClearDictionaries();

                // The counts come from this body's subdivision, which relies on the new data
                // holding the same number of faces, edges and vertices.
                topoSubdiv = m_SubDivBodyWrapperData.SubDiv();

                if (null != tracker)
                {
                    tracker.Start(null);
                }

                int faceId = 0;
                int numv;

                // Create all of the clean faces for the copy
                {
                    int numfaces = topoSubdiv->GetNumFaces();

                    if (faceId < numfaces)
                    {
                        do
                        {
                            IFace face = new SubDivFaceWrapper(subDivBodyWrapper);
                            newInternalBody.m_SubDivBodyWrapperData.AddItem(face, faceId);
                            ++faceId;
                        }
                        while (faceId < numfaces);
                    }
                }

                // Face copy notices go out only if the tracker implements ICopyFaceTracker and its
                // TrackCopyFace flag is on.
                ICopyFaceTracker copyTracker = tracker as ICopyFaceTracker;
                if (copyTracker != null && copyTracker.TrackCopyFace)
                {
                    List<IFace> facesList = new List<IFace>(Faces);
                    List<IFace> newFacesList = new List<IFace>(subDivBodyWrapper.Faces);
                    int faceIndex = 0;
                    // Old and new faces are paired by position in their Faces lists. This relies
                    // on both data objects enumerating faces in the same id order; for example,
                    // the third face of each list forms one pair.
                    foreach (IFace iface in newFacesList)
                    {
                        copyTracker.OnCopyFace(facesList[faceIndex++], iface);
                    }
                }

                // Create all of the edge for the copy
                int edgeId = 0;

                // Create all of the edges
                {
                    int numedges = topoSubdiv->GetNumEdges();

                    if (edgeId < numedges)
                    {
                        do
                        {
                            IEdge edge = new SubDivEdgeWrapper(subDivBodyWrapper);
                            newInternalBody.m_SubDivBodyWrapperData.AddItem(edge, edgeId);
                            ++edgeId;
                        }
                        while (edgeId < numedges);
                    }
                }

                // Edges are paired by position the same way, once all edge wrappers of the copy
                // exist.
                ICopyEdgeTracker copyEdgeTracker = tracker as ICopyEdgeTracker;
                if (copyEdgeTracker != null && copyEdgeTracker.TrackCopyEdge)
                {
                    List<IEdge> edgesList = new List<IEdge>(Edges);
                    List<IEdge> newEdgesList = new List<IEdge>(subDivBodyWrapper.Edges);

                    int edgeIndex = 0;
                    foreach (IEdge iedge in newEdgesList)
                    {
                        copyEdgeTracker.OnCopyEdge(edgesList[edgeIndex++], iedge);
                    }
                }

                int vertexNo = 0;

                // Create all of the vertex for the copy
                {
                    // Vertex wrappers are created last, and vertices have no copy notice.
                    numv = topoSubdiv->GetNumVertices();

                    if (vertexNo < numv)
                    {
                        do
                        {
                            IVertex vertex = new SubDivVertexWrapper(subDivBodyWrapper);
                            newInternalBody.m_SubDivBodyWrapperData.AddItem(vertex, vertexNo);
                            ++vertexNo;
                        }
                        while (vertexNo < numv);
                    }
                }


                if (null != tracker)
                {
                    tracker.Stop(null);
                }

                return subDivBodyWrapper;
            }
        }

        public virtual bool Boolean(ISolidBody tool, BooleanOperation operation, BooleanOptions options, ITracker tracker, IModelerStatus status)
        {
            throw new NotImplementedException("InternalBody::IBody_Boolean" + " Not implemented for SubDivBody");
        }

        public virtual bool Boolean(ISolidBody tool, BooleanOperation operation, BooleanOptions options, ITracker tracker, IModelerStatus status, ref BooleanFailureInfo failType)
        {
            throw new NotImplementedException("InternalBody::Boolean" + " Not implemented for SubDivBody");
        }

        public virtual int PieceCount
        {
            get
            {
                // Always 1
                return 1;
            }
        }

        public virtual int RegionCount
        {
            get
            {
                // Always 2
                return 2;
            }
        }
        #endregion ISolidBody Members

        #endregion ISubDivBodyInternal Members

        #region DeleteMethods

        /// <summary>
        /// Only the disposing path releases the data; a call with false does nothing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseData();
            }
        }

        /// <summary>
        /// Must run while the owning wrapper is being disposed, as the assertions check. The delete
        /// is recorded with the undo service before the data reference is cleared, so the record is
        /// made while the body still has its data.
        /// </summary>
        private void ReleaseData()
        {
            SubDivBodyWrapper wrapper = GetWrapper(this);
            Debug.Assert(wrapper != null);
            Debug.Assert(wrapper.IsDisposing);

            SubDivUndoable.Instance.RecordDelete(wrapper);

            // Thrash the data
            m_SubDivBodyWrapperData = null;
        }

        /// <summary>
        /// Dispose entry point. SuppressFinalize tells the runtime not to run a finalizer for this
        /// object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion DeleteMethods
    }
}
