// Stand-in for the CAD host API: namespace OblaLio.Collections.
using System.Collections.Generic;
using System.Linq;

namespace OblaLio.Collections
{
    public static class EmptyList<T> { public static IList<T> Default => System.Array.Empty<T>(); }

    public static class CollectionHelper
    {
        public static T GetFirstMember<T>(IEnumerable<T> items) { return items.FirstOrDefault(); }
        public static ICollection<T> CreateNonNull<T>(T[] items) { return new List<T>(items.Where(x => x != null)); }
    }

    public class Set<T> : HashSet<T> { }

    public interface IMultiValueDictionary<TKey, TValue> { }
    public class MultiValueDictionary<TKey, TValue> : IMultiValueDictionary<TKey, TValue> { }
    public class Pair<A, B> { }
    public class Triple<A, B, C> { }
    public class Quadruple<A, B, C, D> { }
    public static class SurfaceHelper { public enum uvGridRes { Default } }
}
