/*
 * Null-aware helpers that the data structs use in their Equals overrides: both return true when
 * both arguments are null and false when exactly one is null, and otherwise compare contents.
 */
using System.Collections;

namespace ModelsEngine.Data
{
    public static class Comparer
    {
        public static bool EqualsIEnumerable<T>(T a, T b) where T : ICollection
        {
            if ((a == null && b != null) || (a != null && b == null))
            {
                return false;
            }
            if (a != null && b != null)
            {
                // Counts must match first; elements are then compared pairwise in order with
                // object.Equals, so struct elements use their own Equals override, e.g. {1,2}
                // against {1,3} fails at the second item.
                if (!a.Count.Equals(b.Count))
                {
                    return false;
                }
                IEnumerator aenum = a.GetEnumerator();
                IEnumerator benum = b.GetEnumerator();
                while (aenum.MoveNext() && benum.MoveNext())
                {
                    if (!aenum.Current.Equals(benum.Current))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool EqualsStrings(string a, string b)
        {
            if ((a == null && b != null) || (a != null && b == null))
            {
                return false;
            }
            if (a != null && b != null)
            {
                if (!a.Equals(b))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
