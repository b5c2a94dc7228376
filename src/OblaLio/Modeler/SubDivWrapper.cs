/*
 * Keeps a separate linear undo history for each target of subdivision bodies. Each target has a
 * SubDivUndoStream, a doubly linked chain of deltas stamped with increasing state numbers and
 * starting at a placeholder or the oldest retained delta. SubDivUndoable is the single shared
 * entry point. Setting ActiveTarget creates the target's stream and mark on first use, the Record
 * methods append deltas to the active stream, and GotoMark and Recover walk the chain with
 * RollForward or RollBackward until the requested state is reached. SubDivTransaction returns to
 * the state it saw at creation unless committed, and Lock with ModelerLock wraps modeler work in a
 * per-thread-counted monitor.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using OblaLio;
using SubDivWrapper;

#endregion

namespace OblaLio.Modeler{

public class SubDivUndoStream : IDisposable
{
    /// <summary>
    /// Target key this stream belongs to; Goto passes it into the undo mark it sets.
    /// </summary>
    private int m_target;
    /// <summary>
    /// State number of the delta the body currently reflects; the initial 0 matches the default
    /// m_state of the root EmptyDelta.
    /// </summary>
    private int m_activeState;
    private SubDivDelta m_rootAction;
    /// <summary>
    /// Static and shared by every stream, so state numbers are unique across targets and grow in
    /// recording order; Goto relies on that order to choose its direction.
    /// </summary>
    private static int m_stateCounter = 0;
    /// <summary>
    /// Scans from the root for the delta stamped with the active state; returns null if the chain
    /// has none, which callers treat as an unexpected case.
    /// </summary>
    private SubDivDelta TryGetCurrentDelta()
    {
      SubDivDelta delta = this.m_rootAction;
      if (delta != null)
      {
        do
        {
          if (delta.m_state == this.m_activeState)
            return delta;
          delta = delta.m_next;
        }
        while (delta != null);
      }
      return null;
    }

    public SubDivUndoStream(int target)
    {
      this.m_target = target;
      this.m_activeState = 0;
      // A root EmptyDelta with state 0 gives AddAction an anchor before anything is recorded and
      // gives Goto a state to undo back to.
      this.m_rootAction = new EmptyDelta(this);
    }

    ~SubDivUndoStream()
    {
      this.Dispose(false);
    }

    private void DisposeDeltas()
    {
      SubDivDelta delta = this.m_rootAction;
      // Deltas after the active state were rolled back: they are severed before they are disposed, as
      // in AddAction, so none frees data that the body holds again.
      bool rolledBack = false;
      if (delta != null)
      {
        do
        {
          SubDivDelta current = delta;
          delta = delta.m_next;
          if (rolledBack)
            current.Sever();
          // The flag is set after the check on the previous line, so the active delta itself is
          // disposed normally and severing starts with the delta after it.
          rolledBack |= current.m_state == this.m_activeState;
          current.Dispose();
        }
        while (delta != null);
      }
    }

    public int ActiveState => this.m_activeState;

    public void AddAction(SubDivDelta delta)
    {
      // The new delta is linked right after the current one; any deltas already beyond it form a
      // redo branch that is discarded.
      SubDivDelta current = this.TryGetCurrentDelta();
      if (current == null)
      {
        Debug.UnexpectedCase();
      }
      else
      {
        SubDivDelta next = current.m_next;
        if (next != null)
        {
          // The dropped deltas were rolled back, so each is severed before disposal: Sever frees
          // what only a redo would use and keeps what the body holds again.
          next.m_previous = null;
          do
          {
            SubDivDelta dropped = next;
            next = next.m_next;
            dropped.Sever();
            dropped.Dispose();
          }
          while (next != null);
        }
        // Example: if the counter is 5, the new delta gets 6 and becomes active, even if this
        // stream's previous state was 2 because other streams took 3 to 5.
        int state = ++SubDivUndoStream.m_stateCounter;
        this.m_activeState = state;
        delta.m_state = state;
        delta.m_previous = current;
        current.m_next = delta;
      }
    }

    /// <summary>
    /// The first pass only locates the state, so an unknown state disposes nothing. The second pass
    /// disposes from the root up to and including the found delta without severing them, which
    /// releases the data held for those undo steps.
    /// </summary>
    public void DeleteStateAndOlder(int state)
    {
      SubDivDelta delta = this.m_rootAction;
      SubDivDelta found = null;
      if (delta != null)
      {
        do
        {
          if (delta.m_state == state)
          {
            found = delta;
            break;
          }
          delta = delta.m_next;
        }
        while (delta != null);
      }
      if (found == null)
      {
        Debug.UnexpectedCase("state not found");
      }
      else
      {
        delta = this.m_rootAction;
        if (delta != null)
        {
          bool isStateReached;
          do
          {
            isStateReached = delta.m_state == state;
            SubDivDelta next = delta.m_next;
            delta.Dispose();
            delta = next;
          }
          while (!isStateReached && delta != null);
        }
        // The link is read after found was disposed; Dispose releases data but leaves m_next and
        // m_previous intact.
        SubDivDelta newer = found.m_next;
        if (newer == null)
        {
          // When nothing newer remains, a fresh EmptyDelta stamped with the active state becomes
          // the root, so TryGetCurrentDelta and Goto still find an anchor.
          EmptyDelta emptyDelta = new EmptyDelta(this);
          this.m_rootAction = emptyDelta;
          emptyDelta.m_state = this.m_activeState;
        }
        else
        {
          this.m_rootAction = newer;
          // Clearing the back link makes the new root the oldest state that Goto can step back to.
          newer.m_previous = null;
        }
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool ContainsState(int state)
    {
      SubDivDelta subDivDelta = this.m_rootAction;
      if (subDivDelta != null)
      {
        do
        {
          if (subDivDelta.m_state == state)
            return true;
          subDivDelta = subDivDelta.m_next;
        }
        while (subDivDelta != null);
      }
      return false;
    }

    /// <summary>
    /// Moves one delta at a time. Going forward means stepping to the next delta and applying it;
    /// going back means undoing the current delta and then stepping to its predecessor. Example:
    /// with chain 0 → 3 → 7 active at 7, Goto(0) rolls 7 back (active 3), then rolls 3 back (active
    /// 0) and stops.
    /// </summary>
    public void Goto(int newState)
    {
      if (this.m_activeState == newState)
        return;
      if (!this.ContainsState(newState))
      {
        Debug.UnexpectedCase();
      }
      else
      {
        SubDivDelta delta = this.TryGetCurrentDelta();
        if (delta == null)
        {
          Debug.UnexpectedCase();
        }
        else
        {
          int state;
          // The direction comes from a numeric comparison, which is valid because state numbers
          // only grow along the chain.
          bool forward = newState > (state = this.m_activeState);
          if (newState != state)
          {
            do
            {
              if (forward)
              {
                delta = delta.m_next;
                delta.RollForward();
                state = delta.m_state;
                this.m_activeState = state;
              }
              else
              {
                delta.RollBackward();
                delta = delta.m_previous;
                state = delta.m_state;
                this.m_activeState = state;
              }
            }
            while (newState != state);
          }
          if (newState != this.m_activeState)
            Debug.UnexpectedCase();
          // SetCurrentMark asserts that m_target equals the active target, so Goto is expected to
          // run on the active target's stream.
          SubDivUndoable.Instance.SetCurrentMark(new SubDivUndoMark(this.m_target, newState, false));
        }
      }
    }

    public void DebugDumpStates()
    {
      string str = "Delta States: ";
      SubDivDelta delta = this.m_rootAction;
      if (delta != null)
      {
        do
        {
          int state = delta.m_state;
          if (state == this.m_activeState)
            str += $" ({state}),";
          else
            str += $" {state},";
          delta = delta.m_next;
        }
        while (delta != null);
      }
      Trace.WriteLine(str);
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      // Only explicit disposal releases the deltas; the finalizer path passes false and does
      // nothing here.
      if (disposing)
      {
        this.DisposeDeltas();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
}

public class SubDivTransaction : ITransaction, IDisposable
{
    private int m_target;
    /// <summary>
    /// -1 means there is nothing left to restore, either after Commit or after the restore has
    /// already run.
    /// </summary>
    private int m_recoveryState;

    private void RestoreRecoveryState()
    {
      if (this.m_recoveryState == -1)
        return;
      // Goto also resets the current mark, and the value is cleared afterwards so a second Dispose
      // does not repeat the walk.
      SubDivUndoable.Instance.GetUndoStream(this.m_target).Goto(this.m_recoveryState);
      this.m_recoveryState = -1;
    }

    public SubDivTransaction(int target)
    {
      this.m_target = target;
      // The dictionary lookup throws KeyNotFoundException unless ActiveTarget was already set to
      // this target, which creates the stream.
      this.m_recoveryState = SubDivUndoable.Instance.GetUndoStream(target).ActiveState;
    }

    public virtual void Commit()
    {
      // Clearing the recovery state turns the later Dispose into a no-op, so the recorded deltas
      // stay applied.
      this.m_recoveryState = -1;
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
        this.RestoreRecoveryState();
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
}

/// <summary>
/// One recorded step. m_state is the stream state right after the step is applied. RollForward
/// applies the step, RollBackward undoes it, and Sever is called when the step sits on a discarded
/// redo branch, before it is disposed.
/// </summary>
public abstract class SubDivDelta : IDisposable
{
    public SubDivUndoStream m_stream;
    public int m_state;
    public SubDivDelta m_previous;
    /// <summary>
    /// Both links are set and cleared by SubDivUndoStream; the constructor leaves m_previous unset.
    /// </summary>
    public SubDivDelta m_next;

    public SubDivDelta(SubDivUndoStream stream)
    {
      this.m_stream = stream;
      this.m_next = null;
    }

    ~SubDivDelta()
    {
      this.Dispose(false);
    }

    public abstract void RollForward();

    public abstract void RollBackward();

    public abstract void Sever();

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
}

internal partial class ChangeDelta : SubDivDelta
{
    /// <summary>
    /// Switches the body between the data before and after an edit, and clears the vertex cache
    /// after each switch.
    /// </summary>
    public SubDivBodyWrapper m_body;
    public SubDivBodyWrapperData m_oldData;
    public SubDivBodyWrapperData m_newData;
    public bool m_severed;

    private void ReleaseOldData()
    {
      // An intact delta frees only the old data on disposal. A severed one frees none here,
      // because Sever already freed the new data and the old data is back in the body.
      if (this.m_severed)
        return;
      this.m_oldData?.Dispose();
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          this.ReleaseOldData();
        }
        finally
        {
            base.Dispose(true);
        }
      }
      else
      {
        try
        {
        }
        finally
        {
            base.Dispose(false);
        }
      }
    }

    public override void RollBackward()
    {
      this.m_body.SetData(this.m_oldData);
      this.m_body.ClearVertexCache();
    }

    public override void RollForward()
    {
      this.m_body.SetData(this.m_newData);
      this.m_body.ClearVertexCache();
    }

    public override void Sever()
    {
      // Called only on rolled-back deltas, whose new data the body no longer holds.
      this.m_newData?.Dispose();
      this.m_severed = true;
    }
}

internal partial class DeleteDelta : SubDivDelta
{
    /// <summary>
    /// Undoing a delete puts the saved data back; redoing it empties the body by setting null data.
    /// </summary>
    public SubDivBodyWrapper m_body;
    public SubDivBodyWrapperData m_data;
    public bool m_severed;

    private void ReleaseData()
    {
      // Severing means the delete was undone and the body holds m_data again, so the data must not
      // be freed.
      if (this.m_severed)
        return;
      this.m_data?.Dispose();
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          this.ReleaseData();
        }
        finally
        {
            base.Dispose(true);
        }
      }
      else
      {
        try
        {
        }
        finally
        {
            base.Dispose(false);
        }
      }
    }

    public override void RollBackward()
    {
      this.m_body.SetData(this.m_data);
    }

    public override void RollForward()
    {
      this.m_body.SetData(null);
    }

    public override void Sever()
    {
      this.m_severed = true;
    }
}

internal partial class CreateDelta : SubDivDelta
{
    /// <summary>
    /// Disposal frees nothing because a created body that stays applied keeps using m_data; only
    /// Sever, reached after the creation was undone, frees it.
    /// </summary>
    public SubDivBodyWrapper m_body;
    public SubDivBodyWrapperData m_data;

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
        }
        finally
        {
            base.Dispose(true);
        }
      }
      else
      {
        try
        {
        }
        finally
        {
            base.Dispose(false);
        }
      }
    }

    public override void RollBackward()
    {
      this.m_body.SetData(null);
    }

    public override void RollForward()
    {
      this.m_body.SetData(this.m_data);
    }

    public override void Sever()
    {
      this.m_data?.Dispose();
    }
}

internal partial class EmptyDelta : SubDivDelta
{
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
        }
        finally
        {
            base.Dispose(true);
        }
      }
      else
      {
        try
        {
        }
        finally
        {
            base.Dispose(false);
        }
      }
    }

    public override void RollBackward()
    {
    }

    public override void RollForward()
    {
    }

    public override void Sever()
    {
    }
}

#region SubDiv class

public static class SubDiv
{

    public static IModeler Modeler
    {
      get => null;
    }

    public static void Start(ModelerStartArguments startArguments)
    {
    }

    public static void Stop()
    {
    }
}

#endregion


#region SubDivUndoable class

/// <summary>
/// Reached only through Instance. It keeps one undo stream and one current mark per target key and
/// routes every call to the active target.
/// </summary>
public class SubDivUndoable : ISubDModeler
{
  private class SubdivisionHandle
  {
    private unsafe Subdivision* m_body;

    public unsafe SubdivisionHandle(Subdivision* body)
    {
      this.m_body = body;
    }

    public unsafe Subdivision* Body => this.m_body;
  }

    /// <summary>
    /// Starts at 1 and is read and incremented under _modelerKeyLock in GetNextKey, so concurrent
    /// callers each get a distinct key.
    /// </summary>
    private static uint _modelerKeyCounter = 1;
    private static readonly object _modelerKeyLock = new object();
    private static SubDivUndoable m_instance = new SubDivUndoable();
    /// <summary>
    /// No stream exists for target 0 until ActiveTarget is assigned, so until then the Record
    /// methods and CurrentUndoMark throw KeyNotFoundException.
    /// </summary>
    private int m_activeTarget = 0;
    private Dictionary<int, SubDivUndoMark> m_currentMarks = new Dictionary<int, SubDivUndoMark>();
    private Dictionary<int, SubDivUndoStream> m_undoStreams = new Dictionary<int, SubDivUndoStream>();

    private SubDivUndoable()
    {
    }

    /// <summary>
    /// Replaces the mark for the active target; the asserts require a forward mark on that same
    /// target.
    /// </summary>
    internal void SetCurrentMark(SubDivUndoMark newMark)
    {
      Debug.Assert(!newMark.IsReversed);
      Debug.Assert(newMark.Target == this.m_activeTarget);
      this.m_currentMarks[this.m_activeTarget] = newMark;
    }

    internal static uint GetNextKey()
    {
      uint key;
      Monitor.Enter(_modelerKeyLock);
      try
      {
        key = _modelerKeyCounter++;
      }
      finally
      {
        Monitor.Exit(_modelerKeyLock);
      }
      return key;
    }

    public static SubDivUndoable Instance
    {
      get
      {
        return m_instance;
      }
    }

    public SubDivUndoStream GetUndoStream(int target)
    {
        return this.m_undoStreams[target];
    }

  /// <summary>
  /// Each Record method appends to the active target's stream, so recording after an undo discards
  /// that stream's redo branch.
  /// </summary>
  public void RecordChange(SubDivBodyWrapper body, SubDivBodyWrapperData oldData, SubDivBodyWrapperData newData)
  {
    SubDivUndoStream undoStream = this.m_undoStreams[this.m_activeTarget];
    SubDivDelta delta = new ChangeDelta(undoStream, body, oldData, newData);
    undoStream.AddAction(delta);
  }

  public void RecordCreate(SubDivBodyWrapper body)
  {
    SubDivUndoStream undoStream = this.m_undoStreams[this.m_activeTarget];
    SubDivDelta delta = new CreateDelta(undoStream, body);
    undoStream.AddAction(delta);
  }

  public void RecordDelete(SubDivBodyWrapper body)
  {
    SubDivUndoStream undoStream = this.m_undoStreams[this.m_activeTarget];
    SubDivDelta delta = new DeleteDelta(undoStream, body);
    undoStream.AddAction(delta);
  }


  public virtual Partition GetPartition(ITopology topo)
  {
        return default(Partition);
  }


  public virtual IUndoMark RedoMark(IUndoMark fromMark)
  {
    return ((SubDivUndoMark) fromMark).GetRedoMark();
  }

  public virtual void SignalAbort()
  {
    SubdivWrapperProgress.SetInterrupted(true);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool IsAborted()
  {
    return SubdivWrapperProgress.IsInterrupted();
  }

  public virtual int ActiveTarget
  {
    get
    {
      return this.m_activeTarget;
    }
    // Switching to a known target keeps its history; only a target seen for the first time gets a
    // fresh stream and mark.
    set
    {
      this.m_activeTarget = value;
      if (this.m_undoStreams.ContainsKey(value))
        return;
      this.m_undoStreams[this.m_activeTarget] = new SubDivUndoStream(this.m_activeTarget);
      SubDivUndoMark subDivUndoMark = new SubDivUndoMark(this.m_activeTarget);
      this.m_currentMarks[this.m_activeTarget] = subDivUndoMark;
    }
  }

  public virtual ITransaction CreateTransaction()
  {
    // A new mark is started only when the current one is not empty, and the transaction then
    // captures the active state as its recovery point.
    if (!this.m_currentMarks[this.m_activeTarget].IsEmpty)
      this.CreateUndoMark();
    return new SubDivTransaction(this.m_activeTarget);
  }

  public virtual IUndoMark CreateUndoMark()
  {
    SubDivUndoMark undoMark = new SubDivUndoMark(this.m_activeTarget);
    this.m_currentMarks[this.m_activeTarget] = undoMark;
    return undoMark;
  }

  public virtual IUndoMark CurrentUndoMark
  {
    get
    {
      return this.m_currentMarks[this.m_activeTarget];
    }
  }

  public virtual IList<IUndoMark> UndoMarks
  {
    get
    {
      throw new NotImplementedException("OblaLio::Modeler::SubDivUndoable::UndoMarks::get" + " Not implemented for SubDivUndoable.");
    }
  }

  public virtual bool AnyChangesAfterRootMark
  {
    [return: MarshalAs(UnmanagedType.U1)]
    get
    {
      return false;
    }
  }

  public virtual IUndoMark RootMark
  {
    get
    {
      throw new NotImplementedException("OblaLio::Modeler::SubDivUndoable::RootMark::get" + " Not implemented for SubDivUndoable.");
    }
  }

  /// <summary>
  /// Positive when mark2 is newer. Example: marks at states 3 and 7 give 7 − 3 = 4; marks on
  /// different targets give 0.
  /// </summary>
  public virtual int? CompareOrderOfMark(IUndoMark mark1, IUndoMark mark2)
  {
    if (mark1.Target != mark2.Target)
      return new int?(0);
    return new int?(((SubDivUndoMark) mark2).State - ((SubDivUndoMark) mark1).State);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool DoesContainUndoMark(IUndoMark mark)
  {
    int target = mark.Target;
    SubDivUndoStream value = null;
    if (this.m_undoStreams.TryGetValue(target, out value))
      throw new NotImplementedException("todo");
    return false;
  }

  public virtual void GotoMark(IUndoMark mark)
  {
    // Uses the active target's stream regardless of the target stored in the mark.
    this.m_undoStreams[this.m_activeTarget].Goto(((SubDivUndoMark) mark).State);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool Recover()
  {
    // Returns the active stream to the state of the current mark, undoing anything recorded since
    // it was set.
    SubDivUndoMark currentMark = this.m_currentMarks[this.m_activeTarget];
    SubDivUndoStream undoStream = this.m_undoStreams[this.m_activeTarget];
    if (currentMark.IsReversed)
      Debug.UnexpectedCase();
    undoStream.Goto(currentMark.State);
    return true;
  }

  public virtual void DeleteMarkAndOlder(IUndoMark mark)
  {
    ((SubDivUndoMark) mark).DeleteMarkAndOlder();
  }

  public virtual void DeleteAllMarks(int target, [MarshalAs(UnmanagedType.U1)] bool force)
  {
    SubDivUndoStream subDivUndoStream = null;
    // An unknown target leaves everything unchanged.
    if (!this.m_undoStreams.TryGetValue(target, out subDivUndoStream))
      return;
    // The new stream is installed before the old one is disposed, so the dictionary never holds a
    // disposed stream.
    this.m_undoStreams[target] = new SubDivUndoStream(target);
    subDivUndoStream?.Dispose();
  }

  public virtual IDisposable Lock()
  {
    return new ModelerLock();
  }

  public virtual ISolidBody LoadBodyFromFile(string filename)
  {
    return SubDivBodyWrapper.LoadSubDivData(filename);
  }

  public virtual ISolidBody LoadBodyFromStream(Stream stream)
  {
    return SubDivBodyWrapper.LoadSubDivData(stream);
  }

  /// <summary>
  /// Returns null when the key is 0, when the modeler is not SubD, or when TTopology is not exactly
  /// one of the four listed interfaces.
  /// </summary>
  public virtual TTopology GetTopology<TTopology>(int key, ModelerImplementation modeler) where TTopology : class, ITopology
  {
    if (key != 0 && modeler == ModelerImplementation.SubD)
    {
      Type type = typeof (TTopology);
      if (type == typeof (IBody))
        return (TTopology)(object) InternalBody.GetWrapper(key);
      if (type == typeof (IFace))
        return (TTopology)(object) SubDivFaceWrapper.GetIFaceFromTag(key);
      if (type == typeof (IEdge))
        return (TTopology)(object) SubDivEdgeWrapper.GetIEdgeFromTag(key);
      if (type == typeof (IVertex))
        return (TTopology)(object) SubDivVertexWrapper.GetIVertexFromTag(key);
      return default (TTopology);
    }
    return default (TTopology);
  }

  public virtual TTopology GetByKey<TTopology>(int key, ModelerImplementation modeler) where TTopology : class, ITopology
  {
    return this.GetTopology<TTopology>(key, modeler);
  }
}

#endregion



#region ModelerLock class

/// <summary>
/// Holds the shared Lock from construction until Dispose, so it is meant to be used as a using
/// scope.
/// </summary>
internal class ModelerLock : IDisposable
{
  public ModelerLock()
  {
    Lock.Enter();
  }

  private void ReleaseOnFinalize()
  {
    Lock.Exit();
  }

  [HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
    if (disposing)
    {
      Lock.Exit();
    }
    else
    {
      this.ReleaseOnFinalize();
    }
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }
}

#endregion

/// <summary>
/// One process-wide monitor. m_count is per thread, so IsLocked reports only whether the calling
/// thread holds it, and nested Enter calls on the same thread each add one.
/// </summary>
internal static class Lock
{
  private static object m_object = new object();
  [ThreadStatic]
  private static int m_count;

  public static bool IsLocked
  {
    [return: MarshalAs(UnmanagedType.U1)]
    get
    {
      return Lock.m_count > 0;
    }
  }

  public static void Enter()
  {
    // The try/finally ensures DoneTryingToAcquireLock runs even if Monitor.Enter throws, and the
    // count is raised only after the monitor is actually held.
    DisposableLock.StartTryingToAcquireLock();
    try
    {
      Monitor.Enter(Lock.m_object);
    }
    finally
    {
      DisposableLock.DoneTryingToAcquireLock();
    }
    ++Lock.m_count;
  }

  public static void Exit()
  {
    // Exit on a thread that holds no count returns without calling Monitor.Exit, which would throw
    // SynchronizationLockException.
    if (Lock.m_count <= 0)
      return;
    --Lock.m_count;
    Monitor.Exit(Lock.m_object);
  }
}

}
