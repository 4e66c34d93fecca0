/*
 * Translates source strings into the current language, using a table loaded once from a
 * semicolon-separated CSV. Initialize must run before any lookup. Its first row names the language
 * columns. Each later row maps its first cell, the source string, to one translation per
 * recognised column. Lookups key on the source string and the language set with SetLanguage. On a
 * miss they either log the string or append it to a CSV and return the source text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
public static class LocalisationUtility
{
    static readonly bool writeMissingStringsToFile = false;
    static readonly bool logErrors = true;
    private static bool initialized = false;
    [System.Serializable]
    public enum Language
    {
        English,
        French,
        Spanish,
        Russian,
        Chinese,
        Japanese
    }
    private static Language currentLanguage = Language.English;

    /// <summary>
    /// Used as the dictionary key; a struct compares by both fields, so one source string can hold
    /// one translation per language.
    /// </summary>
    private struct LanguageMap
    {
        public Language language;
        public string sourceString;
    }
    private static Dictionary<LanguageMap, string> localisations;
    private static List<string> languageIndex;
    /// <summary>
    /// Remembers strings already appended this session, so each missing string is written at most
    /// once.
    /// </summary>
    private static List<string> addedStrings = new List<string>();

    public static void SetLanguage(Language language)
    {
        currentLanguage = language;
    }

    public static Language GetLanguage()
    {
        return currentLanguage;
    }

    public static string GetLocalisation(this string input, bool leadingSpace = false, bool trailingSpace = false)
    {
        if (!initialized)
        {
            Debug.LogError("Localisation utility not initialized before getting localisation!");
        }
        string income = GetLocalisedString(input);
        // Padding spaces are skipped for Chinese and Japanese.
        if (leadingSpace && currentLanguage != Language.Chinese && currentLanguage != Language.Japanese)
            income = " " + income;
        if (trailingSpace && currentLanguage != Language.Chinese && currentLanguage != Language.Japanese)
            income = income + " ";


        return income;
    }

    /// <summary>
    /// Null or whitespace input returns "". A miss is retried after stripping one leading and one
    /// trailing double quote, e.g. "\"Hello\"" is looked up again as "Hello". A second miss returns
    /// the stripped text.
    /// </summary>
    private static string GetLocalisedString(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return "";
        LanguageMap languageMap = new LanguageMap { sourceString = input, language = currentLanguage };
        string localisation;
        if (!localisations.TryGetValue(languageMap, out localisation))
        {
            if (input[0] == '"') { input = input.Substring(1); }
            if (input[input.Length - 1] == '"') { input = input.Substring(0, input.Length - 1); }
            languageMap = new LanguageMap { sourceString = input, language = currentLanguage };
            if (!localisations.TryGetValue(languageMap, out localisation))
            {
                if (writeMissingStringsToFile)
                    WriteMissingStringToFile(input);
                else if (logErrors)
                    Debug.LogError("Could not find localisation for \"" + input + "\"");
                return input;
            }
        }
        return localisation;
    }
    private static void WriteMissingStringToFile(string input)
    {

        if (!addedStrings.Contains(input))
        {
            string stackTrace = System.Environment.StackTrace;

            string path = @"D:\UnityProjects\kardboardkings-unity\Assets\Text\localisedStrings.csv";

            string alternatePath = @"C:\$$Game Dev\Unity Projects\kardboard-kings\Assets\Text\localisedStrings.csv";

            string appendableText = System.Environment.NewLine + input + ";";

            // Any failure writing the first path falls back to the second; a failure there
            // propagates to the caller.
            try
            {
                System.IO.File.AppendAllText(path, appendableText);
            }
            catch (System.Exception)
            {
                System.IO.File.AppendAllText(alternatePath, appendableText);
            }
            addedStrings.Add(input);
        }
    }
    /// <summary>
    /// Later calls return at once, so a second TextAsset is never loaded. Carriage returns are
    /// removed so Windows line endings split cleanly on '\n'.
    /// </summary>
    public static void Initialize(TextAsset text)
    {
        if (initialized)
            return;

        //Localisation read from a CSV.
        char lineSeperater = '\n'; // It defines line seperate character
        char surround = ';';
        List<string> fields = text.text.Replace("\r", "").Split(lineSeperater).ToList();

        localisations = new Dictionary<LanguageMap, string>();
        List<Language> allLanguagesList = EnumHelper.GetListOfEnumValues<Language>();

        int index = 0;
        foreach (string field in fields)
        {
            List<string> localiseArray = field.Split(surround).ToList();
            if (index == 0)
            {//Reads the first entry in to a list of languages as they appear in the csv.
                // Header cells are kept by column position; row cells are matched to languages by
                // the same index.
                languageIndex = localiseArray;
            }
            else
            {//iterates through the list of languages and assigns each row in the array the correct language.
                string sourceString = "";
                for (int i = 0; i < localiseArray.Count; i++)
                {
                    try
                    {
                        if (i == 0)
                            sourceString = localiseArray[i];
                        else
                        {
                            Language thisLanguage = Language.English;
                            bool isLanguage = false;

                            // This column name is stored as English, the default of thisLanguage.
                            if (languageIndex[i] == "English(Corrected)")
                            {
                                isLanguage = true;
                            }
                            else
                            {
                                foreach (Language l in allLanguagesList)
                                {
                                    if (languageIndex[i].Contains(l.ToString()))
                                    {
                                        isLanguage = true;
                                        System.Enum.TryParse((languageIndex[i]), out thisLanguage);//shove it in.
                                    }
                                }
                            }
                            // Columns with no recognised language, such as notes, are skipped.
                            if (!isLanguage)
                            {
                                continue;
                            }
                            LanguageMap languageMap = new LanguageMap { sourceString = sourceString, language = thisLanguage };
                            // The first translation for a source string and language wins; later
                            // duplicate rows are ignored.
                            if (!localisations.ContainsKey(languageMap))
                            {
                                localisations.Add(languageMap, localiseArray[i]);
                            }

                        }
                    }
                    catch
                    {
                        Debug.LogError("Parsing CSV failed at line: " + field);
                    }
                }
            }
            index++;
        }
        initialized = true;
    }

    /// <summary>
    /// Strips all whitespace, e.g. "a b\tc" becomes "abc".
    /// </summary>
    private static string GetKey(string input)
    {
        return Regex.Replace(input, @"\s+", "");
    }

    /// <summary>
    /// Looks up the value's ToString() text, so enum member names serve as the source strings.
    /// </summary>
    public static string EnumToLocalisedString(this object enumInput)
    {
        return GetLocalisation(enumInput.ToString());
    }
}
