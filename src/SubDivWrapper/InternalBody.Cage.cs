using OblaLio;
using OblaLio.Geometry;
using OblaLio.Modeler;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SubDivWrapper
{
    internal partial class InternalBody
    {
        /// <summary>
        /// Most steps a fit to a mesh takes before it gives up.
        /// </summary>
        private const int FitSteps = 100;

        /// <summary>
        /// Samples per side of the grid that a face's limit surface becomes in a CAD face.
        /// </summary>
        private const int CadGrid = 5;

        internal InternalBody(SubDivBodyWrapperData data)
        {
            m_key = (int)SubDivUndoable.GetNextKey();
            m_SubDivBodyWrapperData = data;
        }

        /// <summary>
        /// Writes the cage, without labels, to the file named by the ANSI string.
        /// </summary>
        internal static unsafe bool dumpHandle(sbyte* fileName, Subdivision* subDiv)
        {
            using (var sw = new StreamWriter(new string(fileName)))
            {
                SubDivCageIO.WriteCage(sw, subDiv, f => null, e => null);
            }
            return true;
        }

        /// <summary>
        /// Writes the cage with the face and edge labels; closes the writer when close is true and
        /// otherwise only flushes it, leaving the stream open.
        /// </summary>
        internal unsafe void SaveDataToStream(StreamWriter sw, bool close)
        {
            var data = m_SubDivBodyWrapperData;
            SubDivCageIO.WriteCage(sw, data.SubDiv(),
                f => data.GetIFaceFromFaceId(f).GetAttribute(AttributeType.NominalID),
                e => data.GetIEdgeFromEdgeId(e).GetAttribute(AttributeType.NominalID));
            sw.Flush();
            if (close)
                sw.Close();
        }

        /// <summary>
        /// Adds the edges of the faces round a vertex.
        /// </summary>
        private static unsafe void OneRingEdges(HashSet<int> edges, int vertexId, Subdivision* subDiv)
        {
            var faces = new HashSet<int>();
            OneRingFaces(faces, vertexId, subDiv);
            foreach (int f in faces)
                for (int i = 0; i < subDiv->GetFaceSize(f); i++)
                    edges.Add(subDiv->GetFaceEdge(f, i));
            for (int i = 0; i < subDiv->GetVertexNumEdges(vertexId); i++)
                edges.Add(subDiv->GetVertexEdge(vertexId, i));
        }

        /// <summary>
        /// Adds the faces round a vertex.
        /// </summary>
        private static unsafe void OneRingFaces(HashSet<int> faces, int vertexId, Subdivision* subDiv)
        {
            for (int i = 0; i < subDiv->GetVertexNumFaces(vertexId); i++)
                faces.Add(subDiv->GetVertexFace(vertexId, i));
        }

        /// <summary>
        /// After an edit of the current data in place: wrappers for the new ids (no undo record), and
        /// the new faces together with the faces that share an edge with them.
        /// </summary>
        private unsafe List<IFace> GetNewOrModifiedFacesAfterInPlaceOperation(int numFaces, int numEdges, int numVerts)
        {
            m_SubDivBodyWrapperData.Update(null, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData, false);
            Subdivision* subDiv = m_SubDivBodyWrapperData.SubDiv();
            var faces = new HashSet<int>();
            for (int f = 0; f < subDiv->GetNumFaces(); f++)
            {
                // a new face may refill a removed face's id: it is known by a new edge
                bool isNew = f >= numFaces;
                for (int i = 0; i < subDiv->GetFaceSize(f); i++)
                    isNew |= subDiv->GetFaceEdge(f, i) >= numEdges;
                if (!isNew)
                    continue;
                faces.Add(f);
                for (int i = 0; i < subDiv->GetFaceSize(f); i++)
                {
                    int e = subDiv->GetFaceEdge(f, i);
                    for (int k = 0; k < subDiv->GetEdgeNumFaces(e); k++)
                        faces.Add(subDiv->GetEdgeFace(e, k));
                }
            }
            return faces.OrderBy(f => f).Select(f => m_SubDivBodyWrapperData.GetIFaceFromFaceId(f)).ToList();
        }

        /// <summary>
        /// Each face's limit surface sampled on a grid becomes a face of a CAD body: one body for all
        /// the faces with stitch, otherwise one per face. The progress tracker, when given, is stepped
        /// once a face; an abort gives no bodies.
        /// </summary>
        public virtual ICollection<ISolidBody> ConvertToCAD(List<IFace> faces, ITracker tracker, IProgressTrackerTask progressTracker, bool stitch)
        {
            unsafe
            {
                if (progressTracker != null)
                    new SubdivWrapperProgress(progressTracker);
                var bodies = new List<ISolidBody>();
                foreach (SubDivFaceWrapper face in faces)
                {
                    if (progressTracker != null && SubdivWrapperProgress.Progress(1, null) == -1)
                        return new List<ISolidBody>();
                    var points = new Point3D[CadGrid * CadGrid];
                    for (int j = 0; j < CadGrid; j++)
                        for (int i = 0; i < CadGrid; i++)
                            points[j * CadGrid + i] = face.EvalProportion(i / (CadGrid - 1.0), j / (CadGrid - 1.0)).Point;
                    if (!stitch || bodies.Count == 0)
                        bodies.Add(new CadBody());
                    ((CadBody)bodies[bodies.Count - 1]).Faces.Add(new CadFace(CadGrid, CadGrid, points));
                }
                return bodies;
            }
        }

        /// <summary>
        /// Marks the triangles that CreateSubDivFromMeshFinalize turns into singularities.
        /// </summary>
        public virtual void CreateSubDivFromMeshAddSingularities(ICollection<int> triangleIndices, ITracker tracker)
        {
            unsafe
            {
                foreach (int triangle in triangleIndices)
                    m_SubDivBodyWrapperData.SubDiv()->MarkFace(triangle);
            }
        }

        public virtual HashSet<int> GetSingularityTriangleIndices()
        {
            unsafe
            {
                Subdivision* subDiv = m_SubDivBodyWrapperData.SubDiv();
                return new HashSet<int>(Enumerable.Range(0, subDiv->GetNumFaces()).Where(f => subDiv->IsFaceMarked(f)));
            }
        }

        private static double[] FacetPoints(IFacetBody facetBody)
        {
            return facetBody.Points.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
        }

        /// <summary>
        /// Moves the cage vertices until every vertex's limit position lies within fitTolerance of the
        /// facet body. False when the fit does not get there or is aborted; the cage is then unchanged.
        /// </summary>
        public virtual bool FitToMesh(IFacetBody facetBody, double fitTolerance, ITracker tracker, IProgressTrackerTask progressTracker, string message)
        {
            unsafe
            {
                if (progressTracker != null)
                    new SubdivWrapperProgress(progressTracker);
                IntPtr text = message == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(message);
                try
                {
                    return EditCopy(tracker, p => ((Subdivision*)p)->FitToMesh(FacetPoints(facetBody), facetBody.Triangles.ToArray(), fitTolerance, FitSteps,
                        progressTracker == null ? null : &SubdivWrapperProgress.Progress, (sbyte*)text));
                }
                finally
                {
                    Marshal.FreeHGlobal(text);
                }
            }
        }

        /// <summary>
        /// One Laplace pass over the cage, then the limit positions pulled back onto the facet body.
        /// </summary>
        public virtual bool SubDLaplace(IFacetBody facetBody, ITracker tracker)
        {
            bool fitted = false;
            unsafe
            {
                EditCopy(tracker, p =>
                {
                    ((Subdivision*)p)->Laplace();
                    fitted = ((Subdivision*)p)->FitToMesh(FacetPoints(facetBody), facetBody.Triangles.ToArray(), Accuracy.FitTolerance, FitSteps, null, null);
                    return true;
                });
            }
            return fitted;
        }

        private unsafe Point3D CagePosition(int vertexId)
        {
            var p = stackalloc double[3];
            m_SubDivBodyWrapperData.SubDiv()->GetPosition(vertexId, p);
            return new Point3D(p[0], p[1], p[2]);
        }

        /// <summary>
        /// The cage edges and vertices of the given faces, of all faces when none are given.
        /// </summary>
        public virtual IBodyRendering GetControlCageRendering(ICollection<IFace> faces, TessellationInfo tessellationInfo)
        {
            unsafe
            {
                Subdivision* subDiv = m_SubDivBodyWrapperData.SubDiv();
                var faceIds = faces == null || faces.Count == 0
                    ? Enumerable.Range(0, subDiv->GetNumFaces())
                    : faces.Select(f => m_SubDivBodyWrapperData.GetFaceIdFromIFace(f));
                var edges = new SortedSet<int>();
                var vertices = new SortedSet<int>();
                foreach (int f in faceIds)
                    for (int i = 0; i < subDiv->GetFaceSize(f); i++)
                    {
                        edges.Add(subDiv->GetFaceEdge(f, i));
                        vertices.Add(subDiv->GetFaceVertex(f, i));
                    }
                var rendering = new WireRendering();
                foreach (int e in edges)
                    rendering.Segments.Add(new[] { CagePosition(subDiv->GetEdgeVertex(e, 0)), CagePosition(subDiv->GetEdgeVertex(e, 1)) });
                foreach (int v in vertices)
                    rendering.Points.Add(CagePosition(v));
                return rendering;
            }
        }

        /// <summary>
        /// Records the new data for undo and swaps it in, telling the tracker of the faces and edges
        /// it changed.
        /// </summary>
        private void CommitChange(SubDivBodyWrapperData newData, HashSet<int> affectedFaces, HashSet<int> affectedEdges, ITracker tracker)
        {
            SubDivUndoable.Instance.RecordChange(GetWrapper(this), m_SubDivBodyWrapperData, newData);
            m_SubDivBodyWrapperData = newData;
            GetWrapper(this).ClearVertexCache();
            if (tracker == null)
                return;
            tracker.Start(null);
            IChangeFaceTracker changeTracker = tracker as IChangeFaceTracker;
            if (changeTracker != null && changeTracker.TrackChangeFace)
                foreach (var faceId in affectedFaces)
                    changeTracker.OnChangeFace(newData.GetIFaceFromFaceId(faceId));
            IChangeEdgeTracker changeEdgeTracker = tracker as IChangeEdgeTracker;
            if (changeEdgeTracker != null && changeEdgeTracker.TrackChangeEdge)
                foreach (var edgeId in affectedEdges)
                    changeEdgeTracker.OnChangeEdge(newData.GetIEdgeFromEdgeId(edgeId));
            tracker.Stop(null);
        }

        /// <summary>
        /// Moves each vertex to its given position; with a symmetry plane, a moved vertex's partner
        /// that is not given a position itself goes to the mirror position.
        /// </summary>
        public virtual bool TransformVertices(IDictionary<IVertex, Point3D> vertexToPosDic, ITracker tracker)
        {
            unsafe
            {
                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                Subdivision* subDivPtr = newData.SubDiv();
                IPlane plane = newData.SymmetryPlane();
                var positions = new Dictionary<int, Point3D>();
                foreach (var pair in vertexToPosDic)
                    positions[newData.GetVertexIdFromIVertex(pair.Key)] = pair.Value;
                foreach (var pair in positions.ToList())
                {
                    int partner = newData.GetPartner(pair.Key);
                    if (plane != null && partner != -1 && !positions.ContainsKey(partner))
                    {
                        Vector offset = plane.Direction * Vector.Dot(plane.Direction, pair.Value - plane.Origin);
                        positions[partner] = pair.Value - offset * 2;
                    }
                }

                HashSet<int> affectedEdges = new HashSet<int>();
                HashSet<int> affectedFaces = new HashSet<int>();
                foreach (var pair in positions)
                {
                    subDivPtr->SetPosition(pair.Key, pair.Value.X, pair.Value.Y, pair.Value.Z);
                    OneRingEdges(affectedEdges, pair.Key, subDivPtr);
                    OneRingFaces(affectedFaces, pair.Key, subDivPtr);
                }
                CommitChange(newData, affectedFaces, affectedEdges, tracker);
                return true;
            }
        }

        /// <summary>
        /// Moves the vertices by the distance along their cage vertex normals.
        /// </summary>
        public virtual bool TransformVertices(ICollection<IVertex> vertices, double offsetDistance, ITracker tracker)
        {
            unsafe
            {
                Subdivision* subDiv = m_SubDivBodyWrapperData.SubDiv();
                var n = stackalloc double[3];
                var positions = new Dictionary<IVertex, Point3D>();
                foreach (var vertex in vertices)
                {
                    int id = m_SubDivBodyWrapperData.GetVertexIdFromIVertex(vertex);
                    subDiv->GetVertexNormal(id, n);
                    positions[vertex] = CagePosition(id) + new Vector(n[0], n[1], n[2]) * offsetDistance;
                }
                return TransformVertices(positions, tracker);
            }
        }

        public virtual bool TransformVertices(ICollection<IVertex> vertices, Matrix trans, ITracker tracker)
        {
            var positions = new Dictionary<IVertex, Point3D>();
            foreach (var vertex in vertices)
                positions[vertex] = trans * CagePosition(m_SubDivBodyWrapperData.GetVertexIdFromIVertex(vertex));
            return TransformVertices(positions, tracker);
        }

        /// <summary>
        /// Shows each cage edge on the visual breakpoint.
        /// </summary>
        public virtual void ShowControlCage(VisualBreakpoint vb)
        {
            unsafe
            {
                Subdivision* subDiv = m_SubDivBodyWrapperData.SubDiv();
                for (int e = 0; e < subDiv->GetNumEdges(); e++)
                    vb.ShowSegment(CagePosition(subDiv->GetEdgeVertex(e, 0)), CagePosition(subDiv->GetEdgeVertex(e, 1)));
            }
        }

        /// <summary>
        /// The cage vertex positions in id order.
        /// </summary>
        public virtual Vector3f[] GetControlCage()
        {
            unsafe
            {
                int count = m_SubDivBodyWrapperData.SubDiv()->GetNumVertices();
                return Enumerable.Range(0, count).Select(CagePosition).Select(p => new Vector3f((float)p.X, (float)p.Y, (float)p.Z)).ToArray();
            }
        }

        /// <summary>
        /// Runs a kernel edit on a copy of the data and, when it succeeds, swaps the copy in through
        /// Update.
        /// </summary>
        private unsafe bool EditCopy(ITracker tracker, Func<IntPtr, bool> edit)
        {
            SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
            Subdivision* subDivPtr = newData.SubDiv();
            int numFaces = subDivPtr->GetNumFaces();
            int numEdges = subDivPtr->GetNumEdges();
            int numVerts = subDivPtr->GetNumVertices();
            bool success = edit((IntPtr)subDivPtr);
            if (success)
                newData.Update(tracker, numFaces, numEdges, numVerts, GetWrapper(this), ref m_SubDivBodyWrapperData);
            else
                newData.Dispose();
            return success;
        }

        private int[] FaceIds(IEnumerable<IFace> faces)
        {
            return faces.Select(f => m_SubDivBodyWrapperData.GetFaceIdFromIFace(f)).ToArray();
        }

        /// <summary>
        /// Two faces with the same number of sides are removed and joined by a ring of quads; faces
        /// between the first and the last place a ring at their centroids.
        /// </summary>
        public virtual bool Bridge(List<IFace> faces, ITracker tracker)
        {
            int[] ids = FaceIds(faces);
            unsafe
            {
                return EditCopy(tracker, p => ((Subdivision*)p)->BridgeFaces(ids));
            }
        }

        public virtual List<IFace> BridgeInPlace(ICollection<IFace> faces)
        {
            unsafe
            {
                Subdivision* subDivPtr = m_SubDivBodyWrapperData.SubDiv();
                int numFaces = subDivPtr->GetNumFaces();
                int numEdges = subDivPtr->GetNumEdges();
                int numVerts = subDivPtr->GetNumVertices();
                if (!subDivPtr->BridgeFaces(FaceIds(faces)))
                    return null;
                return GetNewOrModifiedFacesAfterInPlaceOperation(numFaces, numEdges, numVerts);
            }
        }

        /// <summary>
        /// Laminar edges extruded by the distance along the vertex normals, one quad per edge.
        /// </summary>
        public virtual bool Extrude(ICollection<IEdge> edges, double dist, ITracker tracker)
        {
            int[] ids = edges.Select(e => m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(e)).ToArray();
            unsafe
            {
                return EditCopy(tracker, p => ((Subdivision*)p)->ExtrudeEdges(ids, dist));
            }
        }

        /// <summary>
        /// The face region lifted by the distance along its normals, side quads joining it to the rest.
        /// </summary>
        public virtual bool Extrude(List<IFace> faces, double dist, ITracker tracker)
        {
            int[] ids = FaceIds(faces);
            unsafe
            {
                return EditCopy(tracker, p => ((Subdivision*)p)->ExtrudeFaces(ids, dist));
            }
        }

        /// <summary>
        /// Steps each edge's crease factor by one, clamped to the range 0 to 10, as CreaseVertices does
        /// for vertices.
        /// </summary>
        public virtual bool CreaseEdges(ICollection<IEdge> edges, bool more, ITracker tracker)
        {
            return CreaseEdges(edges, current => Math.Clamp(current + (more ? 1.0f : -1.0f), 0, 10), tracker);
        }

        /// <summary>
        /// Sets every given edge to this exact factor.
        /// </summary>
        public virtual bool CreaseEdges(ICollection<IEdge> edges, int creaseFactor, ITracker tracker)
        {
            return CreaseEdges(edges, current => creaseFactor, tracker);
        }

        private bool CreaseEdges(ICollection<IEdge> edges, Func<float, float> nextFactor, ITracker tracker)
        {
            unsafe
            {
                SubDivBodyWrapperData newData = new SubDivBodyWrapperData(m_SubDivBodyWrapperData);
                Subdivision* subDivPtr = newData.SubDiv();
                HashSet<int> affectedEdges = new HashSet<int>();
                HashSet<int> affectedFaces = new HashSet<int>();
                foreach (IEdge iedge in edges)
                {
                    int edgeId = m_SubDivBodyWrapperData.GetEdgeIdFromIEdge(iedge);
                    float current = subDivPtr->GetEdgeCreaseFactor(edgeId);
                    float next = nextFactor(current);
                    if (next != current)
                    {
                        subDivPtr->SetEdgeCreaseFactor(edgeId, next);
                        affectedEdges.Add(edgeId);
                        for (int i = 0; i < subDivPtr->GetEdgeNumFaces(edgeId); i++)
                            affectedFaces.Add(subDivPtr->GetEdgeFace(edgeId, i));
                    }
                }
                CommitChange(newData, affectedFaces, affectedEdges, tracker);
                return true;
            }
        }

        /// <summary>
        /// Legacy ASCII VTK polydata: the cage points and its faces as polygons.
        /// </summary>
        public virtual void SaveCageDataAsVTK(string filename)
        {
            unsafe
            {
                Subdivision* subDiv = m_SubDivBodyWrapperData.SubDiv();
                int numFaces = subDiv->GetNumFaces();
                using (var sw = new StreamWriter(filename))
                {
                    sw.WriteLine("# vtk DataFile Version 3.0");
                    sw.WriteLine("SubD control cage");
                    sw.WriteLine("ASCII");
                    sw.WriteLine("DATASET POLYDATA");
                    sw.WriteLine("POINTS " + subDiv->GetNumVertices() + " float");
                    foreach (var p in Enumerable.Range(0, subDiv->GetNumVertices()).Select(CagePosition))
                        sw.WriteLine(string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(x => x.ToString("R", CultureInfo.InvariantCulture))));
                    int size = Enumerable.Range(0, numFaces).Sum(f => subDiv->GetFaceSize(f) + 1);
                    sw.WriteLine("POLYGONS " + numFaces + " " + size);
                    for (int f = 0; f < numFaces; f++)
                        sw.WriteLine(subDiv->GetFaceSize(f) + " " + string.Join(" ", Enumerable.Range(0, subDiv->GetFaceSize(f)).Select(i => subDiv->GetFaceVertex(f, i))));
                }
            }
        }

        public virtual void SetDisplayStyle(SubDivDisplayStyle subDivDisplayStyle)
        {
            m_SubDivDisplayStyle = subDivDisplayStyle;
        }
    }
}
