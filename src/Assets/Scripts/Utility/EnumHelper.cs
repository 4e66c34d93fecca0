/*
 * Two enum helpers: one lists every value of an enum type, the other steps to the next value,
 * wrapping from the last back to the first.
 */
using System;
using System.Collections.Generic;

public static class EnumHelper
{
    public static List<T> GetListOfEnumValues<T>() where T : struct
    {
        List<T> enumValues = new List<T>();

        var temp = Enum.GetValues(typeof(T));

        for (int i = 0; i < temp.Length; i++)
        {
            enumValues.Add((T) temp.GetValue(i));
        }
        
        return enumValues;
    }
    
    public static T Next<T> (this T src) where T : struct
    {
        if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));
 
        T[] Arr = (T[])Enum.GetValues(src.GetType());
        int j = Array.IndexOf<T>(Arr, src) + 1;
        // For example, AchievementCondition.CgiVictoryAllLegendaries.Next() wraps to
        // LegendaryKnowledge; an undefined value also yields the first, since IndexOf gives -1.
        return (Arr.Length==j) ? Arr[0] : Arr[j];            
    }
}
