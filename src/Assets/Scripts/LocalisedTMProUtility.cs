/*
 * Keeps a list of registered LocalisedTMPro components; LocalisationChanged asks each one to
 * re-localise from its stored source text, and Remove takes one out.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalisedTMProUtility : MonoBehaviour
{
    private List<LocalisedTMPro> registeredTextUguiTexts = new List<LocalisedTMPro>();

    public void Register(LocalisedTMPro text)
    {
        registeredTextUguiTexts.Add(text);
    }

    public void Remove(LocalisedTMPro text)
    {
        registeredTextUguiTexts.Remove(text);
    }

    public void LocalisationChanged()
    {
        foreach (LocalisedTMPro localisedTextUgui in registeredTextUguiTexts)
        {
            localisedTextUgui.LocaliseText();
        }
    }
}
