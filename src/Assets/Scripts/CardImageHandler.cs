/*
 * Fills a 2D card face's UI from either a Card or a PhysicalCard. SetPhysicalCard shows the damage
 * and shiny overlays from the card's condition and shiny flag, while SetCard hides both. Both then
 * load the art and call SetCardFrame, which sets the template, colourblind label, art size and
 * offsets, texts, power and ability sprites, and set letter and icon, and clears the name tear.
 */
using static Types;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CardImageHandler: MonoBehaviour
{
    [SerializeField]
    private Image cardArtGO;
    
    [SerializeField]
    private GameObject cardArtResizeParent;

    [SerializeField]
    private TextMeshProUGUI titleGO;
    
    [SerializeField]
    private TextMeshProUGUI artistNameGO;

    [SerializeField]
    private TextMeshProUGUI descriptionGO;
    
    [SerializeField]
    private TextMeshProUGUI setLetter;
    
    [SerializeField]
    private GameObject colourblindParent;
    
    [SerializeField]
    private TextMeshProUGUI colourName;
    
    [SerializeField]
    private Image powerGO;

    [SerializeField]
    private Image abilityGO;

    [SerializeField]
    private Image cardTemplateGO;

    [SerializeField]
    private GameObject damageTexture;
    
    [SerializeField]
    private GameObject nameTearImage;

    [SerializeField]
    private GameObject shinyTexture;
    
    [SerializeField]
    private GameObject trendingIndicator;
    
    [SerializeField]
    private GameObject trendingFireParticles;

    [SerializeField]
    private Image setIcon;

    public TwoDCardArtRenderer cardArtRenderer;
    
    public TextMeshProUGUI trendingMessage;

    private ColourblindManager colourblindManager;

    private PhysicalCard physicalCard;
    private Card card;
    
    private void Awake()
    {
        colourblindManager = ManagerUtility.GetManager<ColourblindManager>();
    }
    
    /// <summary>
    /// The card field is never cleared, so after any SetCard call this returns that card even if
    /// SetPhysicalCard was called later. With neither set, it fails on a null physicalCard.
    /// </summary>
    public Card GetCard()
    {
        if (card != null)
        {
            return card;
        }
        
        return physicalCard.card;
    }

    public PhysicalCard GetPhysicalCard()
    {
        return physicalCard;
    }
    
    public void SetPhysicalCard(PhysicalCard cardToSet)
    {
        physicalCard = cardToSet;
        // Only the Used condition shows damage.
        damageTexture.SetActive(physicalCard.condition == CardCondition.Used);
        shinyTexture.SetActive(physicalCard.shiny);
        
        LoadArtFromLibrary(cardToSet.card);
        
        SetCardFrame(cardToSet.card);
    }
    
    public void SetCard(Card cardToSet)
    {
        card = cardToSet;
        damageTexture.SetActive(false);
        shinyTexture.SetActive(false);
        
        LoadArtFromLibrary(cardToSet);
        
        SetCardFrame(cardToSet);
    }

    private void LoadArtFromLibrary(Card cardToSet)
    {
        cardArtRenderer.SetCardArt(CardLibraryManager.GetCardArtSprite(cardToSet));
    }

    public void SetCardFrame(Card cardToSet)
    {        
        cardTemplateGO.sprite = CardLibraryManager.GetCardTemplateSprite(cardToSet);
        
        // The null check lets this run when no colourblind manager was obtained in Awake.
        if (colourblindManager != null && colourblindManager.ColourblindMode)
        {
            colourblindParent.SetActive(true);
            colourName.text = LocalisationUtility.EnumToLocalisedString(cardToSet.colour);
        }
        else
        {
            colourblindParent.SetActive(false);
        }
        
        cardArtRenderer.SetArtSizeFactor(cardToSet.artSize);
        cardArtRenderer.SetXOffset(cardToSet.artXPosition);
        cardArtRenderer.SetYOffset(cardToSet.artYPosition);

        titleGO.text = cardToSet.LocalisedName;

        // On an exception the object's name is logged and the artist text keeps its previous
        // value.
        try
        {
            artistNameGO.text = cardToSet.LocalisedArtistName != null ? cardToSet.LocalisedArtistName : "";
        }
        catch
        {
            Debug.Log(gameObject.name);
        }

        descriptionGO.text = cardToSet.LocalisedDescription;

        powerGO.sprite = CardLibraryManager.GetPowerSprite(cardToSet.power);
        abilityGO.sprite = CardLibraryManager.GetAbilitySprite(cardToSet.ability.id);

        Set set = CardLibraryManager.GetSetForCard(cardToSet);
        
        if (set != null && !string.IsNullOrEmpty(set.LocalisedName))
        {
            // Shows the first character of the set's localised name.
            setLetter.text = set.LocalisedName[0].ToString();

            Sprite icon = CardLibraryManager.GetSetIcon(set);
            
            if (icon == null)
            {
                setIcon.enabled = false;
            }
            else
            {
                setIcon.enabled = true;
                setIcon.sprite = icon;
            }
        }
        else
        {
            // With no set or an empty set name, the icon is hidden but setLetter keeps its
            // previous text.
            setIcon.enabled = false;
        }

        // Every refresh clears the name tear, so a tear has to be switched on after the card is
        // set.
        ToggleNameTear(false);
    }
    
    public void ToggleNameTear(bool toggle)
    {
        nameTearImage.SetActive(toggle);
    }
    
    public void ToggleTrendingIndicator(bool toggle)
    {
        trendingIndicator.SetActive(toggle);
        trendingFireParticles.SetActive(toggle);
    }
}
