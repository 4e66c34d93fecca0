/*
 * Adds in-place Swap and Shuffle extension methods for any IList.
 */
using System.Collections.Generic;
public static class ListUtility
{
    public static void Swap<T>(this IList<T> list, int indexA, int indexB)
    {
        (list[indexA], list[indexB]) = (list[indexB], list[indexA]);
    }

    /// <summary>
    /// Fisher–Yates shuffle walking down from the last index; lists of zero or one element are left
    /// unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // n + 1 is passed so slot n can keep its own element, provided RandomUtility.Range
            // excludes its upper bound.
            int k = RandomUtility.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
