using System.Collections.Generic;
using OblaLio.Geometry;
using OblaLio.Modeler;

public unsafe partial class SubDivFaceWrapper
{
    SubDivBodyWrapperData Data => ((SubDivBodyWrapper)m_subDivBody).GetData();

    int FaceId => Data.GetFaceIdFromIFace(this);

    /// <summary>
    /// The face's edges in loop order: edge i joins vertex i to vertex i + 1.
    /// </summary>
    public virtual ICollection<IEdge> Edges
    {
        get
        {
            var data = Data;
            Subdivision* sd = data.SubDiv();
            int face = data.GetFaceIdFromIFace(this);
            var edges = new List<IEdge>();
            for (int i = 0; i < sd->GetFaceSize(face); i++)
                edges.Add(data.GetIEdgeFromEdgeId(sd->GetFaceEdge(face, i)));
            return edges;
        }
    }

    public virtual ICollection<IVertex> Vertices
    {
        get
        {
            var data = Data;
            Subdivision* sd = data.SubDiv();
            int face = data.GetFaceIdFromIFace(this);
            var vertices = new List<IVertex>();
            for (int i = 0; i < sd->GetFaceSize(face); i++)
                vertices.Add(data.GetIVertexFromVertexId(sd->GetFaceVertex(face, i)));
            return vertices;
        }
    }

    /// <summary>
    /// The face's limit surface.
    /// </summary>
    public virtual ISurface Surface => new LimitSurface(this);

    /// <summary>
    /// The face on the other side of the edge, or null for a laminar edge.
    /// </summary>
    public virtual IFace GetAdjacentFace(IEdge edge)
    {
        var data = Data;
        Subdivision* sd = data.SubDiv();
        int e = data.GetEdgeIdFromIEdge(edge);
        int face = data.GetFaceIdFromIFace(this);
        for (int i = 0; i < sd->GetEdgeNumFaces(e); i++)
        {
            if (sd->GetEdgeFace(e, i) != face)
                return data.GetIFaceFromFaceId(sd->GetEdgeFace(e, i));
        }
        return null;
    }

    /// <summary>
    /// The limit surface at (u, v) of the unit square: the corners (0,0), (1,0), (1,1), (0,1) are
    /// the limits of the face's corners 0 to 3, and (0.5, 0.5) the limit of its face point.
    /// </summary>
    public virtual ISurfaceEvaluation EvalProportion(double u, double v)
    {
        var p = stackalloc double[3];
        Data.SubDiv()->EvaluateFace(FaceId, u, v, p);
        return new SurfaceEvaluation(new ParamUV(u, v), new Point3D(p[0], p[1], p[2]));
    }

    class LimitSurface : ISurface
    {
        readonly SubDivFaceWrapper face;
        public LimitSurface(SubDivFaceWrapper face) { this.face = face; }
        public ISurfaceEvaluation Evaluate(ParamUV param) { return face.Evaluate(param); }
    }
}
