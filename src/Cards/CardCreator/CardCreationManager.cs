/*
 * Runs an in-game card editor around one working Card. Buttons cycle its ability, colour and
 * power, input fields set its text, and an art picker sets its sprite. Each change is drawn onto
 * two CardImageHandler previews: a UI card and a screenshot card. Every frame, Update turns three
 * slider values into art size and offsets and writes them into the card and both previews. Saving
 * either adds a new card or overrides an existing one through CardLibraryManager, then writes the
 * whole library to cardList.json and reloads the library from that text. LoadCard copies a library
 * card into the editor.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Types;

public class CardCreationManager : MonoBehaviour
{
    /// <summary>
    /// Set to Save by OpenSaveCardDialogue and to Load by RenderCardList when it is called on its
    /// own.
    /// </summary>
    public enum SaveLoadState
    {
        Save,
        Load
    };

    #region Variables
    #region Public Variables
    public TextAccessor textAccessor;
    public CardImageHandler uiCard;
    public CardImageHandler screenshotCard;
    public GameObject artSelectionUI;
    public GameObject cardCreationUI;
    public GameObject saveCardUI;
    public GameObject savingNoti;
    /// <summary>
    /// Hidden while SaveCurrentCardLibrary runs and shown again when it finishes, as savingNoti is
    /// toggled the opposite way.
    /// </summary>
    public List<GameObject> toDisableWhileSaving;
    public GameObject artPrefab;
    public GameObject artScrollManager;
    public TMP_InputField cardName;
    public TMP_InputField artistName;
    public TMP_InputField flavourText;
    public Image abilityImage;
    public Image colourImage;
    public Image powerImage;
    public DevToolsManager devToolsManager;
    #endregion
    #region Private Variables
    /// <summary>
    /// Working card edited by every handler below. Update writes into it each frame, so it must be
    /// set from Start onward.
    /// </summary>
    private Card currentCard;
    /// <summary>
    /// Art is held apart from the card and passed next to it when the card is added to or
    /// overridden in the library.
    /// </summary>
    private Sprite currentArt;
    /// <summary>
    /// Built only when the art scroll area has no children, so SelectCardArt can find the sprite
    /// behind a clicked thumbnail.
    /// </summary>
    private Dictionary<GameObject, Sprite> artMapping;

    private List<CardColour> cardColours;
    /// <summary>
    /// Index into cardColours. It wraps to 0 past the last entry.
    /// </summary>
    private int currentColour;

    private List<CardAbility> abilities;
    private int currentAbility;

    /// <summary>
    /// Power runs from 0 to 10 inclusive and wraps at both ends.
    /// </summary>
    private int minPower = 0;
    private int maxPower = 10;
    private int currentPower;
    public ZenneTix.SliderHandler sizeFactorSlider;
    public ZenneTix.SliderHandler artXPositionSlider;
    public ZenneTix.SliderHandler artYPositionSlider;

    /// <summary>
    /// These are derived from the sliders in Update: size is value times 2, and each offset is
    /// value times 2 minus 1.
    /// </summary>
    private float sizeFactor = 1f;
    private float xOffset = 0;
    private float yOffset = 0;

    #endregion
    #region Load and Save Variables
    public GameObject collectionScrollArea;
    public GameObject cardList;

    public SaveLoadState state;
    public string currentCardSet;
    #endregion
    #endregion
    #region Unity Functions
    /// <summary>
    /// Abilities must be loaded before CreateNewBlankCard, which reads abilities[0]. The colour
    /// list order sets the order that IterateColour cycles through.
    /// </summary>
    private void Start()
    {
        abilities = CardLibraryManager.GetAllAbilities();
        cardColours = new List<CardColour>() { CardColour.Black, CardColour.Blue, CardColour.Green, CardColour.Purple, CardColour.Yellow };
        CreateNewBlankCard();
    }

    /// <summary>
    /// While true, the next UpdateCardImage skips resetting both renderers to size 1 and zero
    /// offsets, then clears the flag.
    /// </summary>
    private bool firstUpdate = true;
    /// <summary>
    /// The sliders are the only source of the art transform, and it is reapplied every frame. For
    /// example, size slider 0.75 gives a factor of 1.5, and X slider 0.25 gives an offset of -0.5.
    /// </summary>
    private void Update()
    {
        sizeFactor = sizeFactorSlider.value * 2f;
        xOffset = (artXPositionSlider.value * 2f) - 1f;
        yOffset = (artYPositionSlider.value * 2f) - 1f;

        currentCard.artSize = sizeFactor;
        currentCard.artXPosition = xOffset;
        currentCard.artYPosition = yOffset;

        uiCard.cardArtRenderer.SetArtSizeFactor(sizeFactor);
        uiCard.cardArtRenderer.SetXOffset(xOffset);
        uiCard.cardArtRenderer.SetYOffset(yOffset);

        screenshotCard.cardArtRenderer.SetArtSizeFactor(sizeFactor);
        screenshotCard.cardArtRenderer.SetXOffset(xOffset);
        screenshotCard.cardArtRenderer.SetYOffset(yOffset);
    }
    #endregion

    #region Card Functions
    public Card GetCurrentCard()
    {
        return currentCard;
    }

    /// <summary>
    /// Needs at least one ability and at least eleven art sprites, because art index 10 is read.
    /// artistName is left unset.
    /// </summary>
    private void CreateNewBlankCard()
    {
        currentCard = new Card()
        {
            ability = this.abilities[0],
            colour = Types.CardColour.Black,
            description = "Enter flavour text here",
            id = 0,
            name = "Enter card name here",
            power = 0,
            rarity = Types.CardRarity.Common
        };
        currentArt = CardLibraryManager.GetAllCardArt()[10];

        UpdateUIRelativeToCurrentCard();

        UpdateCardImage();
    }
    #endregion

    #region UI
    #region Card Properties
    private void UpdateUIRelativeToCurrentCard()
    {
        cardName.text = currentCard.name;
        artistName.text = currentCard.artistName;
        flavourText.text = currentCard.description;

        // Syncs the ability cursor to the card. FindIndex returns -1 when no ability has that id,
        // and abilities[-1] then throws.
        currentAbility = abilities.FindIndex(a => a.id == currentCard.ability.id);
        abilityImage.sprite = CardLibraryManager.GetAbilitySprite(abilities[currentAbility].id);

        currentPower = currentCard.power;
        colourImage.color = CardLibraryManager.GetCardColourMapping(currentCard.colour);
        // The colour and power cursors are synced too, so the next Iterate or Increase call steps
        // from the card's own value.
        currentColour = cardColours.FindIndex(c => c == currentCard.colour);
        powerImage.sprite = CardLibraryManager.GetPowerSprite(currentPower);
    }

    public void LoadCard(Card card)
    {
        // A JSON round trip makes a separate Card object, so editor changes act on that copy and
        // not on the object passed in.
        currentCard = JsonConvert.DeserializeObject<Card>(JsonConvert.SerializeObject(card));
        this.cardList.SetActive(false);

        UpdateUIRelativeToCurrentCard();
        this.currentArt = CardLibraryManager.GetCardArtSprite(currentCard);
        firstUpdate = true;
        // Art settings are read from the passed card and pushed into the sliders with the inverse
        // of Update's mapping. For example, size 1.5 gives slider 0.75, and x -0.5 gives slider
        // 0.25.
        float size = card.artSize;
        float x = card.artXPosition;
        float y = card.artYPosition;

        firstUpdate = true;
        UpdateCardImage();

        sizeFactorSlider.SetValue(size / 2f);
        artXPositionSlider.SetValue((1f + x) / 2f);
        artYPositionSlider.SetValue((1f + y) / 2f);

        // The copy takes the library count as its id, the same numbering SaveAsNewCard uses.
        currentCard.id = CardLibraryManager.GetAllCards().Count;

        this.cardCreationUI.SetActive(true);
    }

    /// <summary>
    /// Hides all four panels. Callers then show the one they need.
    /// </summary>
    private void DisableUI()
    {
        this.cardCreationUI.SetActive(false);
        this.artSelectionUI.SetActive(false);
        this.saveCardUI.SetActive(false);
        this.cardList.SetActive(false);
    }

    /// <summary>
    /// Input field handlers copy the field text into the card and redraw both previews.
    /// </summary>
    public void UpdateName()
    {
        currentCard.name = cardName.text;
        UpdateCardImage();
    }
    public void UpdateArtistName()
    {
        currentCard.artistName = artistName.text;
        UpdateCardImage();
    }
    public void UpdateFlavourText()
    {
        currentCard.description = flavourText.text;
        UpdateCardImage();
    }

    public void OpenArtSelection()
    {
        DisableUI();
        //Retrieve art from CardLibraryManager
        if (artScrollManager.transform.childCount == 0)
        {
            artMapping = new Dictionary<GameObject, Sprite>();
            foreach (Sprite art in CardLibraryManager.GetAllCardArt())
            {
                GameObject instantiatedArt = Instantiate(artPrefab);
                instantiatedArt.GetComponent<ZenneTix.CardCreatorArtHandler>().SetUpArt(art, this);
                instantiatedArt.transform.parent = artScrollManager.transform;
                artMapping.Add(instantiatedArt, art);
            }
        }
        artSelectionUI.SetActive(true);
    }

    /// <summary>
    /// Also used after either save path to return to the editor panel.
    /// </summary>
    private void CloseArtSelection()
    {
        DisableUI();
        cardCreationUI.SetActive(true);
    }

    public void OpenSaveCardDialogue()
    {
        // RenderCardList sets state to Load, so Save is assigned after it.
        RenderCardList();
        saveCardUI.SetActive(true);
        state = SaveLoadState.Save;
    }

    public void SaveAsNewCard()
    {
        // The new id is the current library size. With 12 cards, the new card gets id 12.
        int nextCardId = CardLibraryManager.GetAllCards().Count;
        Card newCard = new Card()
        {
            artSize = this.currentCard.artSize,
            ability = this.currentCard.ability,
            id = nextCardId,
            artXPosition = this.currentCard.artXPosition,
            artYPosition = this.currentCard.artYPosition,
            colour = this.currentCard.colour,
            description = this.currentCard.description,
            name = this.currentCard.name,
            power = this.currentCard.power,
            rarity = this.currentCard.rarity,
            artistName = this.currentCard.artistName
        };
        // Later edits now act on the object handed to AddNewCardToLibrary.
        currentCard = newCard;
        CardLibraryManager.AddNewCardToLibrary(newCard, this.currentArt);
        SaveCurrentCardLibrary();
        CloseArtSelection();
    }

    public void SaveAsExistingCard(Card toOverride)
    {
        // Writes the working card's data and current art over the library entry with toOverride's
        // id.
        CardLibraryManager.OverrideCardInLibrary(this.currentCard, toOverride.id, this.currentArt);
        SaveCurrentCardLibrary();
        CloseArtSelection();
    }

    /// <summary>
    /// Stores every library card as a JsonCard. The ability becomes its id, colour and rarity
    /// become ints, and art becomes its sprite name.
    /// </summary>
    private void SaveCurrentCardLibrary()
    {
        ToggleSavingUI(true);
        List<JsonCard> currentCards = new List<JsonCard>();
        foreach (Card card in CardLibraryManager.GetAllCards())
        {
            currentCards.Add(new JsonCard()
            {
                id = card.id,
                artSize = card.artSize,
                artXPosition = card.artXPosition,
                artYPosition = card.artYPosition,
                ability = card.ability.id,
                colour = (int)card.colour,
                image = CardLibraryManager.GetCardArtSprite(card).name,
                name = card.name,
                description = card.description,
                power = card.power,
                rarity = (int)card.rarity,
                artistName = card.artistName
            });
        }
        string cardListJson = JsonHelper.ToJson(currentCards.ToArray(), true);
        // Overwrites the whole file each save, under Unity's persistentDataPath.
        System.IO.File.WriteAllText(Application.persistentDataPath + "/cardList.json", cardListJson);
        textAccessor.cardList = new TextAsset(cardListJson);
        // The library is reloaded from the text just written, so the in-memory library matches the
        // file.
        CardLibraryManager.LoadCardsFromFile(textAccessor.cardList);
        ToggleSavingUI(false);
    }

    private void ToggleSavingUI(bool toggle)
    {
        savingNoti.SetActive(toggle);
        foreach (GameObject g in toDisableWhileSaving)
        {
            g.SetActive(!toggle);
        }
    }

    /// <summary>
    /// Wraps past the last ability. With five abilities, index 4 steps back to 0.
    /// </summary>
    public void IterateAbility()
    {
        currentAbility++;
        if (currentAbility > abilities.Count - 1)
        {
            currentAbility = 0;
        }

        abilityImage.sprite = CardLibraryManager.GetAbilitySprite(abilities[currentAbility].id);

        currentCard.ability = abilities[currentAbility];
        UpdateCardImage();
    }

    public void SelectCardArt(GameObject selected)
    {
        // The dictionary indexer throws if the object was never added to artMapping.
        currentArt = artMapping[selected];
        CloseArtSelection();
        UpdateCardImage();
    }

    /// <summary>
    /// Cycles Black, Blue, Green, Purple, Yellow, then back to Black.
    /// </summary>
    public void IterateColour()
    {
        currentColour++;
        if (currentColour > cardColours.Count - 1)
        {
            currentColour = 0;
        }

        colourImage.color = CardLibraryManager.GetCardColourMapping(cardColours[currentColour]);
        currentCard.colour = cardColours[currentColour];

        UpdateCardImage();
    }

    /// <summary>
    /// Decreasing from 0 wraps to 10, and increasing from 10 wraps to 0.
    /// </summary>
    public void DecreasePower()
    {
        currentPower--;
        if (currentPower < minPower)
        {
            currentPower = maxPower;
        }

        UpdatePower();
        UpdateCardImage();
    }
    public void IncreasePower()
    {
        currentPower++;
        if (currentPower > maxPower)
        {
            currentPower = minPower;
        }

        UpdatePower();
        UpdateCardImage();
    }

    /// <summary>
    /// Rarity follows power: 0 to 3 is Common, 4 to 7 is Uncommon, and 8 to 10 is Rare. For
    /// example, power 7 gives Uncommon and power 8 gives Rare.
    /// </summary>
    private void UpdatePower()
    {
        powerImage.sprite = CardLibraryManager.GetPowerSprite(currentPower);
        currentCard.power = currentPower;
        if (currentPower <= 3)
        {
            currentCard.rarity = CardRarity.Common;
        }
        else if (currentPower <= 7)
        {
            currentCard.rarity = CardRarity.Uncommon;
        }
        else
        {
            currentCard.rarity = CardRarity.Rare;
        }
    }

    /// <summary>
    /// Redraws the frame and art on both previews. After the first call, each call resets the art
    /// transform, and Update reapplies the slider values on the next frame.
    /// </summary>
    private void UpdateCardImage()
    {
        if (!firstUpdate)
        {
            uiCard.cardArtRenderer.SetArtSizeFactor(1);
            uiCard.cardArtRenderer.SetXOffset(0);
            uiCard.cardArtRenderer.SetYOffset(0);

            screenshotCard.cardArtRenderer.SetArtSizeFactor(1);
            screenshotCard.cardArtRenderer.SetXOffset(0);
            screenshotCard.cardArtRenderer.SetYOffset(0);
        }
        firstUpdate = false;

        uiCard.SetCardFrame(currentCard);
        uiCard.cardArtRenderer.SetCardArt(currentArt);

        screenshotCard.SetCardFrame(currentCard);
        screenshotCard.cardArtRenderer.SetCardArt(currentArt);
    }
    #endregion
    #region Save/Load
    /// <summary>
    /// Shows every library card as a PhysicalCard, all built with the same fixed arguments. This
    /// needs an OwnedCardsUIManager on this GameObject and a ScrollContainerLogic on
    /// collectionScrollArea.
    /// </summary>
    public void RenderCardList()
    {
        DisableUI();
        this.cardList.SetActive(true);

        List<Card> cardList = CardLibraryManager.GetAllCards();
        List<PhysicalCard> physicalList = new List<PhysicalCard>();
        foreach (Card card in cardList)
        {
            physicalList.Add(CardLibraryManager.GeneratePhysicalCard(
                card, CardCondition.Mint, 1, false, false, 1));
        }

        this.GetComponent<OwnedCardsUIManager>().RenderCards(physicalList, true);
        collectionScrollArea.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);

        state = SaveLoadState.Load;
    }
    #endregion
    #endregion
}
