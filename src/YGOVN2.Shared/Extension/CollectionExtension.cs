/*
 * Static helpers called by class name rather than as extension methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace YGOVN2.Shared.Extension
{
    public static class CollectionExtension
    {
        /// <summary>
        /// Reads only the first item, so a null or empty source gives false.
        /// </summary>
        public static bool Any(IEnumerable source) => source != null && source.GetEnumerator().MoveNext();

        public static IEnumerable<int> Distinct(IEnumerable<int> source, IEqualityComparer<int> comparer) => source.Distinct(comparer);

        /// <summary>
        /// Matches on DuelistId, not on Id.
        /// </summary>
        public static bool IsFoundIn(List<Duelist> duelists, int duelistId) => duelists != null && duelists.Exists(d => d.DuelistId == duelistId);
    }

    public class IntComparer : IEqualityComparer<int>
    {
        public bool Equals(int x, int y) => x == y;

        public int GetHashCode(int obj) => obj;
    }
}
