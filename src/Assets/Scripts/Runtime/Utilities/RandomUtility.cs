/*
 * Thin wrappers over UnityEngine.Random for picking numbers, list elements and enum values.
 */
using System;
using System.Collections.Generic;

public static class RandomUtility
{
    // max is exclusive, as with UnityEngine.Random
    public static int Range(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static float Range(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static T SelectRandomElementFromList<T>(List<T> list)
    {
        // Any index from 0 to Count - 1 can come up, so the list must not be empty.
        return list[Range(0, list.Count)];
    }

    public static T PopRandomElementFromList<T>(this List<T> list)
    {
        // The chosen element is removed from the list passed in.
        int index = Range(0, list.Count);
        T element = list[index];
        list.RemoveAt(index);
        return element;
    }

    public static T RandomEnumValue<T>() where T : struct
    {
        T[] values = (T[])Enum.GetValues(typeof(T));
        return values[Range(0, values.Length)];
    }
}
