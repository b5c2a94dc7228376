/*
 * Holds the result of a stitch setup: a status code, a pointer to a native stitch input, an
 * initial tolerance and a private copy of edge pairs, each tagged with a number. FindEdgePairs
 * filters that copy by a tolerance, and Clear drops both the copy and the pointer. Dispose and
 * DisassociateStitchData reach the same data, so after any of them FindEdgePairs returns an empty
 * list and GetInputHandle returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using OblaLio.Modeler;
using OblaLio.Geometry;
using OblaLio.Settings;
using Point3D = OblaLio.Geometry.Point3D;
using System.Collections.Generic;
using System.Collections;


internal class SewHandle : ISewHandle, IDisposable
{

    /* List of edge pairs to stitch */
    List<System.Tuple<OblaLio.Modeler.IEdge, OblaLio.Modeler.IEdge, Double>> m_edgePairsWithTolerance = null;
    ICollection<ISolidBody> m_otherBodies;

    [ThreadStatic()]
    private static bool inDispose = false;

    private int _status;
    private unsafe stitch_input_handle_SubD* _inputHandle;
    double _maxTol;

    public unsafe SewHandle(int status, stitch_input_handle_SubD* ih,
        List<System.Tuple<OblaLio.Modeler.IEdge, OblaLio.Modeler.IEdge, Double>> edgePairs,
        double tol)
    {
        m_edgePairsWithTolerance = null;
        this._status = status;
        this._inputHandle = ih;
        this._maxTol = tol;

        /* Turn incoming edge pair list into list with tolerance set to a number */
        if (m_edgePairsWithTolerance == null)
        {
            // The list constructor copies the caller's pairs, so clearing this handle leaves the
            // caller's list intact; a null edgePairs throws ArgumentNullException here.
            m_edgePairsWithTolerance = new List<System.Tuple<OblaLio.Modeler.IEdge, OblaLio.Modeler.IEdge, double>>(edgePairs);
        }
    }

    private void ClearWhileDisposing()
    {
        this.Clear();
        // inDispose is per thread, and its previous value is restored in finally, so the flag
        // returns to what it was even if Clear throws.
        bool wasInDispose = SewHandle.inDispose;
        try
        {
            SewHandle.inDispose = true;
            this.Clear();
        }
        finally
        {
            SewHandle.inDispose = wasInDispose;
        }
    }

    private void ClearFromFinalizer()
    {
        this.Clear();
    }

    public virtual IList<ISewHandleEdgePair> FindEdgePairs(double tolerance)
    {
        List<ISewHandleEdgePair> result = new List<ISewHandleEdgePair>();
        List<Tuple<OblaLio.Modeler.IEdge, OblaLio.Modeler.IEdge, double>> edge_pairs
            = this.m_edgePairsWithTolerance;

        if (edge_pairs != null)
        {
            foreach (Tuple<IEdge, IEdge, double> edge_pair in edge_pairs)
            {
                // The test is inclusive: with stored values 0.001 and 0.01 and a tolerance of
                // 0.005, only the first pair is returned, while a tolerance of 0.01 returns both.
                if (edge_pair.Item3 <= tolerance)
                {
                    ISewHandleEdgePair newEdgePair = new SewHandleEdgePair(edge_pair.Item1, edge_pair.Item2, edge_pair.Item3);
                    result.Add(newEdgePair);
                }
            }
        }
        return result;
    }
    public virtual int Status()
    {
        return this._status;
    }

    virtual public unsafe void Clear()
    {
        if (this.m_edgePairsWithTolerance != null)
        {
            this.m_edgePairsWithTolerance.Clear();
            IDisposable disp = this.m_edgePairsWithTolerance as IDisposable;
            if (disp != null)
                disp.Dispose();
            this.m_edgePairsWithTolerance = null;
        }

        // Only this object's pointer is dropped; no call is made on the native structure it
        // pointed to.
        if (this._inputHandle != null)
            this._inputHandle = null;
    }

    public unsafe stitch_input_handle_SubD* GetInputHandle()
    {
        return this._inputHandle;
    }

    public double GetInitTolerance()
    {
        return _maxTol;
    }

    public ICollection<ISolidBody> OtherBodies { get => m_otherBodies; set => m_otherBodies = value; }

    public unsafe void DisassociateStitchData()
    {
        // Unlike Clear, the list object is kept and only emptied; this line needs it non-null, so
        // calling this after Clear or Dispose throws NullReferenceException.
        this._inputHandle = null;
        this.m_edgePairsWithTolerance.Clear();
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(
      [MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
          this.ClearWhileDisposing();
        else
        {
          this.ClearFromFinalizer();
        }
    }

    /// <summary>
    /// Dispose(true) clears with the dispose flag set; both paths end in Clear, so edge pairs and
    /// handle are released either way.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
