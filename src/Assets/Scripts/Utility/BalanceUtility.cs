/*
 * Flattens balance entries set in the Unity inspector into three static name-keyed lookups, one
 * each for integers, floats and strings. Awake calls Initialize, which rebuilds the dictionaries
 * from all eight lists, and the static getters then read them from anywhere. A getter called
 * before any Initialize finds a null dictionary and throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BalanceUtility : MonoBehaviour
{
    /// <summary>
    /// FormerlySerializedAs makes Unity load data saved under the other field name into this list.
    /// </summary>
    [FormerlySerializedAs("cardPriceValues")] public List<GameBalanceEntry> cardValues;
    public List<GameBalanceEntry> startingValues;
    public List<GameBalanceEntry> customerValues;
    public List<GameBalanceEntry> marketplaceValues;
    public List<GameBalanceEntry> tournamentValues;
    public List<GameBalanceEntry> requestValues;
    public List<GameBalanceEntry> trendValues;
    public List<GameBalanceEntry> newsEventValues;

    /// <summary>
    /// Shared by all instances; each Initialize replaces them, so the last instance to wake
    /// supplies every value.
    /// </summary>
    private static Dictionary<string, int> integerEntries;
    private static Dictionary<string, float> floatEntries;
    private static Dictionary<string, string> stringEntries;

    private void Awake()
    {
        Initialize();
    }

    [System.Serializable]
    public class GameBalanceEntry
    {
        [TextArea] public string description;

        public int integerValue;
        public int integerRangeValue;
        public float floatValue;
        public float floatRangeValue;
        public string stringValue;

        public string name;
        public GameBalanceValueType type;

        /// <summary>
        /// Neither min/max pair is read in this class; only the stored range value reaches the
        /// lookups.
        /// </summary>
        public float floatMin;
        public float floatMax;

        public int intMin;
        public int intMax;
    }

    [System.Serializable]
    public enum GameBalanceValueType
    {
        Integer,
        IntegerRange,
        Float,
        FloatRange,
        String
    }

    public static int GetIntegerValue(string name)
    {
        // A missing name throws KeyNotFoundException. Asking GetFloatValue for an Integer entry
        // fails the same way, because each type has its own dictionary.
        return integerEntries[name];
    }
    
    public static float GetFloatValue(string name)
    {
        return floatEntries[name];
    }

    public static string GetStringValue(string name)
    {
        return stringEntries[name];
    }

    public void Initialize()
    {
        integerEntries = new Dictionary<string, int>();
        floatEntries = new Dictionary<string, float>();
        stringEntries = new Dictionary<string, string>();
        
        AddListToDictionaries(cardValues);
        AddListToDictionaries(startingValues);
        AddListToDictionaries(customerValues);
        AddListToDictionaries(marketplaceValues);
        AddListToDictionaries(tournamentValues);
        AddListToDictionaries(requestValues);
        AddListToDictionaries(trendValues);
        AddListToDictionaries(newsEventValues);
    }

    /// <summary>
    /// Range entries store only integerRangeValue or floatRangeValue, so a FloatRange entry with
    /// floatRangeValue 2.5 reads back as 2.5. Add throws on a name repeated within one type across
    /// any of the lists, which stops the rest of Initialize.
    /// </summary>
    private void AddListToDictionaries(List<GameBalanceEntry> input)
    {
        foreach (var v in input)
        {
            switch (v.type)
            {
                case GameBalanceValueType.Float:
                    floatEntries.Add(v.name, v.floatValue);
                    break;
                case GameBalanceValueType.FloatRange:
                    floatEntries.Add(v.name, v.floatRangeValue);
                    break;
                case GameBalanceValueType.Integer:
                    integerEntries.Add(v.name, v.integerValue);
                    break;
                case GameBalanceValueType.IntegerRange:
                    integerEntries.Add(v.name, v.integerRangeValue);
                    break;
                case GameBalanceValueType.String:
                    stringEntries.Add(v.name, v.stringValue);
                    break;
            }
        }
    }
}
