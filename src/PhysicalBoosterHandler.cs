/*
 * Dresses a physical booster pack for a card set. It writes the set's localised name and shows the
 * set's booster card art without parallax. It also tints two groups of meshes with the set's base
 * and lighter colours.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class PhysicalBoosterHandler : MonoBehaviour
{
    public TextMeshPro boosterName;
    public PhysicalArtRenderer boosterArt;
    public List<MeshRenderer> baseColourObjects;
    public List<MeshRenderer> lighterColourObjects;
    public void SetBooster(Types.Booster booster)
    {
        SetArt(booster);
        SetTitle(booster);
    }

    private void SetTitle(Types.Booster booster)
    {
        boosterName.text = booster.set.LocalisedName;
    }

    private void SetArt(Types.Booster booster)
    {
        var card = CardLibraryManager.GetBoosterCardImageForSet(booster.set);
        boosterArt.SetArt(card);
        // Turned off after SetArt so the booster art stays fixed, since SetArt leaves this flag
        // unchanged.
        boosterArt.parralaxArt = false;
        var baseColourForThisSet = booster.set.GetSetBoosterColour();
        var lighterColurForThisSet = booster.set.GetSetLighterColour();
        foreach (var toSet in baseColourObjects)
        {
            RecolourElement(baseColourForThisSet, toSet);
        }
        foreach (var toSet in lighterColourObjects)
        {
            RecolourElement(lighterColurForThisSet, toSet);
        }
    }

    private static void RecolourElement(Color baseColourForSet, MeshRenderer toRecolour)
    {
        // Copies the renderer's current material and tints the copy, then assigns the copy back to
        // the renderer.
        var mat = new Material(toRecolour.material);
        mat.SetColor("_BaseColor", baseColourForSet);
        toRecolour.material = mat;
    }
}
