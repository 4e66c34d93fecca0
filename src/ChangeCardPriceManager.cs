/*
 * Runs the market news cycle for card prices. It picks event templates from a shrinking pool,
 * keeps ongoing and past events, and applies each event's price multipliers on the turn it falls
 * due. Every other released card gets a random ambient drift, and the changes to the player's
 * collection are animated. CreateNewGlobalEvent adds to OngoingEvents, GlobalEventPriceChanges
 * applies events due today and moves them to pastEvents, and RenderChangedCards shows the events
 * CardPriceManager reports for today. Awake must run first, because save data and the pool filter
 * refer to templates by the index it assigns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using KkUtilities;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Most state here is per instance, but shinyPriceModifier is static and is rewritten by every
/// instance's Awake.
/// </summary>
public class ChangeCardPriceManager : MonoBehaviour {
    public GameObject hoverClone;
    public GameObject changedCardPrefab;
    public Transform scrollingSectionPositive;
    public Transform scrollingSectionNegative;
    public GameObject newsEventPrefab;
    public Transform newsEventParent;

    // prefab templates
    public List<GlobalEventTemplate> globalEventTemplates;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public List<NewsAccount> accountMapping;

    /// <summary>
    /// Events generated but not yet applied. RemoveUnavailableEvents reads this field directly, and
    /// everything else goes through OngoingEvents, which wraps the same list.
    /// </summary>
    private List<GlobalEvent> ongoingEvents = new List<GlobalEvent>();
    /// <summary>
    /// Events already applied by GlobalEventPriceChanges, or restored from a save. They are never
    /// removed here.
    /// </summary>
    private List<GlobalEvent> pastEvents = new List<GlobalEvent>();

    /// <summary>
    /// Templates not yet drawn in the current cycle. It stays null until CreateNewGlobalEvent,
    /// SelectGlobalEventTemplate or LoadCardPriceChanges fills it, and it is refilled from the full
    /// list once it runs out.
    /// </summary>
    private List<GlobalEventTemplate> availableGlobalEventTemplates;

    private decimal baseCommonPrice;
    private decimal baseUncommonPrice;
    private decimal baseRarePrice;
    /// <summary>
    /// Multiplies the price delta of shiny copies in RenderChangedCards.
    /// </summary>
    private static decimal shinyPriceModifier;

    private int nSeenEvents = 0;

    /// <summary>
    /// Counts news events the player has seen. Every set that leaves the count above 50 (51 or
    /// more) calls CompleteAchievement again, not just the first such set.
    /// </summary>
    public int NSeenEvents {
        get { return nSeenEvents; }
        set {
            nSeenEvents = value;
            if (nSeenEvents > 50) {
                AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.ReadNewsEvents);
            }
        }
    }

    /// <summary>
    /// Despite its name, this is used as a cap. Once more than this many (two or more) visible
    /// events are negative, SelectGlobalEventTemplate only offers non-negative templates.
    /// </summary>
    private const int minEventsBetweenNegativeEvent = 1;
    /// <summary>
    /// Saved and loaded, and reset to 0 when a negative template is picked. This class never
    /// increments it.
    /// </summary>
    private int eventsSinceNegativeEvent = 0;

    private const int eventsPerTurn = 3;

    /// <summary>
    /// The ambient bounds are absolute price amounts, not proportions. GlobalEventPriceChanges
    /// converts a rolled amount into a proportion of each card's current price.
    /// </summary>
    private float minAmbientCardPriceFluctuation;
    private float maxAmbientCardPriceFluctuation;

    public List<GlobalEvent> OngoingEvents {
        get {
            return ongoingEvents;
        }
        set {
            ongoingEvents = value;
        }
    }

    /// <summary>
    /// Numbering must happen before any save is loaded or any event is generated. DTOs store
    /// templateIndex, and loading uses it to index globalEventTemplates, so the inspector order of
    /// the list must stay stable between saves.
    /// </summary>
    private void Awake() {
        for (int i = 0; i < globalEventTemplates.Count; i++) { globalEventTemplates[i].templateIndex = i; }

        baseCommonPrice = (decimal)BalanceUtility.GetFloatValue("baseCommonPrice");
        baseUncommonPrice = (decimal)BalanceUtility.GetFloatValue("baseUncommonPrice");
        baseRarePrice = (decimal)BalanceUtility.GetFloatValue("baseRarePrice");
        shinyPriceModifier = (decimal)BalanceUtility.GetFloatValue("shinyPriceModifier");

        minAmbientCardPriceFluctuation = BalanceUtility.GetFloatValue("minAmbientCardPriceFluctuation");
        maxAmbientCardPriceFluctuation = BalanceUtility.GetFloatValue("maxAmbientCardPriceFluctuation");
    }

    /// <summary>
    /// Returns how many more events fit today, measured against the events already visible. Outside
    /// Dev, turn 1 allows 1 and turn 2 allows 2, and from turn 3 the full 3 apply. For example, on
    /// turn 5 with 2 visible events the result is 1. The result can be zero or negative when more
    /// events are already visible than the day allows.
    /// </summary>
    public int CheckHowManyNewEvents() {
        int eventsToGenerate = eventsPerTurn;
        int currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;

        // make sure there can only be one event generated on the first turn!
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Dev && currentTurn < eventsPerTurn) {
            eventsToGenerate = currentTurn;
        }

        return eventsToGenerate - GetPhoneEvents().Count;
    }

    public List<GlobalEvent> GetOngoingEvents() {
        // Sorts a copy, so callers can reorder or change the result without touching the stored
        // list. OrderBy is stable, so events on the same turn keep their insertion order.
        return new List<GlobalEvent>(OngoingEvents).OrderBy(e => e.turnNumber).ToList();
    }

    /// <summary>
    /// For domino events, a card counts only if its ability id equals the first affected ability
    /// and the event also lists a price change for that card id. Every other event matches on card
    /// id alone. The shop-tournament categories are never checked.
    /// </summary>
    public bool CardIsInNewsEvents(PhysicalCard card) {
        foreach (GlobalEvent ongoingEvent in GetPhoneEvents()) {
            if (ongoingEvent.category == GlobalEventCategory.DominoEvent) {
                if (card.card.ability.id == ongoingEvent.cardAbilitiesAffected?.ElementAt(0)?.id && ongoingEvent.priceChanges.Any(c => c.card.id == card.card.id)) {
                    return true;
                }
            } else {
                if (ongoingEvent.priceChanges.Any(c => c.card.id == card.card.id)) {
                    return true;
                }
            }
        }

        return false;
    }

    // these events arent phone events... confusing
    public List<GlobalEvent> GetPhoneEvents() {
        // Filters out the two shop-tournament categories. Every "phone event" count in this class,
        // including the daily quota and the negative-event cap, is based on this filtered list.
        return OngoingEvents.FindAll(e => e.category != GlobalEventCategory.ShopTournamentCreated && e.category != GlobalEventCategory.ShopTournamentFinished);
    }

    public List<GlobalEvent> GetSeenPhoneEventsEvents() {
        return GetPhoneEvents().FindAll(o => o.seen);
    }

    public List<GlobalEvent> GetPastPhoneEventsEvents() {
        return pastEvents.FindAll(e => e.category != GlobalEventCategory.ShopTournamentCreated && e.category != GlobalEventCategory.ShopTournamentFinished);
    }

    /// <summary>
    /// Saves the remaining pool as positions in globalEventTemplates. IndexOf uses the first match,
    /// so each template should appear in the list only once. The pool must not be null when this is
    /// called.
    /// </summary>
    public CardPriceChangesDto GetCardPriceChangesForSaveFile() {
        List<int> availableEventIndices = new List<int>();

        foreach (GlobalEventTemplate eventTemplate in availableGlobalEventTemplates) {
            availableEventIndices.Add(globalEventTemplates.IndexOf(eventTemplate));
        }

        return new CardPriceChangesDto() {
            ongoingEvents = GetEventDtos(OngoingEvents),
            pastEvents = GetEventDtos(pastEvents),
            availableEventIndices = availableEventIndices.ToArray(),
            eventsSinceNegativeEvent = eventsSinceNegativeEvent
        };
    }

    /// <summary>
    /// Restores state in the reverse order of the save. The saved indices are looked up in the
    /// current globalEventTemplates, so they must still be in range for that list.
    /// </summary>
    public void LoadCardPriceChanges(CardPriceChangesDto toLoad) {
        LoadOngoingEvents(toLoad.ongoingEvents);
        SetPastEvents(toLoad.pastEvents);

        eventsSinceNegativeEvent = toLoad.eventsSinceNegativeEvent;

        availableGlobalEventTemplates = new List<GlobalEventTemplate>();

        for (int i = 0; i < toLoad.availableEventIndices.Length; i++) {
            availableGlobalEventTemplates.Add(globalEventTemplates[toLoad.availableEventIndices[i]]);
        }
    }

    /// <summary>
    /// Turns each list into an array for serialisation. historyText is stored under shortText, and
    /// templateIndex is stored so the image can be looked up again on load.
    /// </summary>
    private GlobalEventDto[] GetEventDtos(List<GlobalEvent> events) {
        GlobalEventDto[] dtos = new GlobalEventDto[events.Count];

        for (int i = 0; i < events.Count; i++) {
            GlobalEvent ongoingEvent = events[i];

            dtos[i] = new GlobalEventDto() {
                category = ongoingEvent.category,
                account = ongoingEvent.account,
                cardAbilitiesAffected = ongoingEvent.cardAbilitiesAffected.ToArray(),
                cardColoursAffected = ongoingEvent.cardColoursAffected.ToArray(),
                cardRaritiesAffected = ongoingEvent.cardRaritiesAffected.ToArray(),
                turnNumber = ongoingEvent.turnNumber,
                eventText = ongoingEvent.eventText,
                priceChanges = ongoingEvent.priceChanges.ToArray(),
                specificCardsAffected = ongoingEvent.specificCardsAffected.ToArray(),
                proTournamentDecks = ongoingEvent.proTournamentDecks.ToArray(),
                setsAffected = ongoingEvent.setsAffected.ToArray(),
                eventTemplateIndex = ongoingEvent.templateIndex,
                shortText = ongoingEvent.historyText,
                calendarText = ongoingEvent.calendarText,
            };
        }

        return dtos;
    }

    /// <summary>
    /// Rebuilds the ongoing events from saved DTOs. The newspaper image is not saved, so it is
    /// taken from the template at the saved index. SetEventTexts then runs on each rebuilt event
    /// before it is added.
    /// </summary>
    private void LoadOngoingEvents(GlobalEventDto[] globalEventDtos) {
        OngoingEvents = new List<GlobalEvent>();

        for (int i = 0; i < globalEventDtos.Length; i++) {
            GlobalEventDto globalEventDto = globalEventDtos[i];

            GlobalEvent ongoingEvent = new GlobalEvent() {
                category = globalEventDto.category,
                account = globalEventDto.account,
                cardAbilitiesAffected = globalEventDto.cardAbilitiesAffected.ToList(),
                cardColoursAffected = globalEventDto.cardColoursAffected.ToList(),
                cardRaritiesAffected = globalEventDto.cardRaritiesAffected.ToList(),
                turnNumber = globalEventDto.turnNumber,
                eventText = globalEventDto.eventText,
                image = globalEventTemplates[globalEventDto.eventTemplateIndex].newspaperImage,
                priceChanges = new List<EventPriceChange>(globalEventDto.priceChanges),
                specificCardsAffected = globalEventDto.specificCardsAffected.ToList(),
                setsAffected = globalEventDto.setsAffected.ToList(),
                proTournamentDecks = globalEventDto.proTournamentDecks.ToList(),
                historyText = globalEventDto.shortText,
                calendarText = globalEventDto.calendarText,
                templateIndex = globalEventDto.eventTemplateIndex
            };

            GlobalEventManager.SetEventTexts(ongoingEvent);
            OngoingEvents.Add(ongoingEvent);
        }
    }

    /// <summary>
    /// Works the same way as LoadOngoingEvents, but fills pastEvents. The previous contents of
    /// pastEvents are discarded.
    /// </summary>
    private void SetPastEvents(GlobalEventDto[] globalEventDtos) {
        pastEvents = new List<GlobalEvent>();

        for (int i = 0; i < globalEventDtos.Length; i++) {
            GlobalEventDto globalEventDto = globalEventDtos[i];

            GlobalEvent pastEvent = new GlobalEvent() {
                category = globalEventDto.category,
                account = globalEventDto.account,
                cardAbilitiesAffected = globalEventDto.cardAbilitiesAffected.ToList(),
                cardColoursAffected = globalEventDto.cardColoursAffected.ToList(),
                cardRaritiesAffected = globalEventDto.cardRaritiesAffected.ToList(),
                turnNumber = globalEventDto.turnNumber,
                eventText = globalEventDto.eventText,
                image = globalEventTemplates[globalEventDto.eventTemplateIndex].newspaperImage,
                priceChanges = new List<EventPriceChange>(globalEventDto.priceChanges),
                specificCardsAffected = globalEventDto.specificCardsAffected.ToList(),
                setsAffected = globalEventDto.setsAffected.ToList(),
                proTournamentDecks = globalEventDto.proTournamentDecks.ToList(),
                historyText = globalEventDto.shortText,
                calendarText = globalEventDto.calendarText,
                templateIndex = globalEventDto.eventTemplateIndex
            };

            GlobalEventManager.SetEventTexts(pastEvent);
            pastEvents.Add(pastEvent);
        }
    }

    /// <summary>
    /// Coroutine that animates today's price changes. It shows one news card per event and one
    /// price card per owned card the event affects, with pauses between them, and then advances the
    /// turn summary.
    /// </summary>
    public IEnumerator RenderChangedCards() {
        List<GlobalEvent> cardsToRender = CardPriceManager.GetTodaysChangedEvents();
        List<PhysicalCard> playerCards = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards();

        // Destroy only takes effect at the end of the frame. Detaching the children right away
        // keeps the old elements out of the containers' child lists while the new ones are added
        // and laid out.
        foreach (Transform card in scrollingSectionPositive.transform) { Destroy(card.gameObject); }
        scrollingSectionPositive.transform.DetachChildren();

        foreach (Transform card in scrollingSectionNegative.transform) { Destroy(card.gameObject); }
        scrollingSectionNegative.transform.DetachChildren();

        foreach (Transform newsEvent in newsEventParent.transform) { Destroy(newsEvent.gameObject); }
        newsEventParent.transform.DetachChildren();

        // If the list is null or empty, the coroutine stops here without advancing the turn
        // summary or resetting today's events.
        if (cardsToRender != null) {
            if (cardsToRender.Count == 0) {
                yield break;
            }

            int todayTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;

            // Shows first the events that touch the most of the player's cards.
            cardsToRender = cardsToRender
                .OrderByDescending(e => e.priceChanges.Count(c => playerCards.Any(card => card.card.id == c.card.id))).ToList();

            List<ChangedCard> changedCards = new List<ChangedCard>();

            foreach (GlobalEvent eventToRender in cardsToRender) {
                // we want to render the event paired with the first card rendered
                bool renderedEvent = false;

                // Counts owned copies, so two copies of one affected card count as 2. The pause
                // per card is 0.3 s × clamp(1 − n/20, 0.1, 1). For example, 6 copies give 0.7 ×
                // 0.3 = 0.21 s, and 18 or more give the floor of 0.03 s.
                int cardsAffected = playerCards.Sum(c => eventToRender.priceChanges.Count(p => p.card.id == c.card.id));
                float cardsAffectedModifier = 1f - ((float)cardsAffected / 20f);
                cardsAffectedModifier = Mathf.Clamp(cardsAffectedModifier, 0.1f, 1f);
                float timeBetweenCards = cardsAffectedModifier * 0.3f;

                foreach (EventPriceChange priceChange in eventToRender.priceChanges) {
                    List<PhysicalCard> playerCardsWithThisID = playerCards.FindAll(c => c.card.id == priceChange.card.id);

                    // FindAll returns an empty list rather than null, so an event the player has
                    // no copies of renders nothing, not even its news card. A multiplier of
                    // exactly 0 is also skipped.
                    if (playerCardsWithThisID != null && priceChange.amount != 0) {
                        foreach (PhysicalCard playerCard in playerCardsWithThisID) {
                            // The news card appears only just before the event's first owned card,
                            // followed by a 0.6 s pause.
                            if (!renderedEvent) {
                                GameObject eventElement = Instantiate(newsEventPrefab);
                                eventElement.GetComponent<TwitterPriceEventHandler>().SetupElement(todayTurn, eventToRender);
                                eventElement.GetComponent<TwitterPriceEventHandler>().timeLeftText.gameObject.SetActive(false);
                                eventElement.GetComponent<TwitterPriceEventHandler>().StartOpenElementAnimations();
                                eventElement.transform.SetParent(newsEventParent, false);

                                renderedEvent = true;

                                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear2");

                                yield return new WaitForSeconds(0.6f);
                            }

                            decimal cardBasePrice = 0;

                            if (eventToRender.category == GlobalEventCategory.BanList) {
                                // get the card price BEFORE it changed
                                cardBasePrice = CardPriceManager.GetCardPriceAtTurn(
                                    CardLibraryManager.GeneratePhysicalCard(priceChange.card, CardCondition.Mint, 0m, false, false),
                                    ManagerUtility.GetManager<GameTurnManager>().CurrentTurn - 1);
                            } else {
                                // Outside ban-list events, the delta is based on the rarity's base
                                // price, not the card's current price. Any rarity not listed here
                                // leaves the base at 0, so its delta is 0.
                                switch (priceChange.card.rarity) {
                                    case CardRarity.Common:
                                        cardBasePrice = baseCommonPrice;
                                        break;
                                    case CardRarity.Uncommon:
                                        cardBasePrice = baseUncommonPrice;
                                        break;
                                    case CardRarity.Rare:
                                        cardBasePrice = baseRarePrice;
                                        break;
                                }
                            }

                            decimal changedCardProportion = ManagerUtility.GetManager<TrendManager>().GetProportionFromTrends(playerCard.card);
                            // Matches by Equals on the PhysicalCard itself, so several events
                            // hitting the same owned copy add up on one display.
                            ChangedCard changedCard = changedCards.FirstOrDefault(c => c.card.Equals(playerCard));
                            GameObject cardDisplay = null;
                            decimal priceDifference = (decimal)priceChange.amount;
                            bool isTrending = ManagerUtility.GetManager<TrendManager>().CardIsTrending(playerCard.card);

                            // A trending card's multiplier is scaled by its trend proportion:
                            // divided when below 1, multiplied otherwise. For example, with a
                            // proportion of 2, a multiplier of 0.8 becomes 0.4 and a multiplier of
                            // 1.2 becomes 2.4.
                            if (priceDifference < 1) {
                                priceDifference = isTrending ? (priceDifference / changedCardProportion) : priceDifference;
                            } else {
                                priceDifference = isTrending ? (priceDifference * changedCardProportion) : priceDifference;
                            }

                            // Converts the multiplier into an absolute amount, rounded to five
                            // cents. For example, a base of 1.00 with a multiplier of 1.2 gives
                            // 0.20, and with 0.8 it gives −0.20.
                            decimal valueSoFarToAdd = MathUtilities.RoundToFiveCents(cardBasePrice * (priceDifference - (decimal)1));

                            // Only the displayed delta is scaled for shiny copies. oldPrice
                            // already comes from the card's own price.
                            if (playerCard.shiny) {
                                valueSoFarToAdd *= shinyPriceModifier;
                            }

                            // first change made to this card! new displayed card needed
                            if (changedCard == null) {
                                decimal oldPrice = CardPriceManager.GetCardPrice(playerCard);
                                cardDisplay = Instantiate(changedCardPrefab);

                                changedCard = new ChangedCard {
                                    card = playerCard,
                                    oldPrice = oldPrice,
                                    newPrice = oldPrice + valueSoFarToAdd,
                                    instantiatedCard = cardDisplay
                                };

                                changedCards.Add(changedCard);
                                // Called on both new and updated cards, because a running total
                                // can cross zero and switch the card between the positive and
                                // negative containers.
                                MoveChangedCardToRelevantScrollContainer(changedCard);
                            } else {
                                // only need to update newPrice
                                changedCard.newPrice += valueSoFarToAdd;
                                cardDisplay = changedCard.instantiatedCard;
                                // Reparents the card in case the running total changed sign.
                                MoveChangedCardToRelevantScrollContainer(changedCard);
                            }

                            // The up or down styling follows this single change's multiplier, not
                            // the accumulated total.
                            cardDisplay.GetComponent<ChangedCardUIElement>().SetUp(changedCard, priceChange.amount > 1);
                            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CoinOnTable");

                            yield return new WaitForSeconds(timeBetweenCards);
                        }
                    }
                }

                // double event spawn here so it doesnt happen too quick
                yield return new WaitForSeconds(0.4f);
            }

            // Sorting changes only the display order inside each container.
            if (changedCards.Count > 1) {
                SortSpawnedCards(changedCards);
            }

            yield return new WaitForSeconds(0.4f);

            ManagerUtility.GetManager<TurnSummaryManager>().ShowNextSummaryType();

            // Runs only after the summary has been advanced, so today's events are cleared only
            // once they have been shown.
            CardPriceManager.ResetTodaysChangedEvents();
        }
    }

    /// <summary>
    /// Uses IsPositiveEvent on the accumulated change to pick the container. Both containers then
    /// recompute their grid, since one may have just lost a child. The ScrollContainerLogic sits
    /// two levels above each container transform.
    /// </summary>
    private void MoveChangedCardToRelevantScrollContainer(ChangedCard changedCard) {
        if (!changedCard.IsPositiveEvent()) {
            changedCard.instantiatedCard.transform.SetParent(scrollingSectionNegative, false);
        } else {
            changedCard.instantiatedCard.transform.SetParent(scrollingSectionPositive, false);
        }

        scrollingSectionNegative.transform.parent.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(false);
        scrollingSectionPositive.transform.parent.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(false);
    }

    /// <summary>
    /// Reassigning the parameter only reorders a local copy, and the caller's list keeps its order.
    /// Sibling indices are counted separately per container, so each container lists its cards by
    /// absolute price change, largest first.
    /// </summary>
    private void SortSpawnedCards(List<ChangedCard> changedCards) {
        changedCards = changedCards.OrderByDescending(c => Mathf.Abs((float)(c.newPrice - c.oldPrice))).ToList();

        int n = 0;
        int b = 0;

        foreach (ChangedCard changedCard in changedCards) {
            if (!changedCard.IsPositiveEvent()) {
                changedCard.instantiatedCard.transform.SetSiblingIndex(b);
                b++;
            } else {
                changedCard.instantiatedCard.transform.SetSiblingIndex(n);
                n++;
            }
        }

        scrollingSectionNegative.transform.parent.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
        scrollingSectionPositive.transform.parent.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);

        // Plays the appear sound three times, 0.05 s apart.
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear2");

        TimerUtility.AddTimer(0.05f, () => {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear2");
        });

        TimerUtility.AddTimer(0.1f, () => {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear2");
        });
    }

    /// <summary>
    /// Applies every ongoing event that falls on today's turn and archives it. After that, every
    /// released card no event touched gets a random ambient price drift.
    /// </summary>
    public void GlobalEventPriceChanges() {
        int todayTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        // this removes non released cards from being affected by ambient change
        List<Card> unchangedCards = CardLibraryManager.GetReleasedCards();
        List<int> indicesToRemoveFromOngoing = new List<int>();

        // Sorting by category fixes the order in which same-day events apply their multipliers,
        // following the order of the enum values.
        OngoingEvents = OngoingEvents.OrderBy(o => o.category).ToList();
        foreach (GlobalEvent ongoingEvent in OngoingEvents) {
            switch (ongoingEvent.category) {
                // Trending events only create a trend here. They make no direct price change and
                // add nothing to the turn summary in this method.
                case GlobalEventCategory.TrendingCards:
                    ManagerUtility.GetManager<TrendManager>().CreateAndLoadTrendForGlobalEvent(ongoingEvent);
                    break;
                case GlobalEventCategory.PriceChanges:
                    ModifyCardPricesForEvent(todayTurn, unchangedCards, ongoingEvent);
                    break;
                case GlobalEventCategory.DominoEvent:
                    ModifyCardPricesForEvent(todayTurn, unchangedCards, ongoingEvent);
                    break;
                case GlobalEventCategory.ProTournament:
                    ModifyCardPricesForEvent(todayTurn, unchangedCards, ongoingEvent);
                    break;
                case GlobalEventCategory.BanList:
                    ModifyCardPricesForEvent(todayTurn, unchangedCards, ongoingEvent);
                    // A ban-list event due today bans each card whose multiplier is below 1 and
                    // unbans every other card it lists.
                    foreach (EventPriceChange priceChange in ongoingEvent.priceChanges) {
                        if (ongoingEvent.IsOccurringToday(todayTurn)) {
                            if (priceChange.amount < 1f) {
                                BanlistUtility.AddCardToBanlist(priceChange.card);
                            } else {
                                BanlistUtility.RemoveCardFromBanlist(priceChange.card);
                            }
                        }
                    }
                    break;
                case GlobalEventCategory.ShopTournamentCreated:
                    ModifyCardPricesForEvent(todayTurn, unchangedCards, ongoingEvent);
                    break;
                case GlobalEventCategory.ShopTournamentFinished:
                    ModifyCardPricesForEvent(todayTurn, unchangedCards, ongoingEvent);
                    break;
                default:
                    Debug.LogError("Card event type not handled " + ongoingEvent.category.ToString());
                    break;
            }

            // Indices are collected in ascending order while the list is iterated. They are
            // removed afterwards in reverse, so each removal leaves the earlier indices valid and
            // the list is never changed during the foreach.
            if (ongoingEvent.IsOccurringToday(todayTurn)) {
                indicesToRemoveFromOngoing.Add(OngoingEvents.IndexOf(ongoingEvent));
            }
        }

        for (int i = indicesToRemoveFromOngoing.Count - 1; i > -1; i--) {
            // Because of the reverse walk, pastEvents receives today's events in reverse of their
            // sorted order.
            pastEvents.Add(OngoingEvents.ElementAt(indicesToRemoveFromOngoing[i]));
            OngoingEvents.RemoveAt(indicesToRemoveFromOngoing[i]);
        }

        foreach (Card unchangedCard in unchangedCards) {
            bool addNumber = RandomUtility.Range(0f, 1f) > 0.5f;
            // The drift is a random absolute amount, rounded to five cents, turned into a
            // proportion of the current price. For example, a price of 2.00 and an amount of 0.10
            // give a proportion of 0.05, so the multiplier is 1.05 or 0.95 with equal odds.
            decimal amountToChange = MathUtilities.RoundToFiveCents((decimal)RandomUtility.Range(minAmbientCardPriceFluctuation, maxAmbientCardPriceFluctuation));

            decimal currentPrice = CardPriceManager.GetCardPrice(unchangedCard.id);
            decimal adjustedProportion = default;

            decimal changeProportion = amountToChange / currentPrice;

            if (addNumber) {
                adjustedProportion = 1 + changeProportion;
            } else {
                adjustedProportion = 1 - changeProportion;
            }

            CardPriceManager.ChangeCardPriceByProportion(adjustedProportion, unchangedCard, false, "");
        }
    }

    /// <summary>
    /// Changes prices only when the event falls on currentTurn and only for released cards. The
    /// event's multiplier is passed as a proportion, with the ban-list flag set for BanList events.
    /// </summary>
    private static void ModifyCardPricesForEvent(int currentTurn, List<Card> unchangedCards, GlobalEvent ongoingEvent) {
        foreach (EventPriceChange priceChange in ongoingEvent.priceChanges) {
            if (CardLibraryManager.CardIsReleased(priceChange.card) && ongoingEvent.IsOccurringToday(currentTurn)) {
                CardPriceManager.ChangeCardPriceByProportion(
                    (decimal)priceChange.amount,
                    priceChange.card,
                    false, // number should be taken from code, not tosummary
                    ongoingEvent.historyText,
                    true,
                    ongoingEvent.category == GlobalEventCategory.BanList,
                    true
                );

                // dont apply the ambient price change to these cards today. there IS an event impacting their price today
                unchangedCards.Remove(priceChange.card);
            }
        }

        if (ongoingEvent.IsOccurringToday(currentTurn)) {
            CardPriceManager.AddEventToTurnSummary(ongoingEvent);
        }
    }

    /// <summary>
    /// Picks a template and adds a new event to OngoingEvents. On turn 1 outside Dev, once exactly
    /// one visible event exists, it also makes sure shops rendered this turn list at least 3 cards
    /// of that event's first affected colour.
    /// </summary>
    public void CreateNewGlobalEvent(int currentTurn) {
        CheckIfNeedingToRepopulateGlobalEvents();

        GlobalEventTemplate selectedEvent = null;

        // choose from debug forced events first
        if (availableGlobalEventTemplates.Any(t => t.debugForceEvent) && EnvironmentUtility.environment == EnvironmentUtility.Environment.Dev) {
            selectedEvent = availableGlobalEventTemplates.First(t => t.debugForceEvent);
            availableGlobalEventTemplates.Remove(selectedEvent);
        } else {
            selectedEvent = SelectGlobalEventTemplate(currentTurn);
        }

        GlobalEvent newEvent = GlobalEventManager.GenerateGlobalEventFromTemplate(selectedEvent, currentTurn, globalEventTemplates.IndexOf(selectedEvent), OngoingEvents);
        OngoingEvents.Add(newEvent);

        if (currentTurn == 1 && GetPhoneEvents().Count == 1 && EnvironmentUtility.environment != EnvironmentUtility.Environment.Dev) {
            // create a price tag for the first card to shut this pesky kid up
            CardColour colourNeeded = newEvent.cardColoursAffected[0];
            int tagsToCreate = 3;
            MarketplaceManager marketplaceManager = ManagerUtility.GetManager<MarketplaceManager>();
            List<MarketplaceShop> shopsToRenderThisTurn = ManagerUtility.GetManager<LaptopUIManager>().ShopsToRenderThisTurn;

            // Counts listings that belong to a shop rendered this turn and hold a card of the
            // required colour. It keeps generating listings in the first plain shop until the
            // count reaches 3. This relies on each generated listing being added to listedAds with
            // that colour.
            while (marketplaceManager.listedAds.Count(a => shopsToRenderThisTurn.Count(s => s.GetId() == a.shopId) > 0 && a.card != null && a.card.card.colour == colourNeeded) < tagsToCreate) {
                // create a listing for the first available non-special shop
                MarketplaceShop normalShop = shopsToRenderThisTurn.First(s => !s.decorationShop && s.chanceOfBooster == 0 && s.cardRange == MarketplaceShop.CardRange.All);
                marketplaceManager.GenerateListingForShop(normalShop, marketplaceManager.listedAds, currentTurn, colourNeeded);
            }
        }
    }

    /// <summary>
    /// The first visible event of a run resets the pool and takes the first non-negative template
    /// that selects colours. Next, the first selection after trending unlocks (outside Dev) is a
    /// trending template. After that it draws at random from the filtered pool.
    /// </summary>
    private GlobalEventTemplate SelectGlobalEventTemplate(int currentTurn) {
        if (currentTurn == 1 && GetPhoneEvents().Count == 0) {
            availableGlobalEventTemplates = new List<GlobalEventTemplate>(globalEventTemplates);

            GlobalEventTemplate template = globalEventTemplates.First(e => e.nColoursToSelect > 0 && !e.IsNegativeEvent());
            availableGlobalEventTemplates.Remove(template);

            return template;
        }

        //first global event with a trend almost guarenteed to be a Expansion Excavator event
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Dev &&
            ManagerUtility.GetManager<TrendManager>().TrendingUnlocked &&
            !ManagerUtility.GetManager<TrendManager>().TrendingEventOccurred) {

            // The flag is set before returning, so this branch runs once per run unless the flag
            // is reset elsewhere.
            ManagerUtility.GetManager<TrendManager>().TrendingEventOccurred = true;
            GlobalEventTemplate template = globalEventTemplates.First(e => e.category == GlobalEventCategory.TrendingCards);

            if (availableGlobalEventTemplates.Contains(template)) {
                availableGlobalEventTemplates.Remove(template);
            }

            return template;
        }

        bool forcePositiveEvent = GetPhoneEvents().Count(e => e.IsNegativeEvent()) > minEventsBetweenNegativeEvent;
        List<GlobalEventTemplate> eventsToChooseFrom = new List<GlobalEventTemplate>(availableGlobalEventTemplates);

        // remove events that shouldnt appear etc
        eventsToChooseFrom = RemoveUnavailableEvents(forcePositiveEvent, eventsToChooseFrom);

        // no more events we can potentially create today, refill the pool
        if (eventsToChooseFrom == null || eventsToChooseFrom.Count < 2) {
            eventsToChooseFrom = new List<GlobalEventTemplate>(globalEventTemplates);
            availableGlobalEventTemplates = new List<GlobalEventTemplate>(globalEventTemplates);

            eventsToChooseFrom = RemoveUnavailableEvents(forcePositiveEvent, eventsToChooseFrom);
        }

        // select and remove
        GlobalEventTemplate selectedEvent = RandomUtility.PopRandomElementFromList(eventsToChooseFrom);
        // The chosen template has already been popped from the candidate copy. Removing it from
        // the pool keeps it from repeating until the next refill.
        availableGlobalEventTemplates.Remove(selectedEvent);

        if (selectedEvent.IsNegativeEvent()) {
            eventsSinceNegativeEvent = 0;
        }

        return selectedEvent;
    }

    /// <summary>
    /// Filters the candidates by unlocks, the negative-event cap, the ban-list size and templates
    /// already ongoing. RemoveAll changes the passed list in place, but FindAll makes a new list,
    /// so callers must use the return value.
    /// </summary>
    private List<GlobalEventTemplate> RemoveUnavailableEvents(bool forcePositiveEvent, List<GlobalEventTemplate> eventsToChooseFrom) {
        // remove events that cant appear
        RemoveLockedEventTypes(eventsToChooseFrom);

        if (forcePositiveEvent) {
            eventsToChooseFrom = eventsToChooseFrom.FindAll(a => !a.IsNegativeEvent());
        }

        // With 3 banned cards neither rule applies. At 2 or fewer only events that add cards
        // survive, and at 4 or more only events that unban survive.
        bool banlistFewerThanThreeCards = BanlistUtility.Banlist.Count <= 2;
        bool banlistMoreThanThreeCards = BanlistUtility.Banlist.Count >= 4;

        if (banlistFewerThanThreeCards) {
            // too few cards on the banlist, remove any that unban a card
            eventsToChooseFrom.RemoveAll(e => e.category == GlobalEventCategory.BanList && !e.CardsBeingAddedToBanList());
        }

        if (banlistMoreThanThreeCards) {
            // make sure we cant ban more cards if we already have a full banlist
            eventsToChooseFrom.RemoveAll(e => e.category == GlobalEventCategory.BanList && e.CardsBeingAddedToBanList());
        }

        // remove events that are redundant at the moment
        eventsToChooseFrom.RemoveAll(e => ongoingEvents.Any(oe => oe.templateIndex == e.templateIndex));

        return eventsToChooseFrom;
    }

    /// <summary>
    /// Changes the list in place. Trending and pro-tournament templates need their features
    /// unlocked, and domino templates are kept out before turn 20.
    /// </summary>
    private static void RemoveLockedEventTypes(List<GlobalEventTemplate> eventsToChooseFrom) {
        if (!ManagerUtility.GetManager<TrendManager>().TrendingUnlocked) {
            eventsToChooseFrom.RemoveAll(t => t.category == GlobalEventCategory.TrendingCards);
        }

        if (!ManagerUtility.GetManager<NewsManager>().TwitterTournamentEventsUnlocked) {
            eventsToChooseFrom.RemoveAll(t => t.category == GlobalEventCategory.ProTournament);
        }

        if (ManagerUtility.GetManager<GameTurnManager>().CurrentTurn < 20) {
            eventsToChooseFrom.RemoveAll(t => t.category == GlobalEventCategory.DominoEvent);
        }
    }

    /// <summary>
    /// Refills the pool with every template when it is missing or empty, such as before the first
    /// event or after all templates have been used.
    /// </summary>
    private void CheckIfNeedingToRepopulateGlobalEvents() {
        if (availableGlobalEventTemplates == null || availableGlobalEventTemplates.Count == 0) {
            availableGlobalEventTemplates = new List<GlobalEventTemplate>(globalEventTemplates);
        }
    }

    /// <summary>
    /// Adds one to every ongoing event's turnNumber, so each falls due one turn later than before.
    /// Past events are left unchanged.
    /// </summary>
    public void FudgeEventsForTimeSkip() {
        foreach (GlobalEvent ongoingEvent in OngoingEvents) {
            ongoingEvent.turnNumber += 1;
        }
    }
}
