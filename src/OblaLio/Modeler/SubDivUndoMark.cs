/*
 * Marks a state in a per-target subdivision undo stream, reached through a shared singleton, so
 * later calls can check whether the stream has moved past it or dropped it, delete history up to
 * it, or build a mark for redoing.
 */
namespace OblaLio.Modeler
{
	public class SubDivUndoMark : IUndoMark
	{
		private int m_target;
		private int m_state;
		private bool m_reversed;
		/// <summary>
		/// Looked up again on every access rather than held.
		/// </summary>
		private SubDivUndoStream Stream
		{
			get
			{
				return SubDivUndoable.Instance.GetUndoStream(m_target);
			}
		}

		public SubDivUndoMark(int target, int state, bool reversed)
		{
			m_target = target;
			m_state = state;
			m_reversed = reversed;
		}

		/// <summary>
		/// Captures the stream's current active state; m_reversed stays false.
		/// </summary>
		public SubDivUndoMark(int target)
		{
			m_target = target;
			m_state = Stream.ActiveState;
		}

		public void DeleteMarkAndOlder()
		{
			// Does nothing if the state is already gone.
			if (Stream.ContainsState(m_state))
			{
				Stream.DeleteStateAndOlder(m_state);
			}
		}

		public virtual bool IsReversed
		{
			get
			{
				return m_reversed;
			}
		}

		public virtual bool IsEmpty
		{
			get
			{
				// True while the stream's active state is still the marked one.
				return m_state == Stream.ActiveState;
			}
		}

		public virtual bool IsDeleted
		{
			get
			{
				return !Stream.ContainsState(m_state);
			}
		}

		public virtual int Target
		{
			get
			{
				return m_target;
			}
		}

		public virtual int State
		{
			get
			{
				return m_state;
			}
		}

		public SubDivUndoMark GetRedoMark()
		{
			SubDivUndoStream stream;
			// The redo mark has the opposite direction and starts at the stream's active state at
			// the time of the call.
			bool reversed = !m_reversed;
			stream = SubDivUndoable.Instance.GetUndoStream(m_target);
			return new SubDivUndoMark(m_target, stream.ActiveState, reversed);
		}

		public override string ToString()
		{
			if (m_reversed)
			{
				return $"SubDivMark: from state {m_state}, reversed";
			}
			return $"SubDivMark: from state {m_state}";
		}
	}
}
