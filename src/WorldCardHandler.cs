/*
 * Sets up a 3D card model from either a PhysicalCard, which carries condition and shine, or a bare
 * card definition. Whichever overload runs stores its argument and clears the other, so
 * GetPhysicalCard or GetCard returns null for the form not last set. Both overloads go through
 * SetCardFrame for textures and text and through the art renderer. SetLegendaryCard adds an
 * overlay for a legendary unlock, keeping its particles hidden until EnableLegendaryParticles is
 * called.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using static Types;

public class WorldCardHandler : MonoBehaviour
{
    public GameObject damageTextureFront;
    public GameObject damageTextureBack;
    public GameObject nameTear;
    public GameObject shinyMaterial;
    public GameObject colourblindParent;
    public TextMeshPro colourblindText;

    public MeshRenderer cardFrame;
    public MeshRenderer cardFrameTransparent;
    public TextMeshPro cardTitle;
    public TextMeshPro cardArtistName;
    public TextMeshPro cardDescription;
    public TextMeshPro cardSetNameIcon;
    public MeshRenderer cardPower;
    public MeshRenderer cardAbility;
    public MeshRenderer setImage;

    public GameObject legendaryCardOverlay;
    public GameObject legendaryCardName;
    public GameObject legendaryCardBackground;
    public List<GameObject> legendaryParticles;
    public GameObject legendaryShinyLayer;
    public PhysicalArtRenderer physicalArtRenderer;
    public GameObject cardSide;

    private ColourblindManager colourblindManager;

    private PhysicalCard physicalCard;
    private LegendaryCard legendaryCard;
    private Types.Card card;

    private void Awake()
    {
        colourblindManager = ManagerUtility.GetManager<ColourblindManager>();
    }

    public void ToggleNameTear(bool toggle)
    {
        // The tear and the title are shown exclusively: true shows the tear and hides the title.
        nameTear.SetActive(toggle);
        cardTitle.gameObject.SetActive(!toggle);
    }

    public void SetLegendaryCard(LegendaryCardUnlock card)
    { 
        // Looks up the legendary entry whose unlock condition equals the argument, then reuses
        // that condition to find its material mapping.
        LegendaryCard matchedCard = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards.Find(l => l.unlockCondition == card);
        legendaryCard = matchedCard;

        //SET MATERIAL
        legendaryCardBackground.GetComponent<MeshRenderer>().material = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCardMaterialMappings.Find(l => l.legendaryCardUnlock == matchedCard.unlockCondition).material;

        legendaryCardOverlay.SetActive(true);
        legendaryCardName.GetComponent<TextMeshPro>().text = LocalisationUtility.GetLocalisation("Legendary Card:") + matchedCard.LocalisedName;
        ToggleNameTear(false);

        // Particles start hidden; EnableLegendaryParticles turns them on later.
        foreach (GameObject lp in legendaryParticles)
        { 
            lp.SetActive(false);
        }
    }

    public void EnableLegendaryParticles()
    {
        foreach (GameObject lp in legendaryParticles)
        {
            lp.SetActive(true);
        }
    }

    public void SetCard(PhysicalCard cardToSet)
    {
        card = null;

        // The colour label is shown only when the manager exists and colourblind mode is on; this
        // method doesn't hide it otherwise.
        if(colourblindManager != null && colourblindManager.ColourblindMode)
        {
            colourblindParent.SetActive(true);
            colourblindText.text = LocalisationUtility.EnumToLocalisedString(cardToSet.card.colour);
        }

        physicalCard = cardToSet;
        SetCardFrame(cardToSet.card);

        physicalArtRenderer.SetArt(cardToSet.card);
        physicalArtRenderer.transformToCheckForParralax = this.transform;
        // Parallax art and the shiny layer both follow the card's shiny flag.
        physicalArtRenderer.parralaxArt = cardToSet.shiny;

        // Damage textures appear on both faces only for the Used condition.
        damageTextureFront.SetActive(cardToSet.condition == CardCondition.Used);
        damageTextureBack.SetActive(cardToSet.condition == CardCondition.Used);
        shinyMaterial.SetActive(cardToSet.shiny);
        ToggleNameTear(false);
    }

    public void SetCard(Types.Card cardToSet)
    {
        physicalCard = null;

        if (colourblindManager != null && colourblindManager.ColourblindMode)
        {
            colourblindParent.SetActive(true);
            colourblindText.text = LocalisationUtility.EnumToLocalisedString(cardToSet.colour);
        }

        card = cardToSet;
        SetCardFrame(cardToSet);

        physicalArtRenderer.SetArt(cardToSet);
        physicalArtRenderer.transformToCheckForParralax = this.transform;
        // A bare card has no condition or shine, so damage, shine and parallax are all turned off.
        physicalArtRenderer.parralaxArt = false;

        damageTextureFront.SetActive(false);
        damageTextureBack.SetActive(false);
        shinyMaterial.SetActive(false);
        ToggleNameTear(false);
    }

    public PhysicalCard GetPhysicalCard()
    {
        return physicalCard;
    }

    public Types.Card GetCard()
    {
        return card;
    }

    public void SetCardFrame(Types.Card cardToSet)
    {
        // Frame, power and ability images are set by swapping the _BaseMap texture on each
        // renderer's material.
        cardFrame.material.SetTexture("_BaseMap", CardLibraryManager.GetCardTemplateTexture(cardToSet));
        cardFrameTransparent.material.SetTexture("_BaseMap", CardLibraryManager.GetCardTemplateTexture(cardToSet));

        cardTitle.text = cardToSet.LocalisedName;
        cardArtistName.text = cardToSet.LocalisedArtistName;
        cardDescription.text = cardToSet.LocalisedDescription;

        cardPower.material.SetTexture("_BaseMap", CardLibraryManager.GetPowerTexture(cardToSet.power));
        cardAbility.material.SetTexture("_BaseMap", CardLibraryManager.GetAbilityTexture(cardToSet.ability.id));

        Set set = CardLibraryManager.GetSetForCard(cardToSet);
        // The set marker shows the first character of the localised set name, e.g. "F" for a set
        // named "Forest"; with no set or an empty name the marker is hidden instead. The icon
        // texture is left as it was when no sprite is found.
        if (set != null && !string.IsNullOrEmpty(set.LocalisedName))
        {
            cardSetNameIcon.text = set.LocalisedName[0].ToString();

            Sprite setIcon = CardLibraryManager.GetSetIcon(set);
            if (setIcon != null)
            {
                setImage.material.SetTexture("_BaseMap", setIcon.texture);
            }
        }
        else
        {
            cardSetNameIcon.gameObject.SetActive(false);
        }
    }
}
