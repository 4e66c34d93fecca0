/*
 * Holds the game's card catalogue and release state in static fields. GenerateLibraryFromFile
 * fills them once, and the order of its loaders matters. Cards read abilities by position. Sets
 * size their card-to-set list from the loaded cards and write into it by card id. Sprites and
 * textures for abilities, power numbers, set icons and card art are looked up by ability id, power
 * value, set id or card id, so those ids must line up with list positions or dictionary keys.
 * ReleaseSet copies card ids into released lists that the released-card queries read, and
 * LockAllSets empties those lists. Two helpers roll random chances for new shiny or damaged cards
 * from balance percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using Random = UnityEngine.Random;

public static class CardLibraryManager
{
    /// <summary>
    /// Backing list for GlobalSetList; LoadSetsFromFile replaces it with a new list rather than
    /// clearing it.
    /// </summary>
    private static List<Set> setList = new List<Set>();
    public static List<Set> GlobalSetList
    {
        get { return setList; }
        set { setList = value; }
    }

    /// <summary>
    /// Set after the first successful load so later calls to GenerateLibraryFromFile return at
    /// once; nothing shown resets it.
    /// </summary>
    private static bool libraryLoaded = false;

    public static List<CardAbility> abilities;
    /// <summary>
    /// Keyed by card id; only cards whose image name matched a loaded art sprite get an entry, so
    /// art lookups for other cards throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, Sprite> cardArtSpriteMapping;
    private static Dictionary<int, CardArtTexture> cardArtTextureMapping;
    private static Dictionary<int, Sprite> boosterArt;
    private static List<Sprite> cardArt;
    private static List<Card> cardList;
    private static List<SetDescription> setDescriptions;
    /// <summary>
    /// Indexed by card id and sized to the card count when sets load; cards not listed in any set
    /// keep a null entry.
    /// </summary>
    private static List<Set> cardSetMapping;
    private static List<Sprite> setIcons;
    /// <summary>
    /// The released lists stay null until ReleaseCards or LockAllSets first creates them. Uncommon
    /// cards are stored in releasedRareIds and Rare cards in releasedLegendaryIds.
    /// </summary>
    private static List<int> releasedCardIds;
    private static List<int> releasedCommonIds;
    private static List<int> releasedRareIds;
    private static List<int> releasedLegendaryIds;
    private static List<int> releasedAbilityIds;
    private static List<Sprite> abilitySprites;
    private static List<Sprite> powerSprites;
    private static Dictionary<string, Sprite> cardTemplateSprites;
    private static List<Texture2D> abilityTextures;
    private static List<Texture2D> powerTextures;
    private static Dictionary<string, Texture2D> cardTemplateTextures;
    private static Dictionary<CardColour, Color> cardColourMapping;
    
    /// <summary>
    /// Ability sprites are inserted at each ability's id, so ids must arrive in an order where each
    /// id is at most the current count; ids 0, 1, 2 in that order give positions equal to ids.
    /// </summary>
    private static void LoadAbilitiesFromFile(TextAsset abilitiesJson)
    {
        abilities = new List<CardAbility>();

        var abilitiesIn = JsonHelper.FromJson<CardAbility>(abilitiesJson.text);
        abilitySprites = new List<Sprite>();
        abilityTextures = new List<Texture2D>();
        foreach (var ability in abilitiesIn)
        {
            abilities.Add(ability);
            var sprite = AGUtils.LoadAddressablesAssetSync<Sprite>("CardAbilities/" + ability.name);
            abilitySprites.Insert(ability.id, sprite);
            abilityTextures.Insert(ability.id, sprite.texture);
        }
    }

    /// <summary>
    /// Ties keep release order, because OrderByDescending is stable. It throws if no released card
    /// has this colour or if nothing has been released or locked yet.
    /// </summary>
    public static Card GetMostPowerfulReleasedCardOfColour(CardColour colour)
    {
        //Sorts the cards by power, then returns the card with the highest power and the correct colour.
        var cards = releasedCardIds.Select(i => GetCardById(i)).ToList();
        var cardsOrdered = cards.OrderByDescending(c => c.power).ToList();

        return cardsOrdered.First(c => c.colour == colour);
    }

    /// <summary>
    /// Takes the first Rare card in the set's own order, and throws ArgumentOutOfRangeException if
    /// the set has none.
    /// </summary>
    public static Card GetBoosterCardImageForSet(Set set)
    {
        return GetCardsFromSetByRarity(CardRarity.Rare, set.id)[0];
    }

    public static Sprite GetAbilitySprite(int abilityId)
    {
        return abilitySprites[abilityId];
    }    
    
    public static Texture2D GetAbilityTexture(int abilityId)
    {
        return abilityTextures[abilityId];
    }

    public static Sprite GetCardTemplateSprite(Card cardToSet)
    {
        var templateKey = GetTemplateKey(cardToSet);
        return cardTemplateSprites[templateKey];
    }    
    
    public static Texture2D GetCardTemplateTexture(Card cardToSet)
    {
        var templateKey = GetTemplateKey(cardToSet);
        return cardTemplateTextures[templateKey];
    }

    /// <summary>
    /// Builds the rarity word with a trailing space plus the colour, e.g. Rare and Purple give
    /// "Rare Purple", matching the keys built in LoadImagesFromFile. A rarity or colour without a
    /// case adds nothing, which gives a key that is not in either template dictionary.
    /// </summary>
    private static string GetTemplateKey(Card cardToSet)
    {
        var templateKey = "";
        switch (cardToSet.rarity)
        {
            case CardRarity.Common:
                templateKey += "Common ";
                break;
            case CardRarity.Uncommon:
                templateKey += "Uncommon ";
                break;
            case CardRarity.Rare:
                templateKey += "Rare ";
                break;
        }

        switch (cardToSet.colour)
        {
            case CardColour.Blue:
                templateKey += "Blue";
                break;
            case CardColour.Green:
                templateKey += "Green";
                break;
            case CardColour.Yellow:
                templateKey += "Yellow";
                break;
            case CardColour.Purple:
                templateKey += "Purple";
                break;
            case CardColour.Black:
                templateKey += "Black";
                break;
        }

        return templateKey;
    }

    /// <summary>
    /// Returns null for ids outside the mapping, and also for in-range cards that no set lists.
    /// </summary>
    public static Set GetSetForCard(Card card)
    {
        if (cardSetMapping.Count > card.id && card.id >= 0)
        {
            return cardSetMapping[card.id];
        }

        return null;
    }
    
    /// <summary>
    /// Compares a roll between 0 and 100 with the integer percentage; with chanceOfShiny at 5, a
    /// roll of 5.0 or lower gives true.
    /// </summary>
    public static bool IsNewCardShiny()
    {
        var chanceOfShiny = BalanceUtility.GetIntegerValue("chanceOfShiny");
        var shinyRoll = RandomUtility.Range(0f, 100f);
        if (shinyRoll <= chanceOfShiny)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same percentage check as IsNewCardShiny with the chanceOfDamaged value; a success
    /// gives Used, otherwise Mint.
    /// </summary>
    public static CardCondition RandomlySelectCardCondition()
    {
        var chanceOfDamaged = BalanceUtility.GetIntegerValue("chanceOfDamaged");
        var damagedRoll = RandomUtility.Range(0f, 100f);
        if (damagedRoll <= chanceOfDamaged)
        {
            return CardCondition.Used;
        }

        return CardCondition.Mint;
    }
    
    /// <summary>
    /// Each call gets a fresh GUID string as its serial number, so two physical copies of the same
    /// card stay distinguishable.
    /// </summary>
    public static PhysicalCard GeneratePhysicalCard(Card card, CardCondition condition, decimal purchasedAt = 0, bool fromBooster = false, bool shiny = false, int turnPurchased = 0)
    {
        var guid = Guid.NewGuid();
        PhysicalCard physicalCard = new PhysicalCard()
        {
            card = card,
            serialNumber = guid.ToString(),
            condition = condition,
            purchasedAt = purchasedAt,
            fromBooster = fromBooster,
            shiny = shiny,
            turnPurchased = turnPurchased
        };
        return physicalCard;
    }

    /// <summary>
    /// Writes the given id into newCard so its id matches its list position. Only the sprite
    /// mapping is replaced; cardArtTextureMapping keeps whatever entry the id had. idToOverride
    /// must already be a valid cardList index.
    /// </summary>
    public static void OverrideCardInLibrary(Card newCard, int idToOverride, Sprite cardArt)
    {
        cardArtSpriteMapping[idToOverride] = cardArt;
        newCard.id = idToOverride;
        cardList[idToOverride] = newCard;
    }

    /// <summary>
    /// Dictionary.Add throws if art is already mapped for this id. The card gets no cardSetMapping
    /// entry, so GetSetForCard returns null for it, and GetReleasedCards indexes cardList by id, so
    /// toAdd.id should equal its new list position.
    /// </summary>
    public static void AddNewCardToLibrary(Card toAdd, Sprite cardArt)
    {
        cardList.Add(toAdd);
        cardArtSpriteMapping.Add(toAdd.id, cardArt);
    }

    /// <summary>
    /// Abilities load first because cards look them up, cards before sets because sets size
    /// cardSetMapping from cardList, and the flag is only set if every step finishes.
    /// </summary>
    public static void GenerateLibraryFromFile(TextAccessor textAccessor)
    {
        if (libraryLoaded)
        {
            return;
        }

        LoadAbilitiesFromFile(textAccessor.abilities);
        LoadCardsFromFile(textAccessor.cardList);
        LoadSetsFromFile(textAccessor.setList);
        LoadSetDescriptionsFromFile(textAccessor.setDesciption);
        LoadImagesFromFile();
        SetUpColourMapping();

        libraryLoaded = true;
    }

    /// <summary>
    /// Marks every set unreleased and swaps in empty release lists, so ReleaseSet can release the
    /// same sets again.
    /// </summary>
    public static void LockAllSets()
    {
        foreach (var set in GlobalSetList)
        {
            set.released = false;
        }

        releasedCardIds = new List<int>();
        releasedCommonIds = new List<int>();
        releasedRareIds = new List<int>();
        releasedLegendaryIds = new List<int>();
        releasedAbilityIds = new List<int>();
    }

    /// <summary>
    /// Only the five colours added in SetUpColourMapping are present; any other value throws
    /// KeyNotFoundException.
    /// </summary>
    public static Color GetCardColourMapping(CardColour colour)
    {
        return cardColourMapping[colour];
    }

    private static void SetUpColourMapping()
    {
        cardColourMapping = new Dictionary<CardColour, Color>();
        cardColourMapping.Add(CardColour.Black, Color.black);
        cardColourMapping.Add(CardColour.Blue, Color.blue);
        cardColourMapping.Add(CardColour.Green, Color.green);
        cardColourMapping.Add(CardColour.Purple, Color.magenta);
        cardColourMapping.Add(CardColour.Yellow, Color.yellow);
    }

    /// <summary>
    /// Loads 3 rarity prefixes × 5 colours = 15 card templates, keyed the same way GetTemplateKey
    /// builds keys, then power-number sprites.
    /// </summary>
    private static void LoadImagesFromFile()
    {
        cardTemplateSprites = new Dictionary<string, Sprite>();
        cardTemplateTextures = new Dictionary<string, Texture2D>();

        var possibleTamplates = new List<string> { "Common ", "Uncommon ", "Rare " };
        var possibleTemplateColours = new List<string> { "Blue", "Green", "Yellow", "Purple", "Black" };
            
        foreach (var possibleTemplate in possibleTamplates)
        {
            foreach (var possibleTemplateColour in possibleTemplateColours)
            {
                string key = possibleTemplate + possibleTemplateColour;
                var sprite = AGUtils.LoadAddressablesAssetSync<Sprite>("CardTemplates/" + key);
                cardTemplateSprites.Add(key, sprite);
                cardTemplateTextures.Add(key, sprite.texture);
            }
        }

        powerSprites = new List<Sprite>();
        powerTextures = new List<Texture2D>();
        // Loops to phases + 1 so both 0 and 10 are loaded, giving 11 sprites that GetPowerSprite
        // indexes by power value.
        int phases = 10;
        for (int i = 0; i < phases + 1; i++)
        {
            var sprite = AGUtils.LoadAddressablesAssetSync<Sprite>("CardNumbers/" + i);
            powerSprites.Insert(i, sprite);
            powerTextures.Insert(i, sprite.texture);
        }
    }

    public static Sprite GetPowerSprite(int power)
    {
        return powerSprites[power];
    }    
    
    public static Texture2D GetPowerTexture(int power)
    {
        return powerTextures[power];
    }

    /// <summary>
    /// Keyed by set id; throws KeyNotFoundException for a set with no entry.
    /// </summary>
    public static Sprite GetBoosterArt(Set set)
    {
        return boosterArt[set.id];
    }

    /// <summary>
    /// Each imported card id is used as an index into cardSetMapping, so an id at or above the
    /// loaded card count throws ArgumentOutOfRangeException.
    /// </summary>
    private static void LoadSetsFromFile(TextAsset setsText)
    {
        List<SetJson> importedSets = JsonHelper.FromJson<SetJson>(setsText.text).ToList();
        GlobalSetList = new List<Set>();
        setIcons = new List<Sprite>();
        cardSetMapping = new Set[cardList.Count].ToList();
        boosterArt = new Dictionary<int, Sprite>();
        
        AGUtils.LoadAddressablesAssetsSync<Sprite>("CardArt/Production");
        
        foreach (var importedSet in importedSets)
        {
            Set set = new Set
            {
                id = importedSet.id, 
                name = importedSet.name, 
                released = false,
                cards = new List<int>(),
                setBoosterColour = importedSet.setBoosterColour
            };

            var setIcon = AGUtils.LoadAddressablesAssetSync<Sprite>("Set Icons/" + importedSet.symbol);
            // Inserted at the set id, so set ids must arrive in increasing order from 0 with no
            // gaps for icons to line up with GetSetIcon.
            setIcons.Insert(importedSet.id, setIcon);
                
            foreach (var card in importedSet.cards)
            {
                if (GlobalSetList.Count != 0)
                {
                    foreach (var previousSet in GlobalSetList)
                    {
                        foreach (var previousCardId in set.cards)
                        {
                            if (previousCardId == card)
                            {
                                throw new Exception("The set " + set.name + " contains the card " + GetCardById(card).name + " from another set named " + previousSet.name);
                            }
                        }
                    }
                }

                set.cards.Add(card);
                    
                // If two sets list the same card, the later set overwrites the mapping.
                cardSetMapping[card] = set;
            }
                
            GlobalSetList.Add(set);
        }
    }

    /// <summary>
    /// Searches by id rather than position; throws InvalidOperationException when no card has the
    /// id.
    /// </summary>
    public static Card GetCardFromId(int id)
    {
        return cardList.First(c => c.id == id);
    }

    private static void LoadSetDescriptionsFromFile(TextAsset json)
    {
        setDescriptions = JsonHelper.FromJson<SetDescription>(json.text).ToList();
    }

    /// <summary>
    /// Returns null when no icon was inserted at this set's id.
    /// </summary>
    public static Sprite GetSetIcon(Set set)
    {
        if (set.id >= setIcons.Count)
        {
            return null;
        }
        return setIcons[set.id];
    }

    /// <summary>
    /// The stored description is passed to localisation as its key; an unknown set id makes Find
    /// return null, and reading its description then throws.
    /// </summary>
    public static string GetSetDescription(int setId)
    {
        return LocalisationUtility.GetLocalisation(setDescriptions.Find(sd => sd.id == setId).description, false, false);
    }

    /// <summary>
    /// The JSON ability field is used as a list position in abilities, and rarity and colour are
    /// cast straight from their integer values, so the JSON must use the enums' numbering.
    /// </summary>
    public static void LoadCardsFromFile(TextAsset cardsAsset)
    {
        var importedCards = JsonHelper.FromJson<JsonCard>(cardsAsset.text);
        cardList = new List<Card>();
        cardArt = AGUtils.LoadAddressablesAssetsSync<Sprite>("CardArt/Production").ToList();
        cardArtSpriteMapping = new Dictionary<int, Sprite>();
        cardArtTextureMapping = new Dictionary<int, CardArtTexture>();

        for (int i = 0; i < importedCards.Length; i++)
        {
            var importedCard = importedCards[i];
            MapLoadedCardArt(importedCard);

            var processedName = ProcessString(importedCard.name);
            var processedText = ProcessString(importedCard.description);
            var processedArtistName = ProcessString(importedCard.artistName);
            
            var importedCardObj = new Card
            {
                id = importedCard.id,
                name = processedName,
                power = importedCard.power,
                ability = abilities[importedCard.ability],
                rarity = (CardRarity) importedCard.rarity,
                colour = (CardColour) importedCard.colour,
                description = processedText,
                artSize = importedCard.artSize,
                artXPosition = importedCard.artXPosition,
                artYPosition = importedCard.artYPosition,
                artistName = processedArtistName
            };

            cardList.Add(importedCardObj);
        }
    }

    /// <summary>
    /// Copies the sprite's region of its atlas texture into a standalone texture. Cards whose image
    /// name matches no loaded sprite are skipped and get no art entries.
    /// </summary>
    private static void MapLoadedCardArt(JsonCard card)
    {
        var sprite = cardArt.FirstOrDefault(x => x.name == card.image);

        if (sprite == null)
        {
            return;
        }

        float width = sprite.rect.width;
        float height = sprite.rect.height;
        
        Texture2D newText = new Texture2D((int)width, (int)height);
        // The copy starts at the sprite's textureRect origin, so it takes only this sprite's
        // pixels from a shared atlas texture.
        var pixels = sprite.texture.GetPixels((int)sprite.textureRect.x, 
                                                (int)sprite.textureRect.y, 
                                                (int)width,
                                                (int)height);
        
        newText.SetPixels(pixels);
        // Apply uploads the copied pixels; without it the new texture would not show them when
        // rendered.
        newText.Apply();
        
        var loadedCardTexture = new CardArtTexture
        {
            texture = newText,
            height = height,
            width = width
        };

        cardArtSpriteMapping.Add(card.id, sprite);
        cardArtTextureMapping.Add(card.id, loadedCardTexture);
    }

    public static List<Sprite> GetAllCardArt()
    {
        return cardArt;
    }

    /// <summary>
    /// Replaces only the sprite; the texture copy made at load time is unchanged.
    /// </summary>
    public static void SetCardArtSprite(Card card, Sprite sprite)
    {
        cardArtSpriteMapping[card.id] = sprite;
    }

    public static Sprite GetCardArtSprite(Card card)
    {
        return cardArtSpriteMapping[card.id];
    }  
    
    public static CardArtTexture GetCardArtTexture(Card card)
    {
        return cardArtTextureMapping[card.id];
    }

    /// <summary>
    /// Throws InvalidOperationException when the id is not in cardList.
    /// </summary>
    public static Card GetCardById(int id)
    {
        return cardList.Where(c => c.id == id).First();
    }
    
    /// <summary>
    /// An unknown set id or an already released set returns without change; the set is marked
    /// released only after its cards are added to the release lists.
    /// </summary>
    public static void ReleaseSet(int setId)
    {
        var set = GlobalSetList.FirstOrDefault(s => s.id == setId);

        if (set == null || set.released)
        {
            return;
        }
        
        var cardsToRelease = new List<Card>();
        foreach (var cardId in set.cards)
        {
            var card = GetCardById(cardId);
            cardsToRelease.Add(card);
        }

        ReleaseCards(cardsToRelease);

        set.released = true;
    }

    public static List<Set> GetReleasedSets()
    {
        // The list is new, so callers can change it without touching GlobalSetList, but the Set
        // objects are shared.
        return new List<Set>(GlobalSetList.FindAll(s => s.released));
    }

    /// <summary>
    /// Returns true when there are no sets, since All on an empty list is true.
    /// </summary>
    public static bool GetAllSetsReleased()
    {
        return GlobalSetList.All(s => s.released);
    }

    /// <summary>
    /// Creates any missing list, so a set can be released without calling LockAllSets first.
    /// </summary>
    private static void ReleaseCards(List<Card> cardsToRelease)
    {
        if (releasedCardIds == null)
        {
            releasedCardIds = new List<int>();
        }
        if (releasedCommonIds == null)
        {
            releasedCommonIds = new List<int>();
        }
        if (releasedRareIds == null)
        {
            releasedRareIds = new List<int>();
        }
        if (releasedLegendaryIds == null)
        {
            releasedLegendaryIds = new List<int>();
        }
        if (releasedAbilityIds == null)
        {
            releasedAbilityIds = new List<int>();
        }

        foreach (var card in cardsToRelease)
        {
            // Cards already released are skipped, so repeated or overlapping releases add no
            // duplicate ids to any list.
            if (!releasedCardIds.Contains(card.id))
            {
                if (!releasedAbilityIds.Contains(card.ability.id))
                {
                    releasedAbilityIds.Add(card.ability.id);
                }

                switch (card.rarity)
                {
                    case CardRarity.Common:
                        releasedCommonIds.Add(card.id);
                        break;
                    case CardRarity.Uncommon:
                        releasedRareIds.Add(card.id);
                        break;
                    case CardRarity.Rare:
                        releasedLegendaryIds.Add(card.id);
                        break;
                }
                
                releasedCardIds.Add(card.id);
            }
        }
    }
    
    public static CardAbility GetAbilityById(int id)
    {
        return abilities.Where(a => a.id == id).First();
    }

    /// <summary>
    /// Returns abilities in the order they were first released; throws if no release or lock has
    /// created the list yet.
    /// </summary>
    public static List<CardAbility> GetReleasedAbilities()
    {
        var output = new List<CardAbility>();
        foreach (var releasedId in releasedAbilityIds)
        {
            output.Add(abilities.Where(a => a.id == releasedId).First());
        }

        return output;
    }

    public static List<CardAbility> GetAllAbilities()
    {
        return new List<CardAbility>(abilities);
    }

    /// <summary>
    /// Returns the live list, not a copy; LockAllSets swaps in a new one, so a caller's reference
    /// can go stale.
    /// </summary>
    public static List<int> GetReleasedCardIds()
    {
        return releasedCardIds;
    }
    
    public static bool CardIsReleased(Card card)
    {
        return releasedCardIds.Contains(card.id);
    }

    /// <summary>
    /// Indexes cardList by card id, unlike GetCardById, so it relies on each id equalling its list
    /// position. Returns an empty list before any release.
    /// </summary>
    public static List<Card> GetReleasedCards()
    {
        var output = new List<Card>();

        if (releasedCardIds != null)
        {
            foreach (var loadedId in releasedCardIds)
            {
                output.Add(cardList[loadedId]);
            }
        }

        return output;
    }

    /// <summary>
    /// Sorts by mint price and takes the element at Count / 2: with 5 cards that is index 2, the
    /// middle one; with 4 it is index 2, the higher of the two middle ones. An empty selection
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static Card GetMedianCardByPrice(CardRarity? rarity = null)
    {
        var releasedCards = GetReleasedCards();
        if (rarity != null)
        {
            releasedCards = GetReleasedCards().Where(c => c.rarity == rarity).ToList();
        }
        releasedCards = releasedCards.OrderBy(c => CardPriceManager.GetCardPrice(c.id, CardCondition.Mint, false)).ToList();
        return releasedCards[releasedCards.Count / 2];
    }

    /// <summary>
    /// Starts from a fresh list, so removing banned cards leaves the release lists untouched.
    /// </summary>
    public static List<Card> GetLegalCardsForDecks()
    {
        var allReleasedCards = GetReleasedCards();
        allReleasedCards.RemoveAll(c => BanlistUtility.CardIsOnBanlist(c));
        return allReleasedCards;
    }

    public static List<Card> GetAllCards()
    {
        return new List<Card>(cardList);
    }

    /// <summary>
    /// Keeps the set's own card order, which GetBoosterCardImageForSet relies on when it takes the
    /// first Rare card.
    /// </summary>
    public static List<Card> GetCardsFromSetByRarity(CardRarity rarity, int setId)
    {
        var cardsInSet = GetCardsFromSet(setId);
        var outputCards = new List<Card>();
        foreach (var card in cardsInSet)
        {
            if (card.rarity == rarity)
            {
                outputCards.Add(card);
            }
        }
        return outputCards;
    }

    /// <summary>
    /// Throws InvalidOperationException if no set has this id.
    /// </summary>
    public static List<Card> GetCardsFromSet(int setId)
    {
        var set = GlobalSetList.First(s => s.id == setId);
        var outputCards = new List<Card>();
        foreach (var cardID in set.cards)
        {
            var card = GetCardById(cardID);
            outputCards.Add(card);
        }
        return outputCards;
    }

    /// <summary>
    /// Reads the per-rarity lists filled by ReleaseCards; a rarity without a case returns an empty
    /// list, and the lists must exist before the call.
    /// </summary>
    public static List<Card> GetReleasedCardsByRarity(CardRarity rarity)
    {
        List<Card> output = new List<Card>();

        switch (rarity)
        {
            case CardRarity.Common:
            {
                foreach (var releasedId in releasedCommonIds)
                {
                    output.Add(cardList.First(c => c.id == releasedId));
                }

                break;
            }
            case CardRarity.Uncommon:
                foreach (var releasedId in releasedRareIds)
                {
                    output.Add(cardList.First(c => c.id == releasedId));
                }
                break;
            
            case CardRarity.Rare:
                foreach (var releasedId in releasedLegendaryIds)
                {
                    output.Add(cardList.First(c => c.id == releasedId));
                }
                break;
        }

        return output;
    }

    /// <summary>
    /// Filters the released cards by colour, keeping release order.
    /// </summary>
    public static List<Card> GetReleasedCardsByColour(CardColour colour)
    {
        List<Card> releasedCards = GetReleasedCards();
        List<Card> output = new List<Card>();

        foreach (var card in releasedCards)
        {
            if (card.colour == colour)
            {
                output.Add(card);
            }
        }
        return output;
    }

    /// <summary>
    /// Matches on ability id, not on the ability object itself.
    /// </summary>
    public static List<Card> GetReleasedCardsByAbility(CardAbility ability)
    {
        List<Card> releasedCards = GetReleasedCards();
        List<Card> output = new List<Card>();

        foreach (var card in releasedCards)
        {
            if (card.ability.id == ability.id)
            {
                output.Add(card);
            }
        }
        return output;
    }

    /// <summary>
    /// Removes every backslash character, so an input of a\b becomes ab.
    /// </summary>
    private static string ProcessString(string input)
    {
        return input.Replace("\\", "");
    }
}
