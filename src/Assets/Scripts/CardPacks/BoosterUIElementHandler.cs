using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoosterUIElementHandler : MonoBehaviour
{
    public TwoDCardArtRenderer artRenderer;
    public TextMeshProUGUI boosterName;

    // These elements below have a similar brightness.
    // These colour the base of the booster image.
    public List<Image> elementsToRecolourBase;
    // These elements are are a brighter tone.
    // These colour the top of the booster image.
    public List<Image> elementsToRecolourBrighter;

    // Components and values that won't change
    // that only need to be initialised once
    private bool initialized = false;
    /// <summary>
    /// One-time setup first, then art and title; can be called again for another booster.
    /// </summary>
    public void SetBooster(Types.Booster booster)
    {
        SetInitialArtValues();
        SetBoosterArt(booster);
        SetBoosterTitle(booster);
    }

    private void SetBoosterTitle(Types.Booster booster)
    {
        boosterName.text = booster.set.LocalisedName;
    }

    /// <summary>
    /// Art placement comes from the set's booster image card. Colours only change when the set has
    /// a booster colour; otherwise the images keep whatever colours they had, including a previous
    /// booster's.
    /// </summary>
    private void SetBoosterArt(Types.Booster booster)
    {
        // Get and set the booster card image
        Types.Card cardDataForBooster = CardLibraryManager.GetBoosterCardImageForSet(booster.set);
        Sprite artSprite = CardLibraryManager.GetCardArtSprite(cardDataForBooster);
        artRenderer.SetCardArt(artSprite);
        artRenderer.SetArtSizeFactor(cardDataForBooster.artSize);
        artRenderer.SetXOffset(cardDataForBooster.artXPosition);
        artRenderer.SetYOffset(cardDataForBooster.artYPosition); 

        // Recolour the booster UI elements
        if (!string.IsNullOrEmpty(booster.set.setBoosterColour))
        {
            // Recolour the base elements
            Color baseColour = booster.set.GetSetBoosterColour();
            foreach (var imageElement in elementsToRecolourBase)
            {
                imageElement.color = baseColour;
            }
            // Recolour the brighter elements
            Color brighterBaseColour = booster.set.GetSetLighterColour();
            foreach (var imageElement in elementsToRecolourBrighter)
            {
                imageElement.color = brighterBaseColour;
            }
        }
    }

    private void SetInitialArtValues()
    {
        // Setup runs at most once per handler.
        if (initialized) return;
        initialized = true;
    }
}
