using System;
using System.Linq;
using SubDivWrapper;

namespace OblaLio.Modeler
{
    public partial class SubDivBodyWrapper
    {
        /// <summary>
        /// A body from xyz per vertex and face loops: face k takes the next vClass[k] indices. Throws
        /// on an empty or inconsistent block. With record, the creation is recorded for undo.
        /// </summary>
        public static unsafe ISubDivBody CreateSubDivFromData(float[] coords, int[] indices, int[] vClass, bool record)
        {
            if (coords.Length == 0 || vClass.Length == 0 || coords.Length % 3 != 0 || vClass.Sum() != indices.Length)
                throw new ArgumentException("empty or inconsistent cage data");
            Subdivision* sd = Subdivision.Create(coords.Select(c => (double)c).ToArray(), vClass, indices, null);
            var data = SubDivBodyWrapperData.Create(sd);
            var result = new SubDivBodyWrapper(new InternalBody(data));
            data.AddMissingWrappers(result);
            if (record)
                SubDivUndoable.Instance.RecordCreate(result);
            return result;
        }
    }
}
