using OblaLio.Geometry;
using OblaLio.Modeler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SubDivWrapper;

namespace OblaLio.Modeler
{
    /// <summary>
    /// Subdivision surface
    /// </summary>
    [Serializable]
    public partial class SubDivBodyWrapper : BodyWrapper, ISubDivBody, System.Runtime.Serialization.ISerializable
    {
        #region Method

        /// <summary>
        /// Sets the data of the body wrapper.
        /// </summary>
        /// <param name="data"></param>
        internal void SetData(SubDivBodyWrapperData data)
        {
            // The cast throws InvalidCastException if modelerBody is not an InternalBody. The
            // methods below that cast modelerBody to InternalBody or ISubDivBodyInternal follow
            // the same rule.
            unsafe
            {
                ((InternalBody)modelerBody).SetData(data);
            }
        }

        /// <summary>
        /// Gets the data of the body wrapper.
        /// </summary>
        /// <returns></returns>
        internal SubDivBodyWrapperData GetData()
        {
            unsafe
            {
                // The data is obtained from the InternalBody each time this is called.
                return ((InternalBody)modelerBody).GetData();
            }
        }

        /// <summary>
        /// Load cage data from a Stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ISubDivBody LoadSubDivData(Stream stream)
        {
            // The StreamReader reads from the stream's current position, using UTF-8 unless a byte
            // order mark says otherwise.
            StreamReader sr = new StreamReader(stream);
            return LoadSubDivData(sr);
        }

        /// <summary>
        /// Load cage data from a file.
        /// </summary>
        /// <param name="filename">Full path to the cage data file.</param>
        /// <returns></returns>
        public static ISubDivBody LoadSubDivData(string filename)
        {
            // The file must exist and be readable, otherwise the StreamReader constructor throws.
            StreamReader sr = new StreamReader(filename);

            return LoadSubDivData(sr);
        }

        /// <summary>
        /// Reads the cage and collects two metadata lists, then creates one wrapper per face, edge
        /// and vertex index, in that order. The wrappers are added to the body data under their
        /// index k.
        /// </summary>
        internal static unsafe ISubDivBody LoadSubDivData(StreamReader sr)
        {
            List<string> faceLabels = new List<string>();
            List<string> edgeLabels = new List<string>();
            InternalBody ib = SubDivCageIO.ReadDataFromStream(sr, true, faceLabels, edgeLabels);
            // The constructor registers the wrapper with ib before any element wrapper is created
            // for it.
            var result = new SubDivBodyWrapper(ib);
            var data = ib.GetData();
            var sd = data.SubDiv();
            // Face k is labelled with faceLabels[k], so faceLabels must hold at least one entry per
            // index of this loop, or the indexer throws.
            for (int k = 0; k < SubDivCageIO.NumFaces(sd); k++)
            {
                var sdf = new SubDivFaceWrapper(result);
                data.AddItem(sdf, k);
                ((IHasAttributes)sdf).SetAttribute(AttributeType.NominalID, faceLabels[k]);
            }
            // Edge k is labelled with edgeLabels[k], with the same rule as for faces: edgeLabels needs
            // an entry for every index of this loop.
            for (int k = 0; k < SubDivCageIO.NumEdges(sd); k++)
            {

                var sde = new SubDivEdgeWrapper(result);
                data.AddItem(sde, k);
                ((IHasAttributes)sde).SetAttribute(AttributeType.NominalID, edgeLabels[k]);
            }
            // Vertices get wrappers but no Label attribute.
            for (int k = 0; k < SubDivCageIO.NumVertices(sd); k++)
            {

                var sdv = new SubDivVertexWrapper(result);
                data.AddItem(sdv, k);
            }
            return result;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// serialized constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        /// <remarks>This constructor is required to serialize objects</remarks>
        public SubDivBodyWrapper(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            unsafe
            {
                // succeeded becomes true only after every wrapper has been added. Any exception on
                // the way leaves it false, so Dispose runs in the finally block and the exception
                // still propagates.
                bool succeeded = false;
                try
                {
                    // GetObjectData adds exactly one value, "stream", so any other member count is
                    // treated as an unexpected case.
                    if (info == null || info.MemberCount != 1)
                        Debug.UnexpectedCase();

                    // GetValue throws SerializationException if "stream" is absent. The as cast
                    // yields null when the stored value is not a Stream.
                    var stream = info.GetValue("stream", typeof(System.IO.Stream)) as System.IO.Stream;
                    if (stream == null || !stream.CanRead)
                        Debug.UnexpectedCase();

                    // The writer can leave the stream positioned after the cage data, so reading
                    // restarts at 0. The stream must therefore be seekable, and the cage data has
                    // to start at its beginning.
                    stream.Position = 0;
                    var sr = new System.IO.StreamReader(stream);
                    List<string> faceLabels = new List<string>();
                    List<string> edgeLabels = new List<string>();
                    InternalBody ib = SubDivCageIO.ReadDataFromStream(sr, false, faceLabels, edgeLabels);
                    // This constructor does not hand the body to the base constructor, so
                    // modelerBody is assigned here. It must be set before RegisterWrapper and
                    // before any wrapper below is built with this instance.
                    modelerBody = ib;

                    InternalBody.RegisterWrapper(this, ib);
                    var data = ib.GetData();
                    Subdivision* sd = data.SubDiv();
                    // Face, edge and vertex wrappers are built in the same order and with the same
                    // indices as in LoadSubDivData. Unlike that method, no Label attributes are
                    // set from the metadata lists here.
                    for (int k = 0; k < SubDivCageIO.NumFaces(sd); k++)
                    {
                        var sdf = new SubDivFaceWrapper(this);
                        data.AddItem(sdf, k);
                    }
                    for (int k = 0; k < SubDivCageIO.NumEdges(sd); k++)
                    {

                        var sde = new SubDivEdgeWrapper(this);
                        data.AddItem(sde, k);
                    }
                    for (int k = 0; k < SubDivCageIO.NumVertices(sd); k++)
                    {

                        var sdv = new SubDivVertexWrapper(this);
                        data.AddItem(sdv, k);
                    }
                    succeeded = true;
                }
                finally
                {
                    // Dispose releases the partly built body before the exception leaves the
                    // constructor.
                    if (!succeeded) Dispose();
                }
            }

        }

        /// <summary>
        /// Create a new SubDivBodyWrapper
        /// </summary>
        /// <param name="internalBody"></param>
        public SubDivBodyWrapper(ISolidBodyInternal internalBody)
            : base(internalBody)
        {
            unsafe
            {
                bool succeeded = false;
                try
                {
                    // If registration throws, succeeded stays false and Dispose runs before the
                    // exception leaves the constructor.
                    InternalBody.RegisterWrapper(this, (InternalBody)internalBody);
                    succeeded = true;
                }
                finally
                {
                    if (!succeeded) Dispose();
                }
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// The finalizer takes the Dispose(false) path, which runs only DisposeUnmanaged and never
        /// base.Dispose.
        /// </summary>
        ~SubDivBodyWrapper() { Dispose(false); }

        private void DisposeManaged()
        {
            // The disposing path also runs the unmanaged cleanup, so an explicit Dispose covers
            // both kinds of cleanup.
            DisposeUnmanaged();
        }

        private void DisposeUnmanaged()
        {
        }

        /// <summary>
        /// Clears the vertex position cache so that absolute positions are refreshed
        /// when needed.
        /// </summary>
        public void ClearVertexCache()
        {
            // Every vertex is cast to SubDivVertexWrapper, and the cast throws if any vertex is of
            // another type. Only the flag is reset here; no position is recomputed.
            foreach (var v in Vertices)
                ((SubDivVertexWrapper)v).isPositionUpToDate = false;            
        }
        #endregion
        #region Properties
        /// <summary>
        /// Returns the ModelerImplementation of the body wrapper (value is 3).
        /// </summary>
        public override ModelerImplementation ModelerImplementation
        {
            get
            {
                return ModelerImplementation.SubD;
            }
        }
        #endregion
        /// <summary>
        /// Load cage data from an .obj file. Every block of vertices followed by faces
        /// is turned into a separate SubDivision body.
        /// </summary>
        /// <param name="filename">Path to the .obj file</param>
        /// <returns>A collection containing the SubDivision bodies that have been loaded.</returns>
        public static ICollection<ISubDivBody> LoadSubDivDataFromObj(string filename)
        {
            String line;

            // Read the file line by line.
            using StreamReader file = new StreamReader(filename);
            String[] linewords;

            List<float> coords = new List<float>();

            List<int> indices = new List<int>();
            List<int> vClass = new List<int>();
            // Face lines number the vertices of the whole file; this many belong to earlier blocks.
            int vertexOffset = 0;
            List<ISubDivBody> subdbodies = new List<ISubDivBody>();

            
            // A file is split into blocks. Consecutive "v" lines and the "f" lines after them form
            // one block, and a "v" line that follows faces closes the block. For example, v v v f
            // v v v f yields two blocks and up to two bodies.
            while((line = file.ReadLine()) != null)
            {
                // Splitting on single spaces turns repeated spaces into empty words, which the
                // loops below skip.
                linewords = line.Split(' ');
                // Only the exact words "v" and "f" are handled. "vn", "vt", comments and any line
                // starting with a space are ignored.
                if (linewords[0] == "v")
                {
                    // vertex - we have read a face block
                    if (indices.Count > 0)
                    {
                        
                        // create a body from the face block
                        ISubDivBody nextbod = null;
                        // A block that fails to convert is logged and dropped, and the following
                        // blocks are still read. The result can therefore hold fewer bodies than
                        // the file has blocks, or none at all.
                        try
                        {
                            // try to create SubD body
                            nextbod = CreateSubDivFromData(coords.ToArray(), indices.ToArray(), vClass.ToArray(), true);
                        }
                        catch (Exception exc)
                        {
                            Debug.WriteLine(exc.Message);
                            nextbod = null;
                        }
                        
                        // if succeeded then store
                        if (nextbod != null)
                        {
                            subdbodies.Add(nextbod);
                        }
                        // reset our store for the next face block
                        vertexOffset += coords.Count / 3;
                        coords.Clear();
                        // The stores are cleared whether or not the block produced a body, so a
                        // failed block never leaks into the next one.
                        indices.Clear();
                        vClass.Clear();
                    }
                    // store the coord details
                    int ncoords = 0;
                    // At most three non-empty values are kept per vertex. "v 1 2 3 1" adds 1, 2
                    // and 3, and the fourth value is ignored.
                    for (int i = 1; i < linewords.Length; ++i)
                    {
                        if (linewords[i] == "")
                            continue;
                        coords.Add(float.Parse(linewords[i], System.Globalization.CultureInfo.InvariantCulture));
                        ++ncoords;

                        // only 3 coord per vertex
                        if (ncoords == 3)
                        {
                            // Stopping at three keeps coords at exactly three floats per vertex,
                            // as long as every "v" line carries at least three values.
                            break;
                        }
                    }
                }
                else if (linewords[0] == "f")
                {
                    // face
                    int faceVertexCount = 0;
                    for (int i = 1; i < linewords.Length; ++i)
                    {
                        if (linewords[i] == "")
                            continue;

                        // For a word like "7/2/5" or "7//5", the first non-empty part is used,
                        // which gives index 6 in both cases.
                        if (linewords[i].Contains("/"))
                        {
                            var indexParts = linewords[i].Split('/');
                            for (int j = 0; j < indexParts.Length; ++j)
                            {
                                if (indexParts[j] != "")
                                {
                                    // File indices start at 1 and stored indices start at 0, hence
                                    // the minus one; the earlier blocks' vertices are skipped.
                                    indices.Add(int.Parse(indexParts[j])-1-vertexOffset);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // "f 1 2 3 4" adds indices 0, 1, 2 and 3 in the first block.
                            indices.Add(int.Parse(linewords[i])-1-vertexOffset);
                        }
                        ++faceVertexCount;
                    }
                    // vClass records how many indices each face added, so indices is read in
                    // consecutive runs. Faces "f 1 2 3" and "f 1 3 4 5" give vClass [3, 4] and 7
                    // indices, and the sum of vClass always equals indices.Count.
                    vClass.Add(faceVertexCount);
                }
            }

            // The reader is closed before the final conversion. Every line has been consumed by
            // this point.
            file.Close();
            ISubDivBody finalbod;
            // The block still open at end of file is converted here. This runs even when that
            // block is empty, for instance when the file has no lines; any exception is logged and
            // nothing is added.
            try
            {
                // try to create SubDBody
                finalbod = CreateSubDivFromData(coords.ToArray(), indices.ToArray(), vClass.ToArray(), true);
            }
            catch (Exception exc)
            {
                OblaLio.Debug.WriteLine(exc.Message);
                finalbod = null;
            }
            if (finalbod != null)
            {
                subdbodies.Add(finalbod);
            }
            return subdbodies;
        }
        #region SubD methods
        /// <summary>
        /// Get the colour of a SubDivision surface.
        /// </summary>
        /// <returns></returns>
        public static System.Drawing.Color SubDColor()
        {
            // FromArgb with three arguments sets alpha to 255, so this is the opaque colour R 177,
            // G 154, B 124.
            return System.Drawing.Color.FromArgb(177, 154, 124);
        }

        /// <summary>
        /// Gets a rendering of the control cage.
        /// </summary>
        /// <param name="faces"></param>
        /// <param name="tessellationInfo"></param>
        /// <returns></returns>
        public virtual IBodyRendering GetControlCageRendering(System.Collections.Generic.ICollection<IFace> faces,TessellationInfo tessellationInfo)
        {
            return ((ISubDivBodyInternal)modelerBody).GetControlCageRendering(faces, tessellationInfo);
        }
        
        /// <summary>
        /// Moves the given vertices using the dictionary.   The dictionary
        /// specifies the new poisition for each vertex.
        /// </summary>
        /// <param name="vertexToPosDic"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool TransformVertices(System.Collections.Generic.IDictionary<IVertex, OblaLio.Geometry.Point3D> vertexToPosDic, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).TransformVertices(vertexToPosDic, tracker);
        }

        /// <summary>
        /// Moves the vertices in the normal direction and distance given.
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="offsetDistance"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool TransformVertices(System.Collections.Generic.ICollection<IVertex> vertices, double offsetDistance, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).TransformVertices(vertices, offsetDistance, tracker);
        }

        /// <summary>
        /// Moves the vertices by the given transformation.
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="trans"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool TransformVertices(System.Collections.Generic.ICollection<IVertex> vertices, Matrix trans, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).TransformVertices(vertices, trans, tracker);
        }

        /// <summary>
        /// Shows the control cage for the body if a body is being tessellated during render
        /// boundary visualization then shows its control cage.
        /// </summary>
        /// <param name="vb"></param>
        public virtual void ShowControlCage(VisualBreakpoint vb)
        {
            ((ISubDivBodyInternal)modelerBody).ShowControlCage(vb);
        }

        /// <summary>
        /// Get the control cage for the SubD body.
        /// </summary>
        /// <returns></returns>
        public virtual Vector3f[] GetControlCage()
        {
            return ((ISubDivBodyInternal)modelerBody).GetControlCage();
        }

        /// <summary>
        /// Bridge by creating a new face between the two edges - the edges must not be neighbours
        /// and the faces neighbouring the edges must all have the same number of edges.
        /// </summary>
        /// <param name="edge1"></param>
        /// <param name="edge2"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool Bridge(IEdge edge1, IEdge edge2, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).Bridge(edge1, edge2, tracker);
        }

        /// <summary>
        /// For two disjoint faces this creates a mesh with the boundaries of the faces
        /// bridging in a mesh pattern with the faces (which must have the same number of
        /// edges on each one) filled with a subdivision level determined by their subdivision level.
        /// For more than two faces the centroid of each of the faces is calculated and the centroids are
        /// connected in the order of input of the faces and then mesh bridged with the faces.
        /// </summary>
        /// <param name="faces"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool Bridge(System.Collections.Generic.List<IFace> faces, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).Bridge(faces, tracker);
        }

        /// <summary>
        /// Split an edge so that we get a line of creased edges
        /// terminating at new singularities.
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool Split(IEdge edge, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).Split(edge, tracker);
        }

        /// <summary>
        /// Do a smoothing step on the cage.
        /// </summary>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool SubDivide(ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).SubDivide(tracker);
        }

        /// <summary>
        /// Extrude the edges by the distance given along the normals.
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="dist"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool Extrude(System.Collections.Generic.ICollection<IEdge> edges, double dist, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).Extrude(edges, dist, tracker);
        }

        /// <summary>
        /// Extrude the edges of the faces.
        /// </summary>
        /// <param name="faces"></param>
        /// <param name="dist"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool Extrude(System.Collections.Generic.List<IFace> faces, double dist, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).Extrude(faces, dist, tracker);
        }

        /// <summary>
        /// Put a crease on the edges.
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="more"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool CreaseEdges(System.Collections.Generic.ICollection<IEdge> edges, bool more, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).CreaseEdges(edges, more, tracker);
        }

        /// <summary>
        /// Put crease on the edges using the given crease factor.  Values range between OblaLio.Geometry.SubD.SubDQuadMeshSettings.CREASE_MIN_FACTOR
        /// the crease mechanism has an effect on the cage as long as its value lies between
        /// these values inclusive.  Using the value of SubDQuadMeshSettings.CREASE_MAX_FACTOR
        /// completely reverses the crease.
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="creaseFactor"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool CreaseEdges(System.Collections.Generic.ICollection<IEdge> edges, int creaseFactor, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).CreaseEdges(edges, creaseFactor, tracker);
        }

        /// <summary>
        /// Put a crease on the edges using the given crease factor without
        /// creating a new body. Values range between OblaLio.Geometry.SubD.SubDQuadMeshSettings.CREASE_MIN_FACTOR
        /// the crease mechanism has an effect on the cage as long as its value lies between
        /// these values inclusive.  Using the value of SubDQuadMeshSettings.CREASE_MAX_FACTOR
        /// completely reverses the crease.
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="creaseFactor"></param>
        /// <returns></returns>
        public virtual bool CreaseEdgesInPlace(System.Collections.Generic.ICollection<IEdge> edges, int creaseFactor)
        {
            return ((ISubDivBodyInternal)modelerBody).CreaseEdgesInPlace(edges, creaseFactor);
        }

        /// <summary>
        /// Put a crease on the vertices without
        /// creating a new body. Values range between OblaLio.Geometry.SubD.SubDQuadMeshSettings.CREASE_MIN_FACTOR
        /// and OblaLio.Geometry.SubD.SubDQuadMeshSettings.CREASE_MAX_FACTOR.  The crease mechanism has an effect 
        /// on the cage as long as its value lies between these values inclusive.  Using the value of
        /// SubDQuadMeshSettings.CREASE_MAX_FACTOR completely reverses the crease.
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="creaseFactor"></param>
        /// <returns></returns>
        public virtual bool CreaseVerticesInPlace(System.Collections.Generic.ICollection<IVertex> vertices, int creaseFactor)
        {
            return ((ISubDivBodyInternal)modelerBody).CreaseVerticesInPlace(vertices, creaseFactor);
        }

        /// <summary>
        /// Performs a bridging mesh but does not create a new body
        /// </summary>
        /// <param name="faces"></param>
        /// <returns></returns>
        public virtual System.Collections.Generic.List<IFace> BridgeInPlace(System.Collections.Generic.ICollection<IFace> faces)
        {
            return ((ISubDivBodyInternal)modelerBody).BridgeInPlace(faces);
        }

        /// <summary>
        /// Performs a bridging mesh but does not create a new body.
        /// All faces affected by the bridging are returned.
        /// </summary>
        /// <param name="edges"></param>
        /// <returns></returns>
        public virtual System.Collections.Generic.List<IFace> BridgeInPlace(System.Collections.Generic.ICollection<IEdge> edges)
        {
            return ((ISubDivBodyInternal)modelerBody).BridgeInPlace(edges);
        }
        

        /// <summary>
        /// Combine body using all the edges and points of each body.
        /// </summary>
        /// <param name="otherBodies"></param>
        /// <returns></returns>
        public virtual bool CombineDisjointInPlace(System.Collections.Generic.ICollection<ISolidBody> otherBodies)
        {
            return ((ISubDivBodyInternal)modelerBody).CombineDisjointInPlace(otherBodies);
        }

        /// <summary>
        /// Put a crease on the vertices.
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="creaseFactor"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool CreaseVertices(System.Collections.Generic.ICollection<IVertex> vertices, int creaseFactor, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).CreaseVertices(vertices, creaseFactor, tracker);
        }

        /// <summary>
        /// Put a crease on the vertices.
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="more"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool CreaseVertices(System.Collections.Generic.ICollection<IVertex> vertices, bool more, ITracker tracker)
        {
            return ((ISubDivBodyInternal)modelerBody).CreaseVertices(vertices, more, tracker);
        }

        /// <summary>
        /// Get the index of a face on this body
        /// </summary>
        /// <param name="iFace"></param>
        /// <returns></returns>
        public virtual int GetFaceIndex(IFace iFace)
        {
            return ((InternalBody)modelerBody).GetFaceIndex(iFace);
        }

        /// <summary>
        /// Convert a face index back to its IFace
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual IFace GetIFaceFromIndex(int index)
        {
            // This forwards to the same call as GetIFaceFromFaceId, so both take the same id.
            return ((InternalBody)modelerBody).GetIFaceFromFaceId(index);
        }

        /// <summary>
        /// Convert sub d faces to CAD faces/tilings
        /// </summary>
        /// <param name="faces"></param>
        /// <param name="tracker"></param>
        /// <param name="progressTracker"></param>
        /// <param name="stitch"></param>
        /// <returns></returns>
        public virtual System.Collections.Generic.ICollection<ISolidBody> ConvertToCAD(System.Collections.Generic.List<OblaLio.Modeler.IFace> faces, OblaLio.Modeler.ITracker tracker, OblaLio.IProgressTrackerTask progressTracker, bool stitch)
        {
            return ((InternalBody)modelerBody).ConvertToCAD(faces, tracker, progressTracker, stitch);
        }

        /// <summary>
        /// Get the edge index of an edge
        /// </summary>
        /// <param name="iEdge"></param>
        /// <returns></returns>
        public virtual int GetEdgeIndex(IEdge iEdge)
        {
            // This forwards to the same call as GetEdgeIdFromIEdge, so the two return the same
            // value for an edge.
            return ((InternalBody)modelerBody).GetEdgeIdFromIEdge(iEdge);
        }

        /// <summary>
        /// Convert an edge id back to an IEdge
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual IEdge GetIEdgeFromIndex(int index)
        {
            // This forwards to the same call as GetIEdgeFromEdgeId, so both take the same id.
            return ((InternalBody)modelerBody).GetIEdgeFromEdgeId(index);
        }

        /// <summary>
        /// Collapse all edges in the edgesToCollapse argument to points.  Adjust cage.
        /// </summary>
        /// <param name="edgesToCollapse"></param>
        /// <param name="tracker"></param>
        /// <returns></returns>
        public virtual bool CollapseEdges(System.Collections.Generic.ICollection<IEdge> edgesToCollapse, ITracker tracker)
        {
            return ((InternalBody)modelerBody).CollapseEdges(edgesToCollapse, tracker);
        }

        /// <summary>
        /// Convert a vertex index back to its IVertex
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual IVertex GetIVertexFromIndex(int index)
        {
            // This forwards to the same call as GetIVertexFromVertexId, so both take the same id.
            return ((InternalBody)modelerBody).GetIVertexFromVertexId(index);
        }

        /// <summary>
        /// Get the index of a vertex on this body
        /// </summary>
        /// <param name="vertex"></param>
        /// <returns></returns>
        public virtual int GetVertexIndex(IVertex vertex)
        {
            // This forwards to the same call as GetVertexIdFromIVertex, so the two return the same
            // value for a vertex.
            return ((InternalBody)modelerBody).GetVertexIdFromIVertex(vertex);
        }
        
        /// <summary>
        /// Saves the cage data into the serialization info.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // A Stream passed through StreamingContext.Context is used as the target. Otherwise a
            // new MemoryStream is created. Either way the stream object itself is stored, and
            // deserialization rewinds it to 0 before reading.
            Stream stream = context.Context as System.IO.Stream;
            if (stream==null)
            {
                stream = new System.IO.MemoryStream();
            }

            ((ISubDivBodyInternal)modelerBody).SaveCageData(stream);
            // The key must match the "stream" read back by the serialization constructor, and it
            // must be the only value added, because that constructor checks for exactly one
            // member.
            info.AddValue("stream", stream);
        }

        /// <summary>
        /// Get the edge corresponding to edgeId
        /// </summary>
        /// <param name="edgeId"></param>
        /// <returns></returns>
        public virtual IEdge GetIEdgeFromEdgeId(int edgeId)
        {
            return ((InternalBody)modelerBody).GetIEdgeFromEdgeId(edgeId);
        
        }

        /// <summary>
        /// Get the edgeid of edge on this body
        /// </summary>
        /// <param name="edge"></param>
        /// <returns></returns>
        public virtual int GetEdgeIdFromIEdge(IEdge edge)
        {
            return ((InternalBody)modelerBody).GetEdgeIdFromIEdge(edge);
        }
        
        /// <summary>
        /// Get the face corresponding to faceId
        /// </summary>
        /// <param name="faceId"></param>
        /// <returns></returns>
        public virtual IFace GetIFaceFromFaceId(int faceId)
        {
            return ((InternalBody)modelerBody).GetIFaceFromFaceId(faceId);

        }

        /// <summary>
        /// Get the FaceId of a face on this body
        /// </summary>
        /// <param name="face"></param>
        /// <returns></returns>
        public virtual int GetFaceIdFromIFace(IFace face)
        {
            return ((InternalBody)modelerBody).GetFaceIdFromIFace(face);
        }

        /// <summary>
        /// Get the IVertex corresponding to vertexId
        /// </summary>
        /// <param name="vertexId"></param>
        /// <returns></returns>
        public virtual IVertex GetIVertexFromVertexId(int vertexId)
        {
            return ((InternalBody)modelerBody).GetIVertexFromVertexId(vertexId);

        }

        /// <summary>
        /// Get the VertexId of a vertex on this body
        /// </summary>
        /// <param name="vertex"></param>
        /// <returns></returns>
        public virtual int GetVertexIdFromIVertex(IVertex vertex)
        {
            return ((InternalBody)modelerBody).GetVertexIdFromIVertex(vertex);
        }
        /// <summary>
        /// Get an IEdge From a tag
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual IEdge GetIEdgeFromTag(int key)
        {
            // The lookup goes through a static member of SubDivEdgeWrapper and passes nothing from
            // this body.
            return SubDivEdgeWrapper.GetIEdgeFromTag(key);
        }

        /// <summary>
        /// Returns the underlying subdivision of this body.
        /// </summary>
        /// <returns></returns>
        public unsafe Subdivision* GetSubDivBody()
        {
            // The result is a raw pointer, so callers need an unsafe context to use it.
            return ((InternalBody)modelerBody).GetSubDivBody();
        }
        /// <summary>
        /// Get the display style assigned to this body.
        /// </summary>
        /// <returns>The display style of this body.</returns>
        public virtual SubDivDisplayStyle GetDisplayStyle()
        {
            return ((ISubDivBodyInternal)modelerBody).GetDisplayStyle();
        }

        /// <summary>
        /// Set the display style for this body.
        /// </summary>
        /// <param name="subDivDisplayStyle">The display style to use.</param>
        public virtual void SetDisplayStyle(SubDivDisplayStyle subDivDisplayStyle)
        {
            ((ISubDivBodyInternal)modelerBody).SetDisplayStyle(subDivDisplayStyle);
        }

        /// <summary>
        /// Saves the cage data to a given Stream - writes in the scdoc 
        /// disc file format.
        /// </summary>
        /// <param name="stream"></param>
        public virtual void SaveCageData(System.IO.Stream stream)
        {
            ((ISubDivBodyInternal)modelerBody).SaveCageData(stream);
        }

        /// <summary>
        /// Saves the cage data to a given filename - writes in the scdoc 
        /// disc file format.
        /// </summary>
        /// <param name="filename"></param>
        public virtual void SaveCageData(string filename)
        {
            ((ISubDivBodyInternal)modelerBody).SaveCageData(filename);
        }

        /// <summary>
        /// Saves the cage data to a given filename - writes in the .vtk 
        /// disc file format.
        /// </summary>
        /// <param name="filename"></param>
        public virtual void SaveCageDataAsVTK(string filename)
        {
            ((ISubDivBodyInternal)modelerBody).SaveCageDataAsVTK(filename);
        }

        /// <summary>
        /// Do not call unless you are calling CreateSubDivFromMeshFinalize. Creates the next level of singular vertices
        /// on a SubDsurface produced by SubDConvert.CreateSubDFromMesh.
        /// </summary>
        /// <param name="triangleIndices">List of trianle indices we want to make singularities on in the next round.</param>
        /// <param name="tracker">Tracker object to track any changes.</param>
        public virtual void CreateSubDivFromMeshAddSingularities(System.Collections.Generic.ICollection<int> triangleIndices, OblaLio.Modeler.ITracker tracker)
        {
            ((InternalBody)modelerBody).CreateSubDivFromMeshAddSingularities(triangleIndices, tracker);
        }

        /// <summary>
        /// Do not call this directly - used by SubDConvert.CreateSubDFromMesh.
        /// </summary>
        /// <param name="tracker">track any changes</param>
        /// <param name="preferTjunctions"></param>
        /// <param name="tol"></param>
        public virtual void CreateSubDivFromMeshFinalize(OblaLio.Modeler.ITracker tracker, bool preferTjunctions, double tol)
        {
            ((InternalBody)modelerBody).CreateSubDivFromMeshFinalize(tracker, preferTjunctions, tol);
        }

        /// <summary>
        /// Used by SubD from mesh methods - do not call this function directly.
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.Generic.HashSet<int> GetSingularityTriangleIndices()
        {
            return ((InternalBody)modelerBody).GetSingularityTriangleIndices();
        }

        /// <summary>
        /// Fit this body to the facet body given.
        /// </summary>
        /// <param name="facetBody">The facetbody being fitted to.</param>
        /// <param name="fitTolerance">The fitting tolerance.</param>
        /// <param name="tracker">Track any changes.</param>
        /// <param name="progressTracker">Progress Tracker for UI determinate tasks.</param>
        /// <param name="message">A message for the operation.</param>
        /// <returns></returns>
        public virtual bool FitToMesh(OblaLio.Modeler.IFacetBody facetBody, double fitTolerance, OblaLio.Modeler.ITracker tracker, OblaLio.IProgressTrackerTask progressTracker, string message)
        {
            return ((InternalBody)modelerBody).FitToMesh(facetBody, fitTolerance, tracker, progressTracker, message);
        }

        /// <summary>
        /// Performs a Laplace operation using the facet body given.
        /// </summary>
        /// <param name="facetBody"></param>
        /// <param name="tracker"></param>
        /// <returns>Feedback on whether the operation worked.</returns>
        public virtual bool SubDLaplace(OblaLio.Modeler.IFacetBody facetBody, OblaLio.Modeler.ITracker tracker)
        {
            return ((InternalBody)modelerBody).SubDLaplace(facetBody, tracker);
        }

        /// <summary>
        /// Split a face in two.
        /// </summary>
        /// <param name="ed0">First edge</param>
        /// <param name="t0">Parameter on the first edge</param>
        /// <param name="ed1">Second edge</param>
        /// <param name="t1">Parameter on the second edge</param>
        /// <param name="tracker">Tracker object</param>
        /// <returns>Feedback on whether it worked</returns>
        public virtual bool SplitFace(OblaLio.Modeler.IEdge ed0, double t0, OblaLio.Modeler.IEdge ed1, double t1, OblaLio.Modeler.ITracker tracker)
        {
            return ((InternalBody)modelerBody).SplitFace(ed0, t0, ed1, t1, tracker);
        }

        /// <summary>
        /// Check whether or not the SubD body has a mirror symmetry applied to it.
        /// Sets the value of the plane if it does.
        /// </summary>
        /// <param name="symmetryPlane">The plane of symmetry if it exists</param>
        /// <returns>True if symmetry exists, false if there is no symmetry</returns>
        public virtual bool HasSymmetry(ref OblaLio.Geometry.IPlane symmetryPlane)
        {
            return ((InternalBody)modelerBody).HasSymmetry(ref symmetryPlane);
        }

        public virtual bool SetSymmetry(OblaLio.Geometry.IPlane symmetryPlane)
        {
            return ((InternalBody)modelerBody).SetSymmetry(symmetryPlane);
        }

        public virtual bool RemoveSymmetry(OblaLio.Modeler.ITracker tracker)
        {
            return ((InternalBody)modelerBody).RemoveSymmetry(tracker);
        }

        public virtual System.Collections.Generic.Dictionary<OblaLio.Modeler.IVertex, double> CalculateProportion(System.Collections.Generic.ICollection<OblaLio.Modeler.IVertex> selectedVertices, double distance)
        {
            return ((InternalBody)modelerBody).CalculateProportion(selectedVertices, distance);
        }
#endregion

        /// <summary>
        /// Dispose resources.
        /// </summary>
        /// <param name="disposing"></param>
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // HandleProcessCorruptedStateExceptions lets the finally block below run even for
            // corrupted-state exceptions such as access violations. Since .NET 4, those are
            // otherwise not delivered to managed handlers.
            if (disposing)
            {
                try
                {
                    DisposeManaged();
                }
                finally
                {
                    // base.Dispose runs even if DisposeManaged throws.
                    base.Dispose();
                }
            }
            else
            {
                DisposeUnmanaged();
            }
        }

        /// <summary>
        /// Dispose this body after use.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, so Dispose(false) does not
            // run a second time.
            System.GC.SuppressFinalize(this);
        }
    }
}
