/*
 * Drives an editor screen for building card sets, where each set has a fixed number of rare,
 * uncommon and common slots and its own symbol image. Each set is a SetObject that owns its own
 * slot GameObjects, all parented under the three shared scroll areas; only the current set's slots
 * are active, so showing a set means disabling every child and re-enabling that set's lists. On
 * enable, symbols are read from the Set Icons folder first, then sets are loaded from
 * textAccessor.setList, or a single empty set is created. currentSetIndex is shared by navigation,
 * naming, symbol cycling, removal and display.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using static Types;
using ZenneTix;
using UnityEngine;
using UnityEngine.UI;

public class SetCreationManager : MonoBehaviour
{
    public TextAccessor textAccessor;
    /// <summary>
    /// Slot counts per set, so every new set gets 1 + 4 + 7 = 12 slot templates.
    /// </summary>
    const int raresPerSet = 1, uncommonsPerSet = 4, commonsPerSet = 7;
    public Image currentSetImage;
    public Image backArrow, forwardArrow;

    public GameObject raresScrollArea, uncommonsScrollArea, commonsScrollArea;
    public DevToolsNotification noti;
    public GameObject collectionScrollArea;
    public GameObject setEditorCardPrefab;
    public TMP_InputField setName;

    /// <summary>
    /// One entry per set in display order; currentSetIndex points into this list and the arrows
    /// move along it.
    /// </summary>
    List<SetObject> setObjects;
    int currentSetIndex;
    List<SetSymbol> setSymbols;
    bool initialized;

    void OnEnable()
    {
        // Symbols must be loaded before sets, because loading matches each set's symbol by name
        // and AddNewSet picks a free symbol from this list.
        InitializeSetSymbols();
        Initialize();
        initialized = true;
    }

    void InitializeSetSymbols()
    {
        string[] files = Directory.GetFiles("Assets/Resources/Set Icons/", "*.*");
        setSymbols = new List<SetSymbol>();
        foreach (var f in files)
        {
            string filename = Path.GetFileName(f);
            // Unity writes a .meta file beside each asset; skipping them keeps one symbol per
            // image.
            if (filename.Contains(".meta")) { continue; }
            // Strips a four-character extension, e.g. "leaf.png" becomes "leaf", which is both the
            // symbol name and the Addressables key under "Set Icons/".
            string name = filename.Substring(0, filename.Length - 4);
            Sprite sprite = AGUtils.LoadAddressablesAssetSync<Sprite>("Set Icons/" + name);
            SetSymbol setSymbol = new SetSymbol { name = name, image = sprite };

            setSymbols.Add(setSymbol);
        }
    }

    void Initialize()
    {
        // Falls back to one empty set when the text asset is empty or holds no sets.
        if(!TryToLoadSetsFromFile())
        {
            CreateNewSet();
        }
    }

    bool TryToLoadSetsFromFile()
    {
        setObjects = new List<SetObject>();
        TextAsset textAsset = textAccessor.setList;
        if (textAsset == null || textAsset.text == null || textAsset.text == "")
            return false;

        SetJson[] setJsons = JsonHelper.FromJson<SetJson>(textAsset.text);
        foreach (var setJson in setJsons)
        {
            // AddNewSet builds fresh, empty slot templates and appends them as the last set, which
            // is then filled from the JSON.
            AddNewSet();
            SetObject currentSetObject = setObjects[setObjects.Count - 1];
            currentSetObject.name = setJson.name;
            // Find yields null when no loaded symbol has this name.
            currentSetObject.setSymbol = setSymbols.Find(s => s.name == setJson.symbol);
            // Each counter points at the next free slot of its rarity, so the nth common id in the
            // JSON fills the nth common slot.
            int rareCounter = 0, uncommonCounter = 0, commonCounter = 0;
            foreach (var cardId in setJson.cards)
            {
                Card card = CardLibraryManager.GetCardById(cardId);
                PhysicalCard physicalCard = CardLibraryManager.GeneratePhysicalCard(card, CardCondition.Mint, 0, false, false, 1);

                switch (card.rarity)
                {
                    case CardRarity.Common:
                        currentSetObject.commons[commonCounter].GetComponent<SetEditorCard>().SetCard(physicalCard);
                        commonCounter++;
                        break;
                    case CardRarity.Uncommon:
                        currentSetObject.uncommons[uncommonCounter].GetComponent<SetEditorCard>().SetCard(physicalCard);
                        uncommonCounter++;
                        break;
                    case CardRarity.Rare:
                        currentSetObject.rares[rareCounter].GetComponent<SetEditorCard>().SetCard(physicalCard);
                        rareCounter++;
                        break;
                }
            }
        }
        // Only the last set's slots are active after the loop; re-enabling it through
        // EnableCurrentSet restores its name in the field (AddNewSet cleared it), its symbol image
        // and the arrow colours.
        currentSetIndex = setObjects.Count - 1;
        DisableAllTemplates();
        EnableCurrentSet();
        // Returns false for an empty array, in which case EnableCurrentSet has only logged a
        // warning and Initialize creates a new set.
        return setJsons != null && setJsons.Length > 0;
    }

    void CreateNewSet()
    {
        // Replaces the list, so any previous sets are dropped from navigation.
        setObjects = new List<SetObject>();
        AddNewSet();
        // Refreshes the collection so only cards not placed in a slot are offered.
        RenderCardList();
    }

    public void AddNewSet()
    {
        SetObject newSetObject = new SetObject();

        // Takes the first symbol in folder order that no existing set uses; the new set isn't in
        // setObjects yet, so it doesn't count against itself. If every symbol is taken, the loop
        // assigns nothing.
        foreach (var t in setSymbols)
        {
            if (!SymbolInUse(t))
            {
                SetSetSymbol(newSetObject, t);
                break;
            }
        }

        // ResetCardAreas hides all existing slots and instantiates new active ones, so the loops
        // below collect exactly the 12 new templates as this set's slots.
        ResetCardAreas();
        
        foreach (Transform t in raresScrollArea.transform)
        {
            if (t.gameObject.activeSelf)
                newSetObject.rares.Add(t.gameObject);
        }
        foreach (Transform t in uncommonsScrollArea.transform)
        {
            if (t.gameObject.activeSelf)
                newSetObject.uncommons.Add(t.gameObject);
        }
        foreach (Transform t in commonsScrollArea.transform)
        {
            if (t.gameObject.activeSelf)
                newSetObject.commons.Add(t.gameObject);
        }
        setObjects.Add(newSetObject);
        // The new set becomes current; the name field is cleared, and the set's name changes only
        // when UpdateCurrentSetName copies the field in.
        currentSetIndex = setObjects.Count - 1;
        setName.text = "";
        DetermineColourOfArrows();
    }

    public void ToggleCurrentSetSymbol()
    {
        //get index of set, get to next symbol (loop if needed), check that its not already in use, use it
        int symbolToUse = setSymbols.IndexOf(setObjects[currentSetIndex].setSymbol);
        // Steps forward through the symbols with wrap-around, at most one full lap. The current
        // set's own symbol counts as in use, so nothing changes when no other symbol is free.
        // Example with 3 symbols, current at index 1 and index 2 taken by another set: tries 2 (in
        // use), then 0 (free) and uses 0.
        for (int i = 0; i < setSymbols.Count; i++)
        {
            symbolToUse++;
            if (symbolToUse > setSymbols.Count - 1) { symbolToUse = 0; }
            if (!SymbolInUse(setSymbols[symbolToUse]))
            {
                SetSetSymbol(setObjects[currentSetIndex], setSymbols[symbolToUse]);
                return;
            }
        }
    }

    void SetSetSymbol(SetObject setObject, SetSymbol symbol)
    {
        setObject.setSymbol = symbol;
        // The displayed image changes whichever set is passed; both callers pass the set that is,
        // or is about to become, current.
        currentSetImage.sprite = symbol.image;
    }

    bool SymbolInUse(SetSymbol symbol)
    {
        // Compares by reference against every set's symbol, including the current set's.
        return setObjects.FindAll(s => s.setSymbol == symbol).Count != 0;
    }


    void ResetCardAreas()
    {
        // Templates of other sets are only deactivated here, not destroyed; they stay in the
        // scroll areas as those sets' slots.
        DisableAllTemplates();
        for (int i = 0; i < raresPerSet; i++)
        {
            CreateCardTemplate(CardRarity.Rare, raresScrollArea);
        }
        for (int i = 0; i < uncommonsPerSet; i++)
        {
            CreateCardTemplate(CardRarity.Uncommon, uncommonsScrollArea);
        }
        for (int i = 0; i < commonsPerSet; i++)
        {
            CreateCardTemplate(CardRarity.Common, commonsScrollArea);
        }

        DetermineGridValuesForTemplates();
    }

    void DetermineGridValuesForTemplates()
    {
        // The ScrollContainerLogic sits two levels above each scroll area; its grid is recomputed
        // whenever the active children change.
        raresScrollArea.transform.parent.transform.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
        uncommonsScrollArea.transform.parent.transform.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
        commonsScrollArea.transform.parent.transform.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
    }

    void DisableAllTemplates()
    {
        foreach (Transform t in raresScrollArea.transform)
        {
            t.gameObject.SetActive(false);
        }
        foreach (Transform t in uncommonsScrollArea.transform)
        {
            t.gameObject.SetActive(false);
        }
        foreach (Transform t in commonsScrollArea.transform)
        {
            t.gameObject.SetActive(false);
        }
    }

    public void Save()
    {
        List<SetJson> jsonSets = new List<SetJson>();
        int index = 0;
        // Builds one SetJson per set with ids 0, 1, 2 and so on in list order. The first set that
        // fails either check shows a notification and aborts, so nothing reaches WriteSetsToJson.
        foreach (SetObject setObject in setObjects)
        {
            List<int> cardIds = new List<int>();
            // Ids are appended rares first, then uncommons, then commons; || stops at the first
            // rarity with an empty slot.
            if (!VerifyCards(setObject.rares, cardIds) || !VerifyCards(setObject.uncommons, cardIds) ||
                !VerifyCards(setObject.commons, cardIds))
            {
                noti.SetNotificationText("Set is missing cards");
                return;
            }
            if (setObject.name == "")
            {
                noti.SetNotificationText("Enter a Set name to save");
                return;
            }
            // boosterImage is the same fixed name for every set, and symbol reads from the set's
            // assigned symbol.
            jsonSets.Add(new SetJson { id = index, cards = cardIds, boosterImage = "cardArt16", name = setObject.name, symbol = setObject.setSymbol.name });
            index++;
        }
        WriteSetsToJson(jsonSets);
        noti.SetNotificationText("SAVED!");
    }

    void WriteSetsToJson(List<SetJson> sets)
    {
    }

    public void UpdateCurrentSetName()
    {
        // The typed text becomes the current set's name.
        setObjects[currentSetIndex].name = setName.text;
    }

    public void SwitchSet(bool increase)
    {
        // At either end the index is unchanged and the display isn't redrawn.
        if (increase)
        {
            if (setObjects.Count > currentSetIndex + 1)
                currentSetIndex++;
            else
            {
                return;
            }
        }
        else
        {
            if (currentSetIndex - 1 >= 0)
                currentSetIndex--;
            else
            {
                return;
            }
        }
        DisableAllTemplates();
        EnableCurrentSet();
    }

    void EnableCurrentSet()
    {
        // ElementAtOrDefault gives null for an out-of-range index, e.g. index -1 after loading
        // zero sets, and ?. also covers a null list.
        if (setObjects?.ElementAtOrDefault(currentSetIndex) == null)
        {
            Debug.LogWarning("Trying to enable non existent set");
            return;
        }
        foreach (GameObject rare in setObjects[currentSetIndex].rares)
        {
            rare.SetActive(true);
        }
        foreach (GameObject uncommon in setObjects[currentSetIndex].uncommons)
        {
            uncommon.SetActive(true);
        }
        foreach (GameObject common in setObjects[currentSetIndex].commons)
        {
            common.SetActive(true);
        }
        // Shows LocalisedName rather than the raw name field.
        setName.text = setObjects[currentSetIndex].LocalisedName;
        DetermineGridValuesForTemplates();
        DetermineColourOfArrows();
        currentSetImage.sprite = setObjects[currentSetIndex].setSymbol.image;
    }

    void DetermineColourOfArrows()
    {
        // Each arrow is white when there is a set in that direction and grey otherwise; with 3
        // sets at index 0, back is grey and forward is white.
        backArrow.color = (currentSetIndex - 1 >= 0) ? Color.white : Color.grey;
        forwardArrow.color = (currentSetIndex + 1 < setObjects.Count) ? Color.white : Color.grey;
    }

    public void RemoveCurrentSet()
    {
        // The active children are exactly the current set's slots. Destroy takes effect at the end
        // of the frame, so these objects are still children while the branches below run.
        foreach (Transform t in raresScrollArea.transform)
        {
            if (t.gameObject.activeSelf)
            {
                Destroy(t.gameObject);
            }
        }
        foreach (Transform t in uncommonsScrollArea.transform)
        {
            if (t.gameObject.activeSelf)
            {
                Destroy(t.gameObject);
            }
        }
        foreach (Transform t in commonsScrollArea.transform)
        {
            if (t.gameObject.activeSelf)
            {
                Destroy(t.gameObject);
            }
        }

        // Choosing what to show after removal: the only set is replaced by a fresh one; at index 0
        // the next set slides into index 0; otherwise the previous set is shown, e.g. removing
        // index 2 of 3 shows index 1.
        if (currentSetIndex - 1 < 0)
        {
            if (currentSetIndex + 1 > setObjects.Count - 1)
            {
                // CreateNewSet rebuilds the list, so the removed set disappears without RemoveAt,
                // and ResetCardAreas deactivates the slots awaiting destruction so AddNewSet
                // doesn't collect them.
                CreateNewSet();
            }
            else
            {
                setObjects.RemoveAt(currentSetIndex);
                DisableAllTemplates();
                EnableCurrentSet();
            }
        }
        else
        {
            setObjects.RemoveAt(currentSetIndex);
            currentSetIndex--;
            DisableAllTemplates();
            EnableCurrentSet();
        }
    }

    bool VerifyCards(List<GameObject> cardsToVerify, List<int> cardIds)
    {
        foreach (GameObject card in cardsToVerify)
        {
            // A slot counts as filled when its card image is active; ids from earlier slots stay
            // in cardIds even when a later slot fails.
            if (!card.GetComponent<SetEditorCard>().cardImage.activeSelf)
            {
                return false;
            }
            cardIds.Add(card.GetComponent<SetEditorCard>().cardImage.GetComponent<CardImageHandler>().GetCard().id);
        }
        return true;
    }

    public void RenderCardList()
    {
        // Each card placed in any set's slot is removed once from the library list, then the rest
        // are rendered as mint physical cards in the collection area.
        List<Card> allCards = CardLibraryManager.GetAllCards();
        foreach (SetObject setObject in setObjects)
        {
            RemoveUsedCards(allCards, setObject.rares);
            RemoveUsedCards(allCards, setObject.uncommons);
            RemoveUsedCards(allCards, setObject.commons);
        }

        List<PhysicalCard> physicalCardsAll = new List<PhysicalCard>();
        foreach (Card card in allCards)
        {
            physicalCardsAll.Add(CardLibraryManager.GeneratePhysicalCard(card, CardCondition.Mint, 1));
        }

        ManagerUtility.GetManager<OwnedCardsUIManager>().RenderCards(physicalCardsAll, true);
        collectionScrollArea.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
    }

    void RemoveUsedCards(List<Card> allCards, List<GameObject> cardsToCheck)
    {
        foreach (GameObject card in cardsToCheck)
        {
            if (card.GetComponent<SetEditorCard>().cardImage.activeSelf)
            {
                // IndexOf finds the slot's card by equality; a card not in the list is skipped.
                int indexOfCardToRemove = allCards.IndexOf(card.GetComponent<SetEditorCard>().cardImage.GetComponent<CardImageHandler>().GetCard());
                if (indexOfCardToRemove != -1)
                    allCards.RemoveAt(indexOfCardToRemove);
            }
        }
    }

    void CreateCardTemplate(CardRarity rarity, GameObject scrollArea)
    {
        // Each template is labelled with its rarity, e.g. "Drag Rare Card here", parented to its
        // scroll area and scaled to 0.72.
        GameObject carTemp = Instantiate(setEditorCardPrefab);
        carTemp.GetComponent<SetEditorCard>().rarity = rarity;
        carTemp.GetComponent<SetEditorCard>().dragText.GetComponent<TextMeshProUGUI>().text = "Drag " + rarity.ToString() + " Card here";
        carTemp.transform.parent = scrollArea.transform;
        carTemp.transform.localScale = new Vector3(0.72f, 0.72f, 0.72f);
    }
}
