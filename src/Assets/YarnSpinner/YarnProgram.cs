using System;
using UnityEngine;

/**
 * Yarn programs that may be used by a DialogueRunner (and in the future, other runners).
 */

public class YarnProgram : ScriptableObject
{
    /// <summary>
    /// Stores the compiled text of the program as a serialized byte array after build time.
    /// </summary>
    [SerializeField, HideInInspector]
    public byte[] compiledProgram;

    [SerializeField]
    public TextAsset baseLocalisationStringTable;

    [SerializeField]
    public string baseLocalizationId;

    /// <summary>
    /// Class for storing localizations in the editor, not used at build time
    /// </summary>
    [SerializeField, HideInInspector]
    public YarnTranslation[] localizations = new YarnTranslation[0];

    /// <summary>
    /// Parses the bytes again on every call, so callers should keep the returned program rather
    /// than call this repeatedly.
    /// </summary>
    public Yarn.Program GetProgram()
    {
        return Yarn.Program.Parser.ParseFrom(compiledProgram);
    }
}

[System.Serializable]
public class YarnTranslation
{
    public string languageName;
    public TextAsset text;

    /// <summary>
    /// The text asset is optional and defaults to null.
    /// </summary>
    public YarnTranslation(string LanguageName, TextAsset Text = null)
    {
        languageName = LanguageName;
        text = Text;
    }
}
