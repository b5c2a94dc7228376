using System;
using System.Collections.Generic;
using OblaLio.Geometry;
using OblaLio.Modeler;

public unsafe partial class SubDivEdgeWrapper
{
    /// <summary>
    /// Step of the differences that give the curve's derivatives from its limit points.
    /// </summary>
    const double DerivativeStep = 0.125;

    SubDivBodyWrapperData Data => ((SubDivBodyWrapper)m_subDivBody).GetData();

    int EdgeId => Data.GetEdgeIdFromIEdge(this);

    Key<ITopology> ITopology.Key => get_ITopology_Key();

    IBody ITopology.Body => get_ITopology_Body();

    public virtual IVertex Start => Data.GetIVertexFromVertexId(Data.SubDiv()->GetEdgeVertex(EdgeId, 0));

    public virtual IVertex End => Data.GetIVertexFromVertexId(Data.SubDiv()->GetEdgeVertex(EdgeId, 1));

    public virtual ICollection<IFace> Faces
    {
        get
        {
            var data = Data;
            Subdivision* sd = data.SubDiv();
            int e = data.GetEdgeIdFromIEdge(this);
            var faces = new List<IFace>();
            for (int i = 0; i < sd->GetEdgeNumFaces(e); i++)
                faces.Add(data.GetIFaceFromFaceId(sd->GetEdgeFace(e, i)));
            return faces;
        }
    }

    /// <summary>
    /// The cage position of the edge's start vertex, not its limit.
    /// </summary>
    public virtual Point3D StartPtControlCage() { return CagePoint(0); }

    public virtual Point3D EndPtControlCage() { return CagePoint(1); }

    Point3D CagePoint(int end)
    {
        Subdivision* sd = Data.SubDiv();
        var p = stackalloc double[3];
        sd->GetPosition(sd->GetEdgeVertex(EdgeId, end), p);
        return new Point3D(p[0], p[1], p[2]);
    }

    Point3D LimitPoint(double t)
    {
        var p = stackalloc double[3];
        Data.SubDiv()->EvaluateEdge(EdgeId, Math.Clamp(t, 0.0, 1.0), p);
        return new Point3D(p[0], p[1], p[2]);
    }

    /// <summary>
    /// The limit curve at proportion t (0 = Start, 1 = End), with derivatives from differences of
    /// its limit points.
    /// </summary>
    public virtual ICurveEvaluation EvalProportion(double t)
    {
        double h = DerivativeStep;
        double c = Math.Clamp(t, h, 1 - h);
        Point3D before = LimitPoint(c - h), at = LimitPoint(c), after = LimitPoint(c + h);
        Vector derivative = (after - before) * (1 / (2 * h));
        Vector derivative2 = ((after - at) - (at - before)) * (1 / (h * h));
        return new CurveEvaluation(t, LimitPoint(t), derivative, derivative2);
    }

    /// <summary>
    /// The limit curve moved by the transform.
    /// </summary>
    public virtual ICurve CurveCreateTransformedCopy(Matrix trans)
    {
        return new LimitCurve(this, trans);
    }

    class LimitCurve : ICurve
    {
        readonly SubDivEdgeWrapper edge;
        readonly Matrix trans;

        public LimitCurve(SubDivEdgeWrapper edge, Matrix trans)
        {
            this.edge = edge;
            this.trans = trans;
        }

        public ICurveEvaluation Evaluate(double param)
        {
            var eval = edge.EvalProportion(param);
            Point3D p = trans * eval.Point;
            return new CurveEvaluation(param, p, (trans * (eval.Point + eval.Derivative)) - p, (trans * (eval.Point + eval.Derivative2)) - p);
        }

        /// <summary>
        /// The nearest point of the curve: the best of a row of samples, refined by halving.
        /// </summary>
        public ICurveEvaluation ProjectPoint(Point3D point)
        {
            const int samples = 64;
            Func<double, double> distance = t => Point3D.GetDistanceSquaredOfTwoPoints(trans * edge.LimitPoint(t), point);
            double best = 0;
            for (int i = 1; i <= samples; i++)
                if (distance(i / (double)samples) < distance(best)) best = i / (double)samples;
            double step = 1.0 / samples;
            while (step > 1e-12)
            {
                step /= 2;
                if (best - step >= 0 && distance(best - step) < distance(best)) best -= step;
                else if (best + step <= 1 && distance(best + step) < distance(best)) best += step;
            }
            return Evaluate(best);
        }
    }
}

internal unsafe partial class SubDivVertexWrapper
{
    /// <summary>
    /// Revision of the cage that limitPosition was computed from.
    /// </summary>
    int limitRevision;

    /// <summary>
    /// The limit position, cached while isPositionUpToDate and the cage has not changed.
    /// </summary>
    public virtual Point3D Position
    {
        get
        {
            var data = ((SubDivBodyWrapper)m_subDivBody).GetData();
            Subdivision* sd = data.SubDiv();
            if (!isPositionUpToDate || limitRevision != sd->GetRevision())
            {
                var p = stackalloc double[3];
                sd->GetLimitPosition(data.GetVertexIdFromIVertex(this), p);
                limitPosition = new Point3D(p[0], p[1], p[2]);
                limitRevision = sd->GetRevision();
                isPositionUpToDate = true;
            }
            return limitPosition;
        }
    }
}
