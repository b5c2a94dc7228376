/*
 * Presents a subdivision face through the general loop and fin interfaces, so code written for
 * ordinary topology can walk it. A loop wrapper holds a body and one face and treats all of that
 * face's edges as a single outer loop. Its Fins property builds one fin wrapper per edge, and each
 * fin records at construction whether its edge runs reversed within the face. A loop's key comes
 * from the face key alone, and a fin's key from the face and edge keys, so wrappers built
 * separately for the same elements compare equal by key. Many members return fixed placeholder
 * values or throw NotImplementedException.
 */
using System;
using OblaLio.Modeler;
using OblaLio.Geometry;
using OblaLio.Settings;
using Point3D = OblaLio.Geometry.Point3D;
using System.Collections.Generic;
using System.Collections;

/* Wrapper code stubs to export api into the OblaLio Modeler and get loop and SubD to work with regular OblaLio geometry*/

#region SubD objects
// A subD loop object that is required in order subD faces to work with Pose Manager 
public class SubDivLoopWrapper : ILoop
{
    internal OblaLio.Modeler.ISubDivBody m_subDivBody;
    internal OblaLio.Modeler.ISubDivFace m_subDivFace;
    internal Box m_Box;

    public SubDivLoopWrapper(ISubDivBody subDivBody, ISubDivFace subDivFace)
    {
        m_subDivBody = subDivBody;
        m_subDivFace = subDivFace;
    }

    public virtual IBody Body { get { return m_subDivBody; } }
    public virtual bool IsDeleted { get { return false; } }
    /// <summary>
    /// The key reuses the face's tag, so with one loop per face each loop gets a distinct key, and
    /// two wrappers of the same face get equal keys.
    /// </summary>
    public virtual Key<ILoop> Key
    {
        get
        {
            int faceTag = ((IFace)m_subDivFace).Key.Value;
            return new Key<ILoop>(faceTag, OblaLio.ModelerImplementation.UnmanagedCpp);
        }
    }

    public virtual IModel Model { get { throw new System.NotImplementedException(); } }
    public virtual ITopologyExtreme GetExtreme(IFrame frame) { throw new System.NotImplementedException(); }
    public virtual IFace Face { get { return m_subDivFace; } }
    public virtual ICollection<IEdge> Edges { get { return ((IFace)m_subDivFace).Edges; } }

    public virtual ICollection<IFin> Fins
    {
        get
        {
            // A new list of new wrappers is built on every read, so fins from two reads are
            // different objects even though their keys match; each edge is cast to ISubDivEdge,
            // and any other edge type throws InvalidCastException.
            List<IFin> IFins = new List<IFin>();
            foreach(IEdge e in ((IFace)m_subDivFace).Edges)
            {
                IFin finwrapper = new SubDivFinWrapper(m_subDivBody, (ISubDivEdge)e, m_subDivFace);
                IFins.Add(finwrapper);
            }
            return IFins;
        }
    }

    public virtual ICollection<IVertex> Vertices
    {
        get
        {
            // Copied into a fresh list, so a caller that adds or removes items does not change the
            // face's own vertex collection.
            List<IVertex> IVertices = new List<IVertex>();
            foreach (IVertex e in m_subDivFace.Vertices)
            {
                IVertex vertexwrapper = e;
                IVertices.Add(vertexwrapper);
            }
            return IVertices;
        }
    }
    /// <summary>
    /// Each subdivision face is treated as having exactly one loop, so that loop is always the
    /// outer one; EdgeIsReversed returns false for every edge, while per-edge orientation is
    /// available from a fin's IsReversed.
    /// </summary>
    public virtual bool IsOuter { get { return true; } }
    public virtual bool EdgeIsReversed(IEdge edge) { return false; }
    /// <summary>
    /// Returns the edge after the given one in Edges order. The last edge is followed by the first,
    /// so the loop wraps around; an absent edge returns the given edge itself.
    /// </summary>
    public virtual IEdge GetNextEdge(IEdge edge) {
        // Worked trace with Edges a, b, c: for b, the flag is set at b and c is returned on the
        // next pass; for c, the loop ends with the flag set and result, which holds the first edge
        // a, is returned; with no edges, edge itself comes back. Edges are matched by reference
        // with ==.
        bool getNextAndStop = false;
        IEdge result = null;
        foreach (IEdge eOriginal in this.Edges)
        {
            if (getNextAndStop ==  true)
            {
                return eOriginal;
            }
            if (result == null)
            {
                result = eOriginal;
            }
            if (edge == eOriginal)
                getNextAndStop = true;
        }
        return getNextAndStop ? result : edge;
    }

    public virtual IFin GetNextFin(IFin fin) { throw new System.NotImplementedException(); }
    /// <summary>
    /// These members give fixed answers whatever the input: an empty box, a default point, or
    /// false.
    /// </summary>
    public virtual Box GetBoundingBox(Matrix transf) { return new Box(); }
    public virtual Point3D ProjectPoint(Point3D point) { return new Point3D(); }
    public virtual bool ContainsPoint(Point3D point) { return false; }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ModelerBehavior modelerBehavior, ref Point3D extremePoint) { return false; }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ref Point3D extremePoint) { return false; }

    public virtual string DebugToString() { throw new System.NotImplementedException(); }
    public virtual void DebugWrite() { throw new System.NotImplementedException(); }
    /// <summary>
    /// Built from the same face tag as the ILoop key, so both keys of a loop carry the same value.
    /// </summary>
    Key<ITopology> ITopology.Key { get {
            int faceTag = ((IFace)m_subDivFace).Key.Value;
            return new Key<ITopology>(faceTag, OblaLio.ModelerImplementation.UnmanagedCpp);
        }
    }
}

public class SubDivFinWrapper : IFin
{
    internal OblaLio.Modeler.ISubDivBody m_subDivBody;
    internal OblaLio.Modeler.ISubDivEdge m_subDivEdge;
    internal OblaLio.Modeler.ISubDivFace m_subDivFace;
    /// <summary>
    /// Only stored and returned by HasPrecision; Precision and ComputePrecision throw regardless of
    /// this flag.
    /// </summary>
    private bool hasPrecision = false;
    internal bool reversed = false;
    public SubDivFinWrapper(ISubDivBody subDivBody, ISubDivEdge subDivEdge, ISubDivFace subDivFace)
    {
        m_subDivBody = subDivBody;
        m_subDivFace = subDivFace;
        m_subDivEdge = subDivEdge;
        // Orientation is read once here and not recomputed later, though the IsReversed setter can
        // overwrite it.
        reversed = subDivEdge.IsReversedWithinFace(subDivFace);
    }
    public virtual Box GetBoundingBox(Matrix transf) { throw new System.NotImplementedException(); }
    public virtual Point3D ProjectPoint(Point3D point) { throw new System.NotImplementedException(); }
    public virtual bool ContainsPoint(Point3D point) { throw new System.NotImplementedException(); }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ModelerBehavior modelerBehavior, ref Point3D extremePoint) { throw new System.NotImplementedException(); }
    public virtual bool TryGetExtremePoint(Direction dir1, Direction dir2, Direction dir3, ref Point3D extremePoint) { throw new System.NotImplementedException(); }

    public virtual string DebugToString() { throw new System.NotImplementedException(); }
    public virtual void DebugWrite() { throw new System.NotImplementedException(); }
    public virtual IBody Body { get { throw new System.NotImplementedException(); } }
    public virtual bool IsDeleted { get { throw new System.NotImplementedException(); } }
    Key<ITopology> ITopology.Key
    {
        get
        {
            // Worked example: face tag 3 and edge tag 4 give (7 * 8) / 2 + 4 = 32, so finTag is
            // -32; swapping them to face 4 and edge 3 gives -(28 + 3) = -31, so the order of the
            // two tags matters.
            int faceTag = ((IFace)m_subDivFace).Key.Value;
            int edgeTag = ((IEdge)m_subDivEdge).Key.Value;
            // The fin tag pairs the face tag with the edge tag (Cantor pairing), negated so that it
            // never equals a loop's tag, which is its face tag: distinct pairs give distinct tags.
            int finTag = -((faceTag + edgeTag) * (faceTag + edgeTag + 1) / 2 + edgeTag);
            return new Key<ITopology>(finTag, OblaLio.ModelerImplementation.UnmanagedCpp);
        }
    }

    public virtual IModel Model { get { throw new System.NotImplementedException(); } }
    public virtual ITopologyExtreme GetExtreme(IFrame frame) { throw new System.NotImplementedException(); }
    public virtual double Precision { get { throw new System.NotImplementedException(); } }
    public virtual bool HasPrecision { get => hasPrecision; set => hasPrecision = value; }
    public virtual double ComputePrecision() { throw new System.NotImplementedException(); }
    public virtual IFin Next { get { throw new System.NotImplementedException(); } }
    public virtual IFin Previous { get { throw new System.NotImplementedException(); } }
    /// <summary>
    /// Loop, Next and Previous throw, so a fin cannot lead back to its loop or its neighbours;
    /// stepping between edges goes through SubDivLoopWrapper.GetNextEdge.
    /// </summary>
    public virtual ILoop Loop { get { throw new System.NotImplementedException(); } }
    public virtual IFace Face { get { return m_subDivFace; } }
    public virtual BoxUV BoxUV { get { throw new System.NotImplementedException(); } }
    public virtual IEdge Edge { get { return m_subDivEdge; } }
    public virtual bool IsReversed { get => reversed; set => reversed = value; }
    public virtual ISurface LostSupport { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
    public virtual IVertex Start { get { throw new System.NotImplementedException(); } }
    public virtual IVertex End { get { throw new System.NotImplementedException(); } }
    public virtual BSplineData GetPcurve() { throw new System.NotImplementedException(); }
    public virtual ITrimmedCurve GetTrimmedCurveCopy() { throw new System.NotImplementedException(); }
    public virtual bool Create2DCurve() { throw new System.NotImplementedException(); } // This is a method name. 
    public virtual Direction EvaluateOutwardNormalAtProportion(double proportion) { throw new System.NotImplementedException(); }
    public virtual Direction EvaluateOutwardNormalAtParameter(double parameter) { throw new System.NotImplementedException(); }
    /// <summary>
    /// Uses the same paired tag as the ITopology key, so both keys of a fin carry the same value.
    /// </summary>
    public virtual Key<IFin> Key { get {
            int faceTag = ((IFace)m_subDivFace).Key.Value;
            int edgeTag = ((IEdge)m_subDivEdge).Key.Value;
            int finTag = -((faceTag + edgeTag) * (faceTag + edgeTag + 1) / 2 + edgeTag);
            return new Key<IFin>(finTag, OblaLio.ModelerImplementation.UnmanagedCpp);
        } 
    }
};
#endregion
