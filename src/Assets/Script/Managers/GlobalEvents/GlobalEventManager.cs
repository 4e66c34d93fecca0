/*
 * Builds market events from event templates and turns them into per-card price multipliers.
 * GenerateGlobalEventFromTemplate picks the turn the event lands on, then
 * SolidifyVariablesAndTextForEvent draws the affected rarities, colours, abilities, cards or sets
 * and fills the texts through SetEventTexts. After that, GeneratePriceChangesForEvent reads those
 * picks and sends each one through a GeneratePriceChanges overload, which gathers the matching
 * cards for GeneratePriceChangesForCards to give each one a random multiplier. The class keeps no
 * state of its own besides its constants; it reads the card library, the ban list and card prices
 * from other managers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static Types;

public static class GlobalEventManager
{
    /// <summary>
    /// Extra turns after the start turn over which a card's total change is spread; at 0 each card
    /// gets exactly one price change, equal to its whole drawn total.
    /// </summary>
    private static readonly int turnsAfterFirstToChangePrice = 0;
    /// <summary>
    /// Fixed delays that replace the random delay for trending-card and pro-tournament events.
    /// </summary>
    private static readonly int turnsUntilTrending = 1;
    private static readonly int turnsUntilProTournament = 2;

    /// <summary>
    /// Negative events land 1–2 turns ahead and positive ones 2–3, so bad news tends to arrive
    /// sooner.
    /// </summary>
    private static readonly int minTurnsForNegativeEvent = 1;
    private static readonly int maxTurnsForNegativeEvent = 2;
    private static readonly int minTurnsForPositiveEvent = 2;
    private static readonly int maxTurnsForPositiveEvent = 3;    

    /// <summary>
    /// Returns a fully built event: start turn, selected targets, texts and price changes.
    /// ongoingEvents is only read, to avoid putting two events on one turn; templateIndex is stored
    /// so SetEventTexts can find the template again later.
    /// </summary>
    public static GlobalEvent GenerateGlobalEventFromTemplate(GlobalEventTemplate template, int currentTurn, int templateIndex, List<GlobalEvent> ongoingEvents)
    {
        GlobalEvent newEvent = new GlobalEvent();
        newEvent.category = template.category;
        newEvent.account = template.newsAccount;
        newEvent.image = template.newspaperImage;
        newEvent.templateIndex = templateIndex;
        newEvent.priceChanges = new List<EventPriceChange>();
        
        int minTurnsUntilChange = template.IsNegativeEvent() ? minTurnsForNegativeEvent : minTurnsForPositiveEvent;
        int maxTurnsUntilChange = template.IsNegativeEvent() ? maxTurnsForNegativeEvent : maxTurnsForPositiveEvent;
        // The upper bound is passed as max + 1, the same form used in the redraw below.
        int turnsUntilChangeStart = RandomUtility.Range(minTurnsUntilChange, maxTurnsUntilChange + 1);

        // Prevent multiple events from starting on the same turn
        int maxIterations = 100;
        // After 100 redraws the last value is kept even if it still clashes, so the loop always
        // ends.
        int currentIterations = 0;
        bool alreadyEventNextTurn = ongoingEvents.Any(e => e.turnNumber == turnsUntilChangeStart + currentTurn);
        while (alreadyEventNextTurn && currentIterations < maxIterations)
        {
            turnsUntilChangeStart = RandomUtility.Range(minTurnsUntilChange, maxTurnsUntilChange + 1);
            currentIterations++;
            alreadyEventNextTurn = ongoingEvents.Any(e => e.turnNumber == turnsUntilChangeStart + currentTurn);
        }

        // These fixed delays replace the drawn one, so the clash check above has no effect for
        // these two categories.
        if (template.category == GlobalEventCategory.TrendingCards)
        {
            turnsUntilChangeStart = turnsUntilTrending;
        }
        else if (template.category == GlobalEventCategory.ProTournament)
        {
            turnsUntilChangeStart = turnsUntilProTournament;
        }

        // turnNumber is absolute (current turn plus delay), while the price-change helpers take
        // the relative delay.
        newEvent.turnNumber = currentTurn + turnsUntilChangeStart;

        // For every category except the tournament, targets are picked before
        // GeneratePriceChangesForEvent runs, because it indexes the lists that selection fills.
        switch (template.category)
        {
            case GlobalEventCategory.BanList:
                SolidifyVariablesAndTextForEvent(template, newEvent);
                GeneratePriceChangesForEvent(template, newEvent, turnsUntilChangeStart);
                break;
            // Trending events only get targets and text; no price changes are added for them.
            case GlobalEventCategory.TrendingCards:
                SolidifyVariablesAndTextForEvent(template, newEvent);
                break;
            case GlobalEventCategory.PriceChanges:
                SolidifyVariablesAndTextForEvent(template, newEvent);
                GeneratePriceChangesForEvent(template, newEvent, turnsUntilChangeStart);
                break;
            case GlobalEventCategory.DominoEvent:
                SolidifyVariablesAndTextForEvent(template, newEvent);
                GeneratePriceChangesForEvent(template, newEvent, turnsUntilChangeStart);
                break;
            case GlobalEventCategory.ProTournament:
                // Copies the full ability list (not only released ones) so popping two entries
                // gives two distinct abilities without changing the library.
                List<CardAbility> possibleAbilities = new List<CardAbility>(CardLibraryManager.abilities);
                CardAbility ability1 = RandomUtility.PopRandomElementFromList(possibleAbilities);
                CardAbility ability2 = RandomUtility.PopRandomElementFromList(possibleAbilities);
                // Each deck gets a base power drawn from the 70–130 range; the power, not the
                // adjusted score, is what gets stored on the deck.
                int power1 = RandomUtility.Range(70, 130);
                int power2 = RandomUtility.Range(70, 130);
                int score1 = power1;
                int score2 = power2;
                // A deck whose ability is countered by the other deck's ability has its score
                // scaled down by the countering factor, with the result truncated to an int.
                if (ability1.counteredById == ability2.id)
                {
                    score1 = (int)(score1 * (1f - DeckBattleManager.CounteringFactor));
                }
                if (ability2.counteredById == ability1.id)
                {
                    score2 = (int)(score2 * (1f - DeckBattleManager.CounteringFactor));
                }
                // The real winner is decided before any noise is added; a tie goes to deck 2.
                bool win1 = score1 > score2;

                // The bookies' pick adds ±10% noise to each score, so it can differ from the real
                // result. Example: scores 100 vs 90 make deck 1 win, but draws of 0.9 and 1.1 give
                // 90 vs 99, so the bookies pick deck 2.
                score1 = (int)(score1 * RandomUtility.Range(0.9f, 1.1f));
                score2 = (int)(score2 * RandomUtility.Range(0.9f, 1.1f));
                bool book1 = score1 > score2;

                // The two decks always get opposite winningDeck and bookiesPick flags, so exactly
                // one of each pair is set.
                newEvent.proTournamentDecks.Add(new ProTournamentDeck()
                {
                    power = power1,
                    deckAbility = ability1,
                    winningDeck = win1,
                    bookiesPick = book1,
                });
                newEvent.proTournamentDecks.Add(new ProTournamentDeck()
                {
                    power = power2,
                    deckAbility = ability2,
                    winningDeck = !win1,
                    bookiesPick = !book1,
                });


                // The winner's cards get a multiplier in [min, max].
                CardAbility winningAbility = win1 ? ability1 : ability2;
                CardAbility losingAbility = !win1 ? ability1 : ability2;
                newEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, template.minPriceChange, template.maxPriceChange, winningAbility));
                // The loser's cards get the reciprocal range [1/max, 1/min]. Example: min 1.2 and
                // max 1.5 give the loser 0.667–0.833, a mirror-image drop.
                newEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, 1 / template.maxPriceChange, 1 / template.minPriceChange, losingAbility));
                // Text is set last here because SetEventTexts reads proTournamentDecks to name the
                // winner.
                SolidifyVariablesAndTextForEvent(template, newEvent);
                break;
            default:
                // An unhandled category still returns the event, with turn and identity fields set
                // but no targets, texts or price changes.
                Debug.LogError("Card event type not handled " + newEvent.category.ToString());
                break;
        }
        return newEvent;
    }

    /// <summary>
    /// Fills the event's target lists from the template's counts, drawing without replacement so no
    /// target repeats within a kind, then builds the texts.
    /// </summary>
    private static void SolidifyVariablesAndTextForEvent(GlobalEventTemplate template, GlobalEvent globalEvent)
    {
        // Rarities and colours are drawn from every value of their enum; the counts must not be
        // more than the number of values.
        if (template.nRaritiesToSelect > 0)
        {
            List<CardRarity> possibleRarities = EnumHelper.GetListOfEnumValues<CardRarity>();
            globalEvent.cardRaritiesAffected = new List<CardRarity>();
            for (int i = 0; i < template.nRaritiesToSelect; i++)
            {
                globalEvent.cardRaritiesAffected.Add(RandomUtility.PopRandomElementFromList(possibleRarities));
            }
        }
        if (template.nColoursToSelect > 0)
        {
            List<CardColour> possibleColours = EnumHelper.GetListOfEnumValues<CardColour>();
            globalEvent.cardColoursAffected = new List<CardColour>();
            for (int i = 0; i < template.nColoursToSelect; i++)
            {
                globalEvent.cardColoursAffected.Add(RandomUtility.PopRandomElementFromList(possibleColours));
            }
        }

        if (template.nAbilitiesToSelect > 0)
        {
            // Only released abilities can be picked here, unlike the pro tournament, which draws
            // from all abilities.
            List<CardAbility> possibleAbilities = CardLibraryManager.GetReleasedAbilities();
            globalEvent.cardAbilitiesAffected = new List<CardAbility>();
            for (int i = 0; i < template.nAbilitiesToSelect; i++)
            {
                globalEvent.cardAbilitiesAffected.Add(RandomUtility.PopRandomElementFromList(possibleAbilities));
            }

            // For a domino event, slot 1 is overwritten with the ability whose id is the first
            // ability's counterableId, so the template must ask for at least two abilities for
            // index 1 to exist.
            if (template.category == GlobalEventCategory.DominoEvent)
            {
                CardAbility secondAbility = CardLibraryManager.GetAbilityById(globalEvent.cardAbilitiesAffected[0].counterableId);
                globalEvent.cardAbilitiesAffected[1] = secondAbility;
            }
        }

        if (template.nSpecificCardsToSelect > 0)
        {
            if (template.category == GlobalEventCategory.BanList)
            {
                globalEvent.specificCardsAffected = new List<Card>();
                // Adding to the ban list only considers released cards that are not already
                // banned.
                if (template.CardsBeingAddedToBanList())
                {
                    List<Card> possibleCards = CardLibraryManager.GetReleasedCards();
                    possibleCards.RemoveAll((c) => BanlistUtility.Banlist.Contains(c.id));
                    //Handling rare cards is annoying, they affect kogbank afterwards, so simplifying and just not allowing them if there's a rare already on banlist
                    if (BanlistUtility.Banlist.Any((c => CardLibraryManager.GetCardById(c).rarity == CardRarity.Rare))) 
                    {
                        possibleCards.RemoveAll((c) => c.rarity == CardRarity.Rare);
                    }

                    // The pick is not random: the cards with the highest mint price are chosen.
                    // Fewer candidates than nSpecificCardsToSelect would make topCards[i] go out
                    // of range.
                    var mintValueCards = possibleCards.OrderByDescending(c => CardPriceManager.GetCardPrice(c.id, CardCondition.Mint));
                    List<Card> topCards = mintValueCards.Take(template.nSpecificCardsToSelect).ToList();
                    for (int i = 0; i < template.nSpecificCardsToSelect; i++)
                    {
                        Card chosenCard = topCards[i];
                        globalEvent.specificCardsAffected.Add(chosenCard);
                    }
                }
                else
                {
                    // Works on a copy so popping picks does not change the real ban list; the
                    // cards to unban are drawn at random from the banned ones.
                    List<int> bannedCards = new List<int>(BanlistUtility.Banlist);
                    for (int i = 0; i < template.nSpecificCardsToSelect; i++)
                    {
                        Card chosenCard = CardLibraryManager.GetCardById(RandomUtility.PopRandomElementFromList(bannedCards));
                        globalEvent.specificCardsAffected.Add(chosenCard);
                    }
                }
            }
            else
            {
                // Other categories draw distinct released cards at random.
                List<Card> possibleCards = CardLibraryManager.GetReleasedCards();
                globalEvent.specificCardsAffected = new List<Card>();
                for (int i = 0; i < template.nSpecificCardsToSelect; i++)
                {
                    Card chosenCard = RandomUtility.PopRandomElementFromList(possibleCards);
                    globalEvent.specificCardsAffected.Add(chosenCard);
                }
            }
        }

        // Sets are added to the event's existing setsAffected list instead of a freshly created
        // one.
        if (template.nSetsToSelect > 0)
        {
            List<Set> possibleSets = CardLibraryManager.GetReleasedSets();
            for (int i = 0; i < template.nSetsToSelect; i++)
            {
                Set chosenCard = RandomUtility.PopRandomElementFromList(possibleSets);
                globalEvent.setsAffected.Add(chosenCard);
            }
        }

        // Texts must come after all picks, since they fill placeholders from the lists set above.
        SetEventTexts(globalEvent);
    }

    /// <summary>
    /// Rebuilds eventText, historyText and calendarText from the picks stored on the event and its
    /// templateIndex alone, so it can be run again on an event that already exists.
    /// </summary>
    public static void SetEventTexts(GlobalEvent globalEvent)
    {
        // ElementAtOrDefault gives null for an index out of range, and the later template?. checks
        // then fall back to the non-banlist, non-negative wording.
        GlobalEventTemplate template = ManagerUtility.GetManager<ChangeCardPriceManager>().globalEventTemplates.ElementAtOrDefault(globalEvent.templateIndex);
        globalEvent.eventText = LocalisationUtility.GetLocalisation(template?.eventText);
        // Each loop overwrites historyText and calendarText, so the last item of the last
        // non-empty kind (order: rarity, colour, ability, card, set) decides the label that the
        // category suffix is added to.
        for (int i = 0; i < globalEvent.cardRaritiesAffected.Count; i++)
        {
            CardRarity rarity = globalEvent.cardRaritiesAffected[i];
            globalEvent.historyText = LocalisationUtility.EnumToLocalisedString(rarity);
            globalEvent.calendarText = LocalisationUtility.EnumToLocalisedString(rarity);
            // Placeholders are numbered from 1, so item i replaces {rarity(i+1)}, e.g. the first
            // rarity fills {rarity1}; the name is wrapped in bold tags.
            globalEvent.eventText = globalEvent.eventText.Replace("{rarity" + (i + 1) + "}", "<b>" + LocalisationUtility.EnumToLocalisedString(rarity) + "</b>");
        }
        for (int i = 0; i < globalEvent.cardColoursAffected.Count; i++)
        {
            CardColour colour = globalEvent.cardColoursAffected[i];
            globalEvent.historyText = LocalisationUtility.EnumToLocalisedString(colour);
            globalEvent.calendarText = LocalisationUtility.EnumToLocalisedString(colour);
            globalEvent.eventText = globalEvent.eventText.Replace("{colour" + (i + 1) + "}", "<b>" + LocalisationUtility.EnumToLocalisedString(colour) + "</b>");
        }
        for (int i = 0; i < globalEvent.cardAbilitiesAffected.Count; i++)
        {
            // Only the first ability of a domino event is named; the countering ability in slot 1
            // fills no placeholder.
            if (globalEvent.category == GlobalEventCategory.DominoEvent && i > 0)
            {
                break;
            }
            
            CardAbility ability = globalEvent.cardAbilitiesAffected[i];
            globalEvent.historyText = ability.LocalisedName;
            globalEvent.calendarText = ability.LocalisedName;
            globalEvent.eventText = globalEvent.eventText.Replace("{ability" + (i + 1) + "}", "<b>" + ability.LocalisedName + "</b>");
        }
        // For cards, historyText becomes a generic "Card" label while calendarText names the card;
        // names are bold and in quotes.
        for (int i = 0; i < globalEvent.specificCardsAffected.Count; i++)
        {
            globalEvent.historyText = LocalisationUtility.GetLocalisation("Card");
            globalEvent.calendarText = globalEvent.specificCardsAffected[i].LocalisedName;
            globalEvent.eventText = globalEvent.eventText.Replace("{card" + (i + 1) + "}", "<b>\"" + globalEvent.specificCardsAffected[i].LocalisedName + "\"</b>");
        }
        for (int i = 0; i < globalEvent.setsAffected.Count; i++)
        {
            Set set = globalEvent.setsAffected[i];
            globalEvent.historyText = LocalisationUtility.GetLocalisation("Set");
            globalEvent.calendarText = set.LocalisedName;
            globalEvent.eventText = globalEvent.eventText.Replace("{set" + (i + 1) + "}", "<b>\"" + set.LocalisedName + "\"</b>");
        }

        // Each category adds its suffix to the label left by the loops above, except the
        // tournament, which replaces both labels.
        switch (globalEvent.category)
        {
            case GlobalEventCategory.BanList:
                // The added/removed wording depends on the template, so a missing template gives
                // the "removed" wording.
                string banstring = (template?.CardsBeingAddedToBanList() == true) ? LocalisationUtility.GetLocalisation("added to Banlist", true) : LocalisationUtility.GetLocalisation("removed from Banlist", true);
                globalEvent.historyText += banstring;
                globalEvent.calendarText += banstring;
                break;
            case GlobalEventCategory.TrendingCards:
                globalEvent.historyText += LocalisationUtility.GetLocalisation("Trending", true);
                globalEvent.calendarText += LocalisationUtility.GetLocalisation("Trending", true);
                break;
            case GlobalEventCategory.PriceChanges:
                globalEvent.historyText += (template?.IsNegativeEvent() == true) ? LocalisationUtility.GetLocalisation("devalued", true) : LocalisationUtility.GetLocalisation("inflated", true);
                globalEvent.calendarText += (template?.IsNegativeEvent() == true) ? LocalisationUtility.GetLocalisation("decreasing in value", true) : LocalisationUtility.GetLocalisation("increasing in value", true);
                break;
            case GlobalEventCategory.DominoEvent:
                globalEvent.historyText += (template?.IsNegativeEvent() == true) ? LocalisationUtility.GetLocalisation("devalued", true) : LocalisationUtility.GetLocalisation("inflated", true);
                globalEvent.calendarText += (template?.IsNegativeEvent() == true) ? LocalisationUtility.GetLocalisation("decreasing in value", true) : LocalisationUtility.GetLocalisation("increasing in value", true);
                break;
            case GlobalEventCategory.ProTournament:
                globalEvent.calendarText = LocalisationUtility.GetLocalisation("Pro tournament");
                // These variables hold the decks opposite to their names, and the Replace calls
                // below swap them back, so {winningAbility} gets the ability of the deck flagged
                // winningDeck.
                CardAbility winningAbility = globalEvent.proTournamentDecks.FirstOrDefault(d => !d.winningDeck).deckAbility;
                CardAbility losingAbility = globalEvent.proTournamentDecks.FirstOrDefault(d => d.winningDeck).deckAbility;
                globalEvent.historyText = LocalisationUtility.GetLocalisation("{winningAbility} wins against {losingAbility} in tournament").Replace("{winningAbility}", losingAbility.LocalisedName).Replace("{losingAbility}", winningAbility.LocalisedName);
                break;
        }
    }

    /// <summary>
    /// Turns each target picked on the event into price changes, using the template's multiplier
    /// range. It indexes the target lists by the template counts, so it must run after
    /// SolidifyVariablesAndTextForEvent.
    /// </summary>
    private static void GeneratePriceChangesForEvent(GlobalEventTemplate template, GlobalEvent globalEvent, int turnsUntilChangeStart)
    {
        if (template.nRaritiesToSelect > 0)
        {
            for (int i = 0; i < template.nRaritiesToSelect; i++)
            {
                globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, template.minPriceChange, template.maxPriceChange, globalEvent.cardRaritiesAffected[i]));
            }
        }
        if (template.nColoursToSelect > 0)
        {
            for (int i = 0; i < template.nColoursToSelect; i++)
            {
                globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, template.minPriceChange, template.maxPriceChange, globalEvent.cardColoursAffected[i]));
            }
        }

        if (template.nAbilitiesToSelect > 0)
        {
            // Domino events always move the first ability; with probability
            // DominoEventFlowOnChance, the ability that counters it gets the reciprocal range.
            // Example: a 1.3 rise can pair with a drop of about 0.77 on the counter.
            if (template.category == GlobalEventCategory.DominoEvent)
            {
                float flowOnChance = BalanceUtility.GetFloatValue("DominoEventFlowOnChance");
                globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, template.minPriceChange, template.maxPriceChange, globalEvent.cardAbilitiesAffected[0]));
                if (RandomUtility.Range(0, 1f) < flowOnChance)
                {
                    globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, 1 / template.maxPriceChange, 1 / template.minPriceChange, globalEvent.cardAbilitiesAffected[1]));
                }
            }
            else
            {
                for (int i = 0; i < template.nAbilitiesToSelect; i++)
                {
                    globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, template.minPriceChange, template.maxPriceChange, globalEvent.cardAbilitiesAffected[i]));
                }
            }
        }

        if (template.nSpecificCardsToSelect > 0)
        {
            float minPriceChange = template.minPriceChange;
            float maxPriceChange = template.maxPriceChange;
            // Only cards being added to the ban list have both bounds scaled by the banlist
            // factor; removals and other categories use the template range unchanged.
            if (template.category == GlobalEventCategory.BanList && template.CardsBeingAddedToBanList())
            {
                minPriceChange *= ManagerUtility.GetManager<KingOfGamesManager>().GetBanlistFactor();
                maxPriceChange *= ManagerUtility.GetManager<KingOfGamesManager>().GetBanlistFactor();
            }
            for (int i = 0; i < template.nSpecificCardsToSelect; i++)
            {
                globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, minPriceChange, maxPriceChange, globalEvent.specificCardsAffected[i]));
            }
        }

        if (template.nSetsToSelect > 0)
        {
            for (int i = 0; i < template.nSetsToSelect; i++)
            {
                globalEvent.priceChanges.AddRange(GeneratePriceChanges(turnsUntilChangeStart, template.minPriceChange, template.maxPriceChange, globalEvent.setsAffected[i]));

            }
        }
    }

    #region generate price changes
    /// <summary>
    /// Each overload below turns one target into its list of cards and hands them to
    /// GeneratePriceChangesForCards with the same range.
    /// </summary>
    private static List<EventPriceChange> GeneratePriceChanges(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, Set set)
    {
        List<Card> cards = CardLibraryManager.GetCardsFromSet(set.id);
        return GeneratePriceChangesForCards(turnsUntilChangeStart, minPriceChange, maxPriceChange, cards);
    }
    private static List<EventPriceChange> GeneratePriceChanges(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, CardRarity rarity)
    {
        // Rarity, colour, ability and single-card targets filter the full card list, not only
        // released cards.
        List<Card> cards = CardLibraryManager.GetAllCards();
        cards = cards.Where(c => c.rarity == rarity).ToList();
        return GeneratePriceChangesForCards(turnsUntilChangeStart, minPriceChange, maxPriceChange, cards);
    }

    private static List<EventPriceChange> GeneratePriceChanges(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, CardColour colour)
    {
        List<Card> cards = CardLibraryManager.GetAllCards();
        cards = cards.Where(c => c.colour == colour).ToList();
        return GeneratePriceChangesForCards(turnsUntilChangeStart, minPriceChange, maxPriceChange, cards);
    }

    private static List<EventPriceChange> GeneratePriceChanges(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, CardAbility ability)
    {
        List<Card> cards = CardLibraryManager.GetAllCards();
        cards = cards.Where(c => c.ability.id == ability.id).ToList();
        return GeneratePriceChangesForCards(turnsUntilChangeStart, minPriceChange, maxPriceChange, cards);
    }

    /// <summary>
    /// Matches by id against the library, so the change is made on the library's card for that id.
    /// </summary>
    private static List<EventPriceChange> GeneratePriceChanges(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, Card card)
    {
        List<Card> cards = CardLibraryManager.GetAllCards();
        cards = cards.Where(c => c.id == card.id).ToList();
        return GeneratePriceChangesForCards(turnsUntilChangeStart, minPriceChange, maxPriceChange, cards);
    }

    /// <summary>
    /// Combines the cards of several sets into one list; each card gets its own random multiplier.
    /// </summary>
    public static List<EventPriceChange> GeneratePriceChangesForCards(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, List<Set> sets)
    {
        List<Card> cards = new List<Card>();
        foreach (Set set in sets)
        {
            cards.AddRange(CardLibraryManager.GetCardsFromSet(set.id));
        }
        return GeneratePriceChangesForCards(turnsUntilChangeStart, minPriceChange, maxPriceChange, cards);
    }

    /// <summary>
    /// For each card, draws one total multiplier and splits it into one change per turn, from the
    /// start turn to turnsAfterFirstToChangePrice turns later. The product of a card's amounts
    /// always equals its total.
    /// </summary>
    public static List<EventPriceChange> GeneratePriceChangesForCards(int turnsUntilChangeStart, float minPriceChange, float maxPriceChange, List<Card> cards)
    {
        List<EventPriceChange> newChanges = new List<EventPriceChange>();
        foreach (Card card in cards)
        {
            float totalChange = RandomUtility.Range(minPriceChange, maxPriceChange);
            float previousPriceFactor = 1;
            // turnNumberChange only controls how many steps there are; the EventPriceChange
            // entries record no turn, only the card and amount.
            for (int turnNumberChange = turnsUntilChangeStart; turnNumberChange <= turnsUntilChangeStart + turnsAfterFirstToChangePrice; turnNumberChange++)
            {
                float amount = 0;
                if (turnNumberChange == turnsUntilChangeStart + turnsAfterFirstToChangePrice)
                {
                    // The final step divides out the product of the earlier steps. Example with
                    // one extra step: total 0.8 and a first step of 0.9 give a last step of
                    // 0.8/0.9 ≈ 0.889, and 0.9 × 0.889 = 0.8.
                    amount = totalChange / previousPriceFactor;
                }
                else
                {
                    // Earlier steps draw a partial factor between what is still left to apply and
                    // 1, then fold it into previousPriceFactor for the next step.
                    amount = RandomUtility.Range(totalChange / previousPriceFactor, 1);
                    previousPriceFactor *= amount;
                }

                newChanges.Add(new EventPriceChange()
                {
                    card = card,
                    amount = amount,
                });
            }
        }
        return newChanges;
    }
    #endregion
}
