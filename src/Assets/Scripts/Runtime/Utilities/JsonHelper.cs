/*
 * Converts arrays to and from JSON with Unity's JsonUtility, which cannot handle a bare top-level
 * array. It also swaps turn placeholders in text for the game's unit words.
 */
using UnityEngine;
using System;
public static class JsonHelper
{
    /// <summary>
    /// The JSON must have the form {"Items":[...]}, because the field name is the key JsonUtility
    /// reads and writes.
    /// </summary>
    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }

    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.Items;
    }

    /// <summary>
    /// This overload always pretty-prints.
    /// </summary>
    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper, true);
    }

    public static string ToJson<T>(T[] array, bool prettyPrint)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper, prettyPrint);
    }

    /// <summary>
    /// "*Turn*" cannot match inside "*Turns*" because the closing asterisk differs, so the order of
    /// the replacements does not matter; either capitalisation gets the same text from
    /// ToTextUtilities.
    /// </summary>
    public static string ReplaceGameSpecificTerms(string input)
    {
        input = input.Replace("*Turn*",
            ToTextUtilities.GetTurnUnit(false));
        input = input.Replace("*turn*",
                    ToTextUtilities.GetTurnUnit(false));
        input = input.Replace("*Turns*",
                    ToTextUtilities.GetTurnUnit(true));
        input = input.Replace("*turns*",
                    ToTextUtilities.GetTurnUnit(true));

        return input;
    }
}
