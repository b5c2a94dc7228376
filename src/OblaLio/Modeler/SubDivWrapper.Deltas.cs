/*
 * Constructors for the undo deltas. Each one passes the stream to its base and keeps the body with
 * its data. A change keeps both the old and the new data, a create or delete takes the body's
 * current data, and the empty delta keeps nothing.
 */
namespace OblaLio.Modeler
{
    internal partial class ChangeDelta
    {
        public ChangeDelta(SubDivUndoStream stream, SubDivBodyWrapper body, SubDivBodyWrapperData oldData, SubDivBodyWrapperData newData)
            : base(stream)
        {
            m_body = body;
            m_oldData = oldData;
            m_newData = newData;
        }
    }

    internal partial class CreateDelta
    {
        public CreateDelta(SubDivUndoStream stream, SubDivBodyWrapper body)
            : base(stream)
        {
            m_body = body;
            // This is read when the delta is built, so it holds the body's data from that moment.
            m_data = body.GetData();
        }
    }

    internal partial class DeleteDelta
    {
        public DeleteDelta(SubDivUndoStream stream, SubDivBodyWrapper body)
            : base(stream)
        {
            m_body = body;
            m_data = body.GetData();
        }
    }

    internal partial class EmptyDelta
    {
        public EmptyDelta(SubDivUndoStream stream)
            : base(stream)
        {
        }
    }
}
