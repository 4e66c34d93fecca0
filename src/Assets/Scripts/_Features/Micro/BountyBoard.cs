/*
 * Manages customer requests ("bounties") that arrive by phone, are accepted onto a list, and are
 * either completed with a card or expire after a number of turns. Each turn, GetBountiesForTurn
 * counts down accepted time limits and works out how many new requests reputation allows. New
 * attribute bounties pick random attribute combinations, keep only combinations that enough
 * released cards can satisfy, and are priced from those cards. Completing a bounty pays the reward
 * and adjusts rank and reputation. The phone's ringing, sound and focus state follow whether
 * requests are waiting, and the notification circle always shows the accepted count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;
using KkUtilities;
using System;
using Random = UnityEngine.Random;

public class BountyBoard : MonoBehaviour
{

    #region Variable Declarations

    #region Accessible Bounty List Variables
    /// <summary>
    /// Accepted requests, counted down each turn by DecreaseBountyTimeLimits; ids must be unique
    /// because removal uses Single.
    /// </summary>
    public List<Types.AttributeBounty> acceptedAttributeBounties = new List<Types.AttributeBounty>();
    /// <summary>
    /// Generated requests waiting on the phone; AcceptNextBounty moves them to the accepted list
    /// from the end.
    /// </summary>
    public List<Types.AttributeBounty> phoneAttributeBounties = new List<Types.AttributeBounty>();
    
    public List<Types.Bounty> acceptedCardBounties = new List<Types.Bounty>();
    public List<Types.Bounty> phoneCardBounties = new List<Types.Bounty>();
    #endregion


    #region File Management
    public GameObject roomManagers;
    #endregion

    #region Physical Objects
    public GameObject phone;
    public GameObject phoneHandset;
    #endregion

    #region Notifications
    /// <summary>
    /// Set when a request is filled with a card priced more than 30 above its reward.
    /// </summary>
    public bool generouslyFilledRequest;
    #endregion

    #region Bounty Generation - Ids
    /// <summary>
    /// Highest attribute bounty id seen so far; each new bounty increments it, and AddBounty raises
    /// it to any larger incoming id so later ids stay above it.
    /// </summary>
    private int currentBountyId = 0;
    private int currentAttributeBountyId = 0;
    #endregion
    
    #region Bounty Generation - General
    public GameObject bountyNotiCircle;
    private List<Types.CardAbility> releasedAbilities;


    private int nBounties = 2;
    private int minTurnsForBounty = 3;
    private int maxTurnsForBounty = 5;
    /// <summary>
    /// Volume captured when the phone starts ringing, restored by TogglePhoneSound.
    /// </summary>
    private float defaultPhoneVolume;
    #endregion

    #region Attribute Parameters
    /// <summary>
    /// Power range for power attributes; GenerateAttributeBounties sets the minimum to 2 and the
    /// maximum to the strongest released card's power.
    /// </summary>
    private int attributeMinPower = int.MaxValue;
    private int attributeMaxPower = int.MinValue;
    /// <summary>
    /// Grows across calls and never shrinks; the Contains check keeps each colour once.
    /// </summary>
    private List<Types.CardColour> releasedColours = new List<Types.CardColour>();
    #endregion

    #region Bounty Fulfillment
    /// <summary>
    /// Used only when no released card fits a bounty, scaled by the reward factor and a random
    /// multiplier.
    /// </summary>
    private decimal attributeBountyBaseReward = 4.0m;
    private float requestRewardLowerBound;
    private float requestRewardUpperBound;
    /// <summary>
    /// Despite its name, this is the fraction of the median card price used as the minimum reward.
    /// </summary>
    private float requestMaximumPriceProportion;
    #endregion

    #region Misc Flags
    public bool phoneRinging;
    #endregion
    
    #region Misc Variables
    /// <summary>
    /// A card priced at or below this fraction of the reward costs reputation instead of earning
    /// it.
    /// </summary>
    private float requestPunishmentValueProportion;
    private int requestPunishmentRepAmount;
    private float requestRewardRepPerDollar;
    #endregion

    #region Misc Objects
    private OwnedCardsUIManager ownedCardsUIManager;
    private InventoryManager inventoryManager;
    private AudioManager audioManager;
    #endregion
    
    #endregion

    #region Unity Functions
    

    /// <summary>
    /// Both managers sit on the parent object and are cached before any Start runs.
    /// </summary>
    private void Awake()
    {
        ownedCardsUIManager = transform.parent.GetComponent<OwnedCardsUIManager>();
        inventoryManager = transform.parent.GetComponent<InventoryManager>();
    }

    /// <summary>
    /// Reads balance values once; reward and reputation maths below depend on these having been
    /// loaded.
    /// </summary>
    private void Start()
    {
        requestRewardLowerBound = BalanceUtility.GetFloatValue("requestRewardLowerBound");
        requestRewardUpperBound = BalanceUtility.GetFloatValue("requestRewardUpperBound");
        requestMaximumPriceProportion = BalanceUtility.GetFloatValue("MaxRequestPriceProportion");
        requestPunishmentValueProportion = BalanceUtility.GetFloatValue("requestPunishmentValueProportion");
        requestPunishmentRepAmount = BalanceUtility.GetIntegerValue("requestPunishmentRepAmount");
        requestRewardRepPerDollar = BalanceUtility.GetFloatValue("requestRewardRepPerDollar");
        
        bountyNotiCircle.GetComponent<NotificationCircle>()
            .SetNumber(acceptedCardBounties.Count+acceptedAttributeBounties.Count);

        // In debug builds with debug bounties on, requests are seeded one timer tick after start.
        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug && debugBounties)
        {
            TimerUtility.AddTimer(1, () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    GenerateNewStandardPhoneBounty();
                }
            });
        }
    }

    #endregion
    
    #region Function Definitions
    /// <summary>
    /// Waiting phone requests are dropped at day end, while accepted ones carry over.
    /// </summary>
    public void EndDay()
    {
        TogglePhoneNotification(false);
        phoneAttributeBounties = new List<Types.AttributeBounty>();
        phoneCardBounties = new List<Types.Bounty>();
    }

    /// <summary>
    /// Switches the phone between ringing and idle, updating focus, UI notification, hover and
    /// handset animation together.
    /// </summary>
    public void TogglePhoneNotification(bool toToggle)
    {

        // The audio manager and the handset's AudioSource are set up on the first call only, so
        // later calls reuse the same source.
        if (audioManager == null)
        {
            audioManager = ManagerUtility.GetManager<AudioManager>();
            phoneHandset.AddComponent<AudioSource>();
        }

        ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(toToggle, RoomFocusManager.FocussableObjectType.Phone);

        ManagerUtility.GetManager<UIStateManager>().ToggleNotificationForState(UIStateManager.UIStateType.PhoneState, toToggle);
        phone.GetComponent<FocusOnMouseHover>().SetInactive(!toToggle);

        phoneRinging = toToggle;
        
        if (toToggle)
        {

            phoneHandset.GetComponent<AmbientRotation>().StartForwardRotation();
            audioManager.PlaySound("PhoneRing", phoneHandset.GetComponent<AudioSource>());
            // Volume is captured after the ring starts so TogglePhoneSound can restore it after
            // muting.
            defaultPhoneVolume = phoneHandset.GetComponent<AudioSource>().volume;
        }

        else
        {
            phoneHandset.GetComponent<AudioSource>().Stop();
            phoneHandset.GetComponent<AmbientRotation>().StopRotation();
            phoneHandset.GetComponent<AmbientRotation>().ResetToDefault();
        }
    }

    /// <summary>
    /// Does nothing until TogglePhoneNotification has run once, since only then does the handset
    /// have an AudioSource.
    /// </summary>
    public void TogglePhoneSound(bool toggle)
    {
        if(audioManager == null)
            return;

        phoneHandset.GetComponent<AudioSource>().volume = toggle ? defaultPhoneVolume : 0;
    }

    /// <summary>
    /// Returns the number of new bounties for this turn
    /// Also handles decreasing the timelimits on the acceptedBounties
    /// </summary>
    public int GetBountiesForTurn()
    {
        // Debug builds return two requests early, so time limits are not counted down there.
        if(EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug)
            return 2;

        DecreaseBountyTimeLimits();

        int nBounties = 0;
        if (requestsUnlocked)
        {
            nBounties = GetNBountiesForDay();
        }
        
        return nBounties;
    }

    /// <summary>
    /// A limit of 1 reaches 0 on this pass and the bounty is removed.
    /// </summary>
    private void DecreaseBountyTimeLimits()
    {
        // Ids are collected first because removing from a list while iterating it with foreach
        // would throw.
        var toRemove = new List<int>();
        foreach(Types.Bounty bounty in acceptedCardBounties)
        {
            bounty.turnsUntilLimit--;
            if (bounty.turnsUntilLimit == 0)
            {
                toRemove.Add(bounty.bountyId);
            }
        }
        foreach(int id in toRemove)
        {
            RemoveBounty(id);
        }

        var attributeRemove = new List<int>();
        foreach (Types.AttributeBounty attributeBounty in acceptedAttributeBounties)
        {
            attributeBounty.timeLimit--;
            if (attributeBounty.timeLimit == 0)
            {
                attributeRemove.Add(attributeBounty.bountyId);
            }
        }

        foreach (int id in attributeRemove)
        {
            RemoveAttributeBounty(id);
        }
    }

    public List<Types.AttributeBounty> GetAttributeBounties()
    {
        return acceptedAttributeBounties;
    }

    public List<Types.Bounty> GetAcceptedCardBounties()
    {
        return acceptedCardBounties;
    }

    public int GetAcceptedBountyCount()
    {
        return acceptedCardBounties.Count + acceptedAttributeBounties.Count;
    }

    public int GetPhoneBountiesCount()
    {
        return phoneCardBounties.Count + phoneAttributeBounties.Count;
    }

    /// <summary>
    /// Takes the most recently generated phone request; the list must not be empty, or the index is
    /// out of range.
    /// </summary>
    public Types.AttributeBounty AcceptNextBounty()
    {
        Types.AttributeBounty bounty = phoneAttributeBounties[phoneAttributeBounties.Count - 1];
        AddBounty(bounty);
        phoneAttributeBounties.RemoveAt(phoneAttributeBounties.Count - 1);
        return bounty;
    }

    /// <summary>
    /// Adds to the accepted list, shows the count, pulses the notification and resets the turn
    /// manager's notification timer.
    /// </summary>
    public void AddBounty(Types.AttributeBounty bounty)
    {
        acceptedAttributeBounties.Add(bounty);
        bountyNotiCircle.SetActive(true);
        bountyNotiCircle.GetComponent<NotificationCircle>().SetNumber(acceptedCardBounties.Count + acceptedAttributeBounties.Count);

        TriggerBountyNotification();
        transform.parent.GetComponent<GameTurnManager>().ResetBountyNotificationTime();

        if (currentAttributeBountyId < bounty.bountyId)
        {
            currentAttributeBountyId = bounty.bountyId;
        }
    }

    /// <summary>
    /// Toggle notification on the accepted bounties
    /// </summary>
    public void TriggerBountyNotification()
    {
        bountyNotiCircle.GetComponent<NotificationCircle>().ToggleNotification(true);
    }

    /// <summary>
    /// Returns the number of bounties waiting on the phone
    /// </summary>
    public int GetBountiesToAccept()
    {
        return phoneAttributeBounties.Count + phoneCardBounties.Count;
    }


    /// <summary>
    /// Remove the bounty from the the notice board
    /// Award the shop with money
    /// Reward the player
    /// </summary>
    public void CompleteBounty(Types.AttributeBounty bounty, Types.PhysicalCard card)
    {
        LoggingUtility.WriteToLog("Attribute bounty completed with card " + card.card.name);
        RemoveAttributeBounty(bounty.bountyId);
        inventoryManager.AddBalance(bounty.reward);
        ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(bounty.reward, GoalManager.GoalType.SellCardForX);

        var rankingManager = ManagerUtility.GetManager<RankingManager>();
        
        // Ranking
        rankingManager.AddToRank(RankingManager.RankingMeasureType.RequestsFilled, 1m);

        // Reputation is based on the card's current market price against the reward, not on what
        // the player paid.
        decimal cardPrice = CardPriceManager.GetCardPrice(card);
        int repAmount = DetermineRepForFulfillingBounty(bounty, cardPrice);
        if(repAmount > 0)
            ManagerUtility.GetManager<ReputationManager>().AddReputation(repAmount);
        if (repAmount < 0)
            ManagerUtility.GetManager<ReputationManager>().SubtractReputation(-repAmount);
        
        // flag requests filled with a card worth far more than the reward

        if (cardPrice - bounty.reward > 30m)
        {
            generouslyFilledRequest = true;
        }

    }

    /// <summary>
    /// For example, with a punishment proportion of 0.5, a reward of 10 and a card priced 4, the
    /// ratio 0.4 returns the negative penalty. A card priced 30 with 0.5 rep per dollar gives
    /// floor(20 × 0.5) = 10, which is the cap. A card priced between the two thresholds but below
    /// the reward earns 0.
    /// </summary>
    public int DetermineRepForFulfillingBounty(Types.AttributeBounty bounty, decimal cardPrice)
    {
        if ((float)(cardPrice / bounty.reward) <= requestPunishmentValueProportion)
        {
            return -requestPunishmentRepAmount;
        }

        float priceMinusBounty = (float)(cardPrice - bounty.reward);
        if (priceMinusBounty >= 0)
        {
            int answer = Mathf.FloorToInt(priceMinusBounty * requestRewardRepPerDollar);
            float limit = 10;
            if (Mathf.Abs(answer) > limit)
            {
                answer = (int)limit * (int)Mathf.Sign(answer);
            }

            if (answer > 0)
                return answer;
        }
        return 0;
    }

    /// <summary>
    /// Remove the bounty
    /// </summary>
    public void RemoveAttributeBounty(int bountyId)
    {
        // Single requires exactly one accepted bounty with this id; none or duplicates make it
        // throw before the UI refreshes.
        acceptedAttributeBounties.Remove(acceptedAttributeBounties.Single(b => b.bountyId == bountyId));
        ManagerUtility.GetManager<AcceptedBountiesUiManager>().RenderBounties();
        bountyNotiCircle.GetComponent<NotificationCircle>().SetNumber(GetAcceptedBountyCount());
    }
    public void RemoveBounty(int bountyId)
    {
        acceptedCardBounties.Remove(acceptedCardBounties.Single(b => b.bountyId == bountyId));
        ManagerUtility.GetManager<AcceptedBountiesUiManager>().RenderBounties();
        bountyNotiCircle.GetComponent<NotificationCircle>().SetNumber(GetAcceptedBountyCount());
    }
    

    /// <summary>
    /// Even turns give one base request plus half the reputation bonus rounded down, and odd turns
    /// give none plus half rounded up. With bonusRequestsPerTwoDays = 3, even turns give 1 + 1 = 2
    /// and odd turns give 0 + 2 = 2, so 4 requests come per two days. The phone manager's
    /// reputation ping flag is set only when this turn includes bonus requests.
    /// </summary>
    private int GetNBountiesForDay()
    {

        ManagerUtility.GetManager<PhoneManager>().makeNextBountyPingReputation = false;
        bool evenDay = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn % 2 == 0;
        int min = evenDay ? 1 : 0;
        int addition
            = evenDay
                ? Mathf.FloorToInt(
                    ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().bonusRequestsPerTwoDays / 2f)
                : Mathf.CeilToInt(
                    ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().bonusRequestsPerTwoDays / 2f);
        
        if (addition > 0)
        {
            ManagerUtility.GetManager<PhoneManager>().makeNextBountyPingReputation = true;
        }
        
        min += addition;
        
        return min;
    }

    public void GenerateNewStandardPhoneBounty()
    {
        // A new request is made only while fewer than two bounties exist in total across the phone
        // and accepted lists.
        if (acceptedCardBounties.Count + phoneAttributeBounties.Count + phoneCardBounties.Count + acceptedAttributeBounties.Count < 2)
        {
            // One bounty with between one and three attributes, rung in straight away.
            GenerateAttributeBounties(1, 1, 3, 1);

            TogglePhoneNotification(true);
        }
    }

    /// <summary>
    /// Generates nBountiesToGenerate, each between with minAttribute and maxAttribute
    /// </summary>
    public void GenerateAttributeBounties(int nBountiesToGenerate, int minAttributes, int maxAttributes, decimal baseRewardFactor)
    {
        // Refreshes the pools that attribute selection draws from: released abilities, colours and
        // the power range.
        var releasedCards = CardLibraryManager.GetReleasedCards();
        var releasedPhysicalCards = new List<Types.PhysicalCard>();

        releasedAbilities = CardLibraryManager.GetReleasedAbilities();

        attributeMinPower = 2;
        attributeMaxPower = int.MinValue;

        foreach (var card in releasedCards)
        {
            if (card.power > attributeMaxPower)
            {
                attributeMaxPower = card.power;
            }
            if (!releasedColours.Contains(card.colour))
            {
                releasedColours.Add(card.colour);
            }
            
            // Each released card becomes a mint candidate copy, so condition requirements never
            // rule a card out during matching.
            releasedPhysicalCards.Add(new Types.PhysicalCard{card = card, condition = Types.CardCondition.Mint, shiny = true});
        }

        for (int i = 0; i < nBountiesToGenerate; i++)
        {
            // Each bounty is matched against the same candidate list built above.
            AddNewAttributeBountyToPhone(minAttributes, maxAttributes, 1, releasedPhysicalCards);
        }
    }

    /// <summary>
    /// Create a new attribute bounty and add it to the phone.
    /// </summary>
    private Types.AttributeBounty AddNewAttributeBountyToPhone(int minAttributes, int maxAttributes, decimal baseRewardFactor,
        List<Types.PhysicalCard> releasedPhysicalCards)
    {
        // Attributes for this bounty are drawn once; only their values are rerolled in the loop
        // below.
        int nAttributes = RandomUtility.Range(minAttributes, maxAttributes);

        currentAttributeBountyId++;

        var bounty = new Types.AttributeBounty(currentAttributeBountyId, minTurnsForBounty, maxTurnsForBounty);

        int target = 0;
        int iterations = 100;

        List<Types.PhysicalCard> acceptableCards = new List<Types.PhysicalCard>();

        int nChangeCardPriceEvents = ManagerUtility.GetManager<ChangeCardPriceManager>().GetPhoneEvents().Count;
        int minimumCards = 2;
        // Rerolls the attributes up to 100 times until at least two candidates qualify. If no
        // attempt succeeds, the last roll is kept, along with whatever candidates it matched.
        for (; target < iterations; target++)
        {
            AttemptToCreateAttributeBounty(bounty, nAttributes);

            acceptableCards = new List<Types.PhysicalCard>(releasedPhysicalCards);
            for (int i = acceptableCards.Count - 1; i > -1; i--)
            {
                // Candidates take on the bounty's shiny flag before the shiny test, so shiny is
                // not what rules them out.
                acceptableCards[i].shiny = bounty.shiny;

                if (!CheckIfCardIsLegitimate(acceptableCards[i], bounty))
                {
                    acceptableCards.RemoveAt(i);
                }
            }

            // When price change events are pending on the phone, candidates are filtered further
            // against them.
            if (nChangeCardPriceEvents > 0)
                acceptableCards = LatticeUtility.FilterCardsRelativeToGlobalEvents(acceptableCards);

            if (acceptableCards.Count >= minimumCards)
            {
                break;
                
            }
        }

        DetermineBountyReward(minAttributes, maxAttributes, baseRewardFactor, bounty, nAttributes, acceptableCards);

        phoneAttributeBounties.Add(bounty);

        return bounty;
    }


    /// <summary>
    /// Each requirement list is read only at index 0, and an empty list or a minPower of -1 means
    /// no requirement. Rarity and condition compare enum order, so higher values also pass.
    /// </summary>
    public static bool CheckIfCardIsLegitimate(Types.PhysicalCard card, Types.AttributeBounty bounty)
    {
        if (bounty.rarities.Count > 0 && card.card.rarity < bounty.rarities[0])
        {
            return false;
            
        }

        if (bounty.abilityIds.Count > 0 && card.card.ability.id != CardLibraryManager.GetAbilityById(bounty.abilityIds[0]).id)
        {
            return false;
        }

        if (bounty.colours.Count > 0 && card.card.colour != bounty.colours[0])
        {
            return false;
        }

        if (bounty.conditions.Count > 0 && card.condition < bounty.conditions[0])
        {
            return false;
        }

        if (bounty.minPower != -1 && card.card.power < bounty.minPower)
        {
            return false;
        }

        if (bounty.set != null && !CardLibraryManager.GetSetForCard(card.card).Equals(bounty.set))
        {
            return false;
        }

        if (bounty.shiny && !card.shiny)
        {
            return false;
        }

        return true;
    }


    private void DetermineBountyReward(int minAttributes, int maxAttributes, decimal baseRewardFactor, Types.AttributeBounty bounty, int nAttributes, List<Types.PhysicalCard> acceptableCards)
    {
        decimal reward = 0;

        // With no matching cards, the reward is 4 × factor × a random multiplier. For example, 4 ×
        // 1 × 1.0 with one attribute out of 1–3 gives 2.4. When the minimum and maximum attribute
        // counts are equal, both multipliers apply, for ×1.2.
        if (acceptableCards.Count < 1)
        {
            reward = attributeBountyBaseReward * baseRewardFactor;
            reward *= (decimal)(RandomUtility.Range(0.6f, 1.5f));

            if (nAttributes == minAttributes)
            {
                reward *= 0.6m;
            }
            if (nAttributes == maxAttributes)
            {
                reward *= 2m;
            }

        }
        else
        {
            decimal rewardSum = 0;
            foreach (Types.PhysicalCard pc in acceptableCards)
                rewardSum += CardPriceManager.GetCardPrice(pc.card.id, Types.CardCondition.Mint, bounty.shiny);
            
            // Otherwise the reward starts from the average mint price of the matching cards at the
            // bounty's shiny setting.
            reward = rewardSum / acceptableCards.Count;
            
            // With no condition requirement, the reward is set halfway between the poor condition
            // price and full price. For example, a modifier of 0.5 gives 0.75.
            if (bounty.conditions.Count == 0)
            {
                decimal discount = CardPriceManager.poorConditionPriceModifier + (1 - CardPriceManager.poorConditionPriceModifier) / 2;
                reward *= discount;
            }

            reward *= (decimal)(RandomUtility.Range(requestRewardLowerBound, requestRewardUpperBound));
        }

        // A floor of median card price × proportion applies after randomisation, so cheap or empty
        // matches still pay something. The result is rounded to five cents.
        var minimumReward = CardPriceManager.GetMedianCardPrice() * (decimal)requestMaximumPriceProportion;
        
        // Minimum reward manipulation
        if (reward < minimumReward)
            reward = minimumReward;

        bounty.reward = MathUtilities.RoundToFiveCents(reward);
    }

    /// <summary>
    /// Clears the requirements, then draws nAttributes distinct attributes without replacement from
    /// seven slots.
    /// </summary>
    private void AttemptToCreateAttributeBounty(Types.AttributeBounty bounty, int nAttributes)
    {
        bounty.abilityIds = new List<int>();
        bounty.colours = new List<Types.CardColour>();
        bounty.rarities = new List<Types.CardRarity>();
        bounty.conditions = new List<Types.CardCondition>();
        bounty.minPower = -1;
        
        bounty.shiny = false;
        
        List<int> availableAttributes = new List<int> { 0, 1, 2, 3, 4, 5, 6};

        for (int i = 0; i < nAttributes; i++)
        {
            int attribute = RandomUtility.PopRandomElementFromList(availableAttributes);
            switch (attribute)
            {
                case 0: //power
                    bounty.minPower = RandomUtility.Range(attributeMinPower, attributeMaxPower);
                    // The upper power bound is drawn above the chosen minimum.
                    bounty.maxPower = RandomUtility.Range(bounty.minPower+1, attributeMaxPower);

                    // Power and rarity exclude each other, whichever is drawn first.
                    availableAttributes.Remove(3); // Stop people making super high rarity bounties
                    
                    break;
                case 1: // colour
                    bounty.colours.Add(RandomUtility.SelectRandomElementFromList(releasedColours));
                    break;
                case 2: //ability

                     bounty.abilityIds.Add(RandomUtility.SelectRandomElementFromList(releasedAbilities).id);
                    break;
                case 3: //rarity
                    Types.CardRarity rarity = RandomUtility.RandomEnumValue<Types.CardRarity>();
                    // Common is raised to Uncommon, so a rarity requirement never asks for
                    // commons.
                    if (rarity == Types.CardRarity.Common) // add some balancing so they don't get folks to request commons
                        rarity = Types.CardRarity.Uncommon;
                    bounty.rarities.Add(rarity);
                    
                    availableAttributes.Remove(0); // Stop people making super high rarity bounties
                    
                    break;
                case 4: // condition
                    // A condition requirement is always Mint.
                    Types.CardCondition cardCondition = Types.CardCondition.Mint;
                    bounty.conditions.Add(cardCondition);
                    break;
                case 5: // set
                    bounty.set = RandomUtility.SelectRandomElementFromList(CardLibraryManager.GetReleasedSets());
                    break;
                case 6: // shiny
                    bounty.shiny = true;
                    
                    // If rarity is already unavailable, any rarity requirement is cleared and i is
                    // stepped back, so one more attribute is drawn in its place. Otherwise shiny
                    // simply blocks rarity from being drawn later.
                    if (!availableAttributes.Contains(3))
                    {
                        bounty.rarities = new List<Types.CardRarity>();
                        i--;

                    }
                    else
                    {
            
                        availableAttributes.Remove(3); // Stop people making super high rarity bounties

                    }
                    break;
                default:
                    // Only reachable if the slot list holds a value outside 0–6.
                    throw new Exception("bounty board failed to choose attribute correctly");
                
            }
        }
    }
    
    #endregion

    #region Functions - Miscelaneous

    /// <summary>
    /// Toggle the state of the bounty board for if bounties exist.
    /// </summary>
    public bool RequestsUnlocked
    {
        // Setting this also shows or hides the requests anchor, and GetBountiesForTurn only
        // produces new requests while it is true.
        get => requestsUnlocked;
        set
        {
            requestsUnlocked = value;
            requestsAnchor.SetActive(requestsUnlocked);
        }
    }

    public GameObject requestsAnchor;
    private bool requestsUnlocked = false;

    /// <summary>
    /// Read only in Start to enable the debug seeding.
    /// </summary>
    private bool debugBounties;

    #endregion
}
