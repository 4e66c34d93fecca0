/*
 * Declares the data types for a card-shop game, all nested inside one Types class: enums for
 * cards, customers, decorations, events and waypoints, plus plain classes that carry card, set,
 * listing, event and calendar data. Most of the classes only hold fields, many marked Serializable
 * so Unity and JSON tools can store them, and they get display text from LocalisationUtility by
 * looking up a stored key. The classes with real behaviour are the marketplace, store-listing and
 * tag pricing helpers and the customer movement types. In those, a CustomerInStore follows
 * WaypointPath lists that each Waypoint keeps for every destination it can reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Types 
{
	[Serializable]
	public enum CardColour
	{
		Green,
		Blue,
		Yellow,
		Purple,
		Black
	}

	[Serializable]
	public enum CardCondition
	{
		Used,
		Mint
	}

	[Serializable]
	public enum CardRarity
	{
		Common,
		Uncommon,
		Rare
	}

    public enum CustomerRoutine
    {
        Walking,
        ThinkingAboutBuying,
        WaitingToBeServed,
        WaitingAtTable,
        SetReleaseWaiting
    }

    public enum CustomerBehaviour
    {
        BuyCard,
        TalkToPlayer,
        LeaveStore,
        WalkAroundAtSetRelease,
    }

    [Serializable]
    public enum DecorationCategory
    {
        SmallDecoration,
        BigDecoration,
        FloorCovering,
        Floor,
        Wall,
        Poster,
        Curtain
    }

    [Serializable]
    public enum CurtainCategory
    {
        Double,
        SmallSingle,
        LargeSingle,
    }

    [Serializable]
    public enum GlobalEventCategory
    {
        TrendingCards,
        PriceChanges,
        ProTournament,
        BanList,
        ShopTournamentCreated,
        ShopTournamentFinished,
        DominoEvent
	}

	[Serializable]
	public enum LegendaryCardUnlock
	{
		GivenByPhantomMask,
		TalkToPostie,
		FillAllDecorationSlots,
		MakeLotsOfMoney,
		MakeLotsOfTradesAndHaveAValuableCard,
		GenerouslyFillARequest
	}

    [Serializable]
    public enum LetterCategory
    {
        None,
        DecorationAdoringFan,
        QueenLetter
    }

    [Serializable]
    public enum NewsAccountCategory
    {
        WarlockNewsNetwork,
        WarlockStreetJournal,
        YoungsterKevin,
        Cardbet,
        MarkRosethorne
    }

    [Serializable]
    public enum TagEffect
    {
        None,
        CustomerAttractor,
        AlwaysBuy,
        CustomerCreator,
    }

    [Serializable]
    public enum TagRarity
    {
        Common,
        Rare,
    }

    public enum TutorialState
	{
		Welcome,
		ReputationInfo,
		WarlockRules
	}

    [Serializable]
    public enum WaypointCategory
    {
        None,
        Checkout,
        TableWaiting,
        QueuePoint,
        EntryExit,
        DoorBell
    }

    public enum WaypointGoalType
    {
        BuyingCard,
        TakingCardToCheckout,
        TalkToPlayer,
        LeavingStore,
        WaitingAtTable,
        SetReleaseWalkaround,
    }

	public class ChangedCard
	{
		public PhysicalCard card;
		public GameObject instantiatedCard;
		public decimal oldPrice;
		public decimal newPrice;

		/// <summary>
		/// Uses a strict comparison, so an unchanged price counts as not positive: old 2.00 and new
		/// 2.00 returns false.
		/// </summary>
		public bool IsPositiveEvent()
		{
			return oldPrice < newPrice;
		}
	}

	[Serializable]
	public class Card
	{
		public int id;
		public string name;
		public string artistName = "TEMP";
		public int power;
		public string description;
		public CardRarity rarity;
		public CardColour colour;
		public CardAbility ability;
		public float artSize;
		public float artXPosition;
		public float artYPosition;

		/// <summary>
		/// Identity is the id alone, so two Card objects with different names or art but the same
		/// id count as equal.
		/// </summary>
		public bool Equals(Card otherCard)
		{
			return otherCard.id == id;
		}

		public string LocalisedName => LocalisationUtility.GetLocalisation(name);
		public string LocalisedDescription => LocalisationUtility.GetLocalisation(description);
		public string LocalisedArtistName => LocalisationUtility.GetLocalisation(artistName);
	}

	[Serializable]
	public class PhysicalCard
	{
		public Card card;
		public string serialNumber;
		public CardCondition condition;
		public decimal purchasedAt;
		public int turnPurchased;
		public bool fromBooster;
		public bool shiny;

		/// <summary>
		/// Compares serial numbers rather than card ids, so two copies of the same Card with
		/// different serials are different physical cards; a null argument gives false.
		/// </summary>
		public bool Equals(PhysicalCard other)
		{
			if (other == null) return false;
			return other.serialNumber == serialNumber;
		}

	}

	[Serializable]
	public class LegendaryCard
	{
		public string name;
		public bool unlocked;
		public LegendaryCardUnlock unlockCondition;
		private string localisedName;
		/// <summary>
		/// Looks up the localisation on every read rather than returning a stored value.
		/// </summary>
		public string LocalisedName => LocalisationUtility.GetLocalisation(name);

		public void Localise()
		{
			localisedName = LocalisationUtility.GetLocalisation(name);
		}
	}

	[Serializable]
	public class CardAbility
	{
		public int id;
		public string name;
		/// <summary>
		/// Starts at 0 unless the data sets it.
		/// </summary>
		public int counteredById = 0;
		public int counterableId;
		public string LocalisedName => LocalisationUtility.GetLocalisation(name);
	}

	[Serializable]
	public class DeckValue
	{
		public int power;
		public int cardCount;
		public List<Card> cards;
		public CardAbility majorityAbility;
		/// <summary>
		/// Keyed by colour, ability and ability respectively, so each entry tallies cards or power
		/// per kind for one deck.
		/// </summary>
		public Dictionary<CardColour, int> colourCounts;
		public Dictionary<CardAbility, int> abilityCounts;
		public Dictionary<CardAbility, int> abilityPowerTotals;
	}

	public class DeckBattleOutcome
	{
		public int winningDeck; //0 or 1 for p1 vs p2
		public int winningMargin; //absolute
	}

	[Serializable]
	public class SetJson
	{
		public int id;
		public string name;
		public string boosterImage;
		public List<int> cards;
		public string setBoosterColour;
		public string symbol = "";
	}

	[Serializable]
	public class SetDescription
	{
		public int id;
		public string description;
	}

	[Serializable]
	public class Set
	{
		public int id;
		public string name;
		public List<int> cards;
		public bool released;
		public string setBoosterColour;

		/// <summary>
		/// The boolean result of TryParseHtmlString is not checked, so the method returns whatever
		/// colour the parse writes to its out value.
		/// </summary>
		public Color GetSetBoosterColour()
		{
			ColorUtility.TryParseHtmlString(setBoosterColour, out Color colour);
			return colour;
		}

		/// <summary>
		/// Works in HSV: saturation drops by 0.10 and brightness rises by 0.2, keeping the hue. For
		/// example, s 0.5 and v 0.6 become s 0.4 and v 0.8, giving a paler, brighter version of the
		/// booster colour.
		/// </summary>
		public Color GetSetLighterColour()
		{
			Color.RGBToHSV(GetSetBoosterColour(), out var h, out var s, out var v);
			s = s - 0.10f;
			v = v + 0.2f;
			return Color.HSVToRGB(h, s, v);
		}

		public string LocalisedName => LocalisationUtility.GetLocalisation(name);

		/// <summary>
		/// Like Card, a set is identified by id only.
		/// </summary>
		public bool Equals(Set other)
		{
			return other.id == id;
		}
	}

	[Serializable]
	public class Booster
	{
		public Set set;
		public List<PhysicalCard> cards;

		/// <summary>
		/// Joins the localised set name directly with the localised "Booster" key, with no
		/// separator added here.
		/// </summary>
		public string GetLocalisedName()
		{
			return set.LocalisedName + LocalisationUtility.GetLocalisation("Booster", true);
		}
	}
	
	public class Bounty
	{
		public List<PhysicalCard> requiredCards;
		public int bountyId;
		public int maxTurnLimit;
		public int turnsUntilLimit;
		public decimal reward;
	}

	[Serializable]
	public class AttributeBounty
	{
		//hidden information to the player
		public int bountyId;
		public int minPower;
		public int maxPower;
		public List<CardRarity> rarities;
		public List<CardCondition> conditions;
		public List<int> abilityIds;
		public List<CardColour> colours;
		public bool shiny;
		public Set set;
		public int timeLimit;
		public decimal reward;
			
		/// <summary>
		/// The upper bound passed on is maxTurnsForBounty + 1, so arguments 3 and 5 call Range(3,
		/// 6). The reward and the card criteria are not set here and must be filled in afterwards.
		/// </summary>
		public AttributeBounty(int _bountyId, int minTurnsForBounty, int maxTurnsForBounty)
		{
			bountyId = _bountyId;
			timeLimit = RandomUtility.Range(minTurnsForBounty, maxTurnsForBounty + 1);
		}
	}

	[Serializable]
	public class MailItem
	{
		public List<MarketplaceListing> contents;
		public int maxTurnsToArrive;
		public int turnsToArrive;
		public bool fromCgi;
		/// <summary>
		/// Defaults to -1 when no handwritten letter id has been assigned.
		/// </summary>
		public int handwrittenLetterId = -1;
	}

	[Serializable]
	public class HandwrittenLetter
	{
		public LetterCategory letterCategory;
		public int turnToArrive;
		[TextArea]
		public string letterMessage;
		public string letterSigniature;

		public string localisedLetterMessage;

		public string localisedLetterSigniature;

		public List<BetterEventEntry> eventsAfterLetterClose;
		public bool arriveInMail;
		public bool arriveAtStartOfTurn = false;
		private int id;

		/// <summary>
		/// Gives outside code access to the private id field with no checks.
		/// </summary>
		public int Id { get { return id; } set { id = value; } }
		public List<UnityEngine.GameObject> toEnableForLetter;
		public bool showDefaultLetter = true;
	}

	[Serializable]
	public class MarketplaceListing
	{
		public string id;
		public Types.PhysicalCard card;
		public Types.Booster booster;
		public bool airlineTicket;
		public int shopId;
		public decimal price;
		public decimal marketPrice;
		public bool discount;
		public int turnCreated;
		public int turnsUntilExpiry;
		public bool seen;
		public bool legendaryCard;
		public LegendaryCardUnlock legendaryCardUnlockCondition;
		/// <summary>
		/// Defaults to a decoration with id -1, which IsDecorationAd reads as no decoration.
		/// </summary>
		public SaveUtility.SavedDecoration decoration = new SaveUtility.SavedDecoration() { id = -1 };

		/// <summary>
		/// Every new listing gets a fresh GUID string as its id, so two listings with identical
		/// contents still differ under Equals.
		/// </summary>
		public MarketplaceListing()
		{
			id = System.Guid.NewGuid().ToString();
		}

		public bool Equals(MarketplaceListing other)
		{
			return other.id == id;
		}

		/// <summary>
		/// Each ad test looks at a different field: a card with a non-empty name, a booster with a
		/// card list, a decoration whose id is not -1, or the airline flag. Nothing here stops more
		/// than one of them from being true.
		/// </summary>
		public bool IsCardAd() { return !string.IsNullOrEmpty(card?.card?.name); }
		public bool IsBoosterAd() { return booster?.cards != null; }
		public bool IsDecorationAd() { return decoration?.id != -1; }
		public bool IsAirlineAd() {  return airlineTicket; }
	}

	[Serializable]
	public class Decoration
	{
		public string name;
		public DecorationCategory category;
		public string description;
		public Sprite image;
		public Material curtainMaterial;
		public CurtainCategory curtainCategory;
		public Color wallColour;
		public Sprite wallTexture;
		public GameObject prefab;

		public bool defaultForCategory = false;

		public bool startWithDecoration = false;

		public bool queensLetter = false;

		public bool setPoster = false;

		private int currentSpotIndex;
		
		public bool declanOnly = false;
		public bool islandOnly;
		private bool inRoom;
		private bool owned;
		private int id;
		public int CurrentSpotIndex { get { return currentSpotIndex; } set { currentSpotIndex = value; } }
		private string localisedName;
		public bool islandTrophy;
		public bool islandFinalTrophy;

        /// <summary>
        /// The getter ignores the decoration's own name and returns the localised label for its
        /// category, so two wallpapers both read "Wallpaper". A category not in the switch gives an
        /// empty string.
        /// </summary>
        public string LocalisedName
        {
            get
            {	
				//note: if you add any new cat make sure to update the party invite page in postie tasks!!
				switch (category)
				{
					case DecorationCategory.SmallDecoration:
						return LocalisationUtility.GetLocalisation("Small Decoration");
					case DecorationCategory.BigDecoration:
						return LocalisationUtility.GetLocalisation("Big Decoration");
					case DecorationCategory.FloorCovering:
						return LocalisationUtility.GetLocalisation("Floor Covering");
					case DecorationCategory.Floor:
						return LocalisationUtility.GetLocalisation("Floor");
					case DecorationCategory.Wall:
						return LocalisationUtility.GetLocalisation("Wallpaper");
					case DecorationCategory.Poster:
						return LocalisationUtility.GetLocalisation("Wall Hanging");
					case DecorationCategory.Curtain:
						return LocalisationUtility.GetLocalisation("Curtain");
				}
				return "";
            }
			// Stores into a private field that the getter does not read.
			set
			{
				localisedName = value;
			}
		}

    	public int Id { get => id; set => id = value; }

		public bool GetOwned()
		{
			return owned;
		}
		public void SetOwned(bool toSet)
		{
			owned = toSet;
		}

		public bool GetInRoom()
		{
			return inRoom;
		}
		/// <summary>
		/// Taking a decoration out of the room also resets its spot index to -1, while putting it
		/// in keeps whatever index was set before.
		/// </summary>
		public void SetInRoom(bool toSet)
		{
			inRoom = toSet;
			if(!toSet)
				CurrentSpotIndex = -1;
		}

	}

	[Serializable]
	public class MarketplaceShop
	{
		public string name;

		public enum CardRange
		{
			All,
			Vintage,
			Latest
		}

		public string LocalisedName => LocalisationUtility.GetLocalisation(name);
		int id;
		public bool decorationShop;
		public bool airlineShop;
		public int minAds;
		public int maxAds;
		public float chanceOfMintCondition;
		public float chanceOfBooster;
		public float chanceOfShiny = 0.1f;
		public CardRange cardRange;
		public int minTimeToDeliver;
		public Sprite shopSprite;
		public Sprite shopHeaderSprite;
		public Color shopNameColour;
		public bool debugShop;

		public int GetId()
		{
			return id;
		}

		public void SetId(int toSet)
		{
			id = toSet;
		}

		/// <summary>
		/// Returns a fraction that grows by 0.03 for each listing past two and is capped at 0.08.
		/// Three listings give 0.03, four give 0.06, and five give 0.09, clamped to 0.08.
		/// Decoration shops and anything under three listings give 0.
		/// </summary>
		public float GetDiscount(int nListings)
		{
			//we are re-using market shop for the decoration shop! no disocunt!
			if (decorationShop)
				return 0;

			if (nListings < 3)
				return 0;
			return Mathf.Clamp((nListings - 2) * 0.03f, 0, 0.08f);
		}
	}

	public class CardStoreListing
	{
		public PhysicalCard card;
		public decimal price;
		Tag tag;
		
		/// <summary>
		/// The price is worked out again from the card's base price times the tag's priceModifier,
		/// then passed through RoundToFiveCents. For example, a base price of 2.00 with modifier
		/// 1.2 gives 2.40. The card must be set before this call, since its id, condition and shiny
		/// flag feed the lookup.
		/// </summary>
		public void SetTag(Tag input)
		{
			tag = input;
			price = MathUtilities.RoundToFiveCents(CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny) * (decimal)tag.priceModifier) ;
		}

		public Tag GetTag()
		{
			return tag;
		}

	}

	public class DeckTournamentStat
	{
		public DeckValue value;
		public int wins;
	}

	public class CardTournamentStat
	{
		public Card card;
		public int occurance;
	}

	[Serializable]
	public class GlobalEventTemplate
	{
		public GlobalEventCategory category;
		public NewsAccountCategory newsAccount;
		public int nRaritiesToSelect;
		public int nColoursToSelect;
		public int nAbilitiesToSelect;
		public int nSetsToSelect;
		public int nSpecificCardsToSelect;
		public Sprite newspaperImage;
		public float minPriceChange;
		public float maxPriceChange;
		public string eventText;
		public bool debugForceEvent;
		public int templateIndex;

		/// <summary>
		/// Treats price change values as multipliers, so a maximum under 1, such as 0.9, means
		/// prices can only fall.
		/// </summary>
		public bool IsNegativeEvent() => maxPriceChange < 1;
		
		/// <summary>
		/// Uses the same under-1 test, limited to ban-list events.
		/// </summary>
		public bool CardsBeingAddedToBanList() => category == GlobalEventCategory.BanList && maxPriceChange < 1;
	}

	[Serializable]
	public class NewsAccount
	{
		public NewsAccountCategory category;
        public Sprite accountImage;
        public string accountTitle;
        public string accountName;

        public string LocalisedTitle => LocalisationUtility.GetLocalisation(accountTitle);
        public string LocalisedName => LocalisationUtility.GetLocalisation(accountName);
    }

	[Serializable]
	public class EventPriceChange
	{
		public float amount;
		public Card card;
	}

	public class GlobalEvent
	{
		public GlobalEventCategory category;
		public NewsAccountCategory account;
		public List<CardRarity> cardRaritiesAffected = new List<CardRarity>();
		public List<CardColour> cardColoursAffected = new List<CardColour>();
		public List<CardAbility> cardAbilitiesAffected = new List<CardAbility>();
		public List<Card> specificCardsAffected = new List<Card>();
		public List<ProTournamentDeck> proTournamentDecks = new List<ProTournamentDeck>();
		public List<Set> setsAffected = new List<Set>();
		public Sprite image;
		public string eventText;
		public string historyText;
		public string calendarText;
		public int templateIndex;
		public int turnNumber;
		public List<EventPriceChange> priceChanges = new List<EventPriceChange>();
		public bool seen;

		/// <summary>
		/// Also true for an event due one turn ahead: at currentTurn 5, turnNumber 6 returns true
		/// and turnNumber 7 returns false.
		/// </summary>
		public bool IsOccurringToday(int currentTurn)
		{
			return turnNumber <= currentTurn + 1;
		}

		/// <summary>
		/// Checks only the first price change. Pro tournaments and trending events never count as
		/// negative, and a null or empty priceChanges list yields a null comparison, which is
		/// false.
		/// </summary>
		internal bool IsNegativeEvent() =>  
			category != GlobalEventCategory.ProTournament
			&& category != GlobalEventCategory.TrendingCards
			&& priceChanges?.FirstOrDefault()?.amount < 1;
	}	

	[Serializable]
	public class ProTournamentDeck
	{
		public CardAbility deckAbility;
		public bool bookiesPick;
		public bool winningDeck;
		public int power;

	}

	/// <summary>
	/// Array-based copy of GlobalEvent for saving. It has no image or seen flag and uses shortText
	/// and eventTemplateIndex where GlobalEvent has historyText and templateIndex.
	/// </summary>
	[Serializable]
	public class GlobalEventDto
	{
		public GlobalEventCategory category;
		public NewsAccountCategory account;
		public CardRarity[] cardRaritiesAffected;
		public CardColour[] cardColoursAffected;
		public CardAbility[] cardAbilitiesAffected;
		public Card[] specificCardsAffected;
		public ProTournamentDeck[] proTournamentDecks;
		public Set[] setsAffected;
		public string eventText;
		public string shortText;
		public string calendarText;
		public int eventTemplateIndex;
		public int turnNumber;
		public EventPriceChange[] priceChanges;
	}

	[Serializable]
	public class CardPriceChangesDto
	{
		public GlobalEventDto[] ongoingEvents;
		public GlobalEventDto[] pastEvents;
        public int[] availableEventIndices;
        public int eventsSinceNegativeEvent;
    }

	public class CustomerToVisit
	{
		public NPCUtility.NPC npc;
		public CustomerBehaviour behaviour;
		public CustomerDialogue.DialogueEventTemplate dialogueEvent;
		public CustomerDialogue.DialogueEventTemplate flavourEvent;
		public bool generatedByReputation;
	}


	[Serializable]
	public class BuyingCustomerDayOverride
	{
		//Band-aid solution for the data inconsistency between base turn and actual turn!
		public int turn;
		//0 - 1 representing the fraction of the day 
		public List<float> enteringTimes;
		public string description; //for debug
	}

	[Serializable]
	public class DaySpeedOverride
	{
		//Band-aid solution for the data inconsistency between base turn and actual turn!
		public int turn;
		public float daySpeedMultiplier;
		public string description; //for debug
	}

	public class CardArtTexture
	{
		public Texture2D texture;
		public float width;
		public float height;
	}
    
	public class ScriptedNpcToVisit
	{
		public NPCUtility.NPC npc;
		public float timeVisiting;
		public CustomerBehaviour behaviour;
		public CustomerDialogue.DialogueEventTemplate dialogueEvent;
		public CustomerDialogue.DialogueEventTemplate flavourEvent;
		public NpcScript script;
	}

    public class CustomerInStore
    {
        public NPCUtility.NPC npc;

        private GameObject model;

		/// <summary>
		/// Setting the model also caches its CustomerElements component, which SetGoal later uses,
		/// so the model has to be assigned before any goal is set.
		/// </summary>
		public GameObject Model
		{
			get { return model; }
			set { model = value;
				customerElements = model.GetComponent<CustomerElements>();
			}
		}

        public Waypoint nextWaypoint;
        public Waypoint currentWaypoint;
        public WaypointPath currentPath;

        private CustomerGoal goal;

        private CustomerElements customerElements;

        private CustomerRoutine routine;
        public CardStoreListing carryingCard;
        public float routineTimer;

        public float routineTimerMax;
		public CustomerDialogue.DialogueEventTemplate dialogueEvent;
		public CustomerDialogue.DialogueEventTemplate flavourEvent;
		public bool inQueue;
		public bool generatedByReputation;
        /// <summary>
        /// Switching back to Walking always turns slow speed off on the NPC; other routines leave
        /// the speed as it is.
        /// </summary>
        public CustomerRoutine Routine
        {
			get { return routine; }
			set { 
				routine = value;
				if (routine == CustomerRoutine.Walking)
					npc.ToggleSlowSpeed(false);
			}
		}

        /// <summary>
        /// Resets elapsed time to zero and sets a new duration; it must be called before
        /// CheckIfRoutineTimerFinished starts counting.
        /// </summary>
        public void SetNewRoutineTimer(float amount)
        {
            routineTimer = 0;
            routineTimerMax = amount;
        }

        /// <summary>
        /// Adds this frame's delta time on every call, so it has to be called once per frame to
        /// track real time. With a max of 2 it only returns true once the total passes 2 seconds.
        /// </summary>
        public bool CheckIfRoutineTimerFinished()
        {
            routineTimer += Time.deltaTime;
            if (routineTimer > routineTimerMax)
                return true;
			return false;
        }

        /// <summary>
        /// Replaces the goal, then takes the precomputed path from the current waypoint to the
        /// goal. currentWaypoint and its Paths must already be set, and First throws if no stored
        /// path ends at the goal. The next waypoint is then chosen from that path.
        /// </summary>
        public void SetGoal(Waypoint goalPosition, WaypointGoalType goalType)
		{
			goal = new CustomerGoal(goalType, goalPosition);
            currentPath = currentWaypoint.GetShortestPath(goal.GoalPosition);
			DetermineNextWaypoint();
			customerElements.SetDebugText($"GoalType: {goalType}\nGoalPos: {goalPosition.transform.gameObject.name}");
		}

		/// <summary>
		/// Finds the current waypoint in the path and moves nextWaypoint to the step after it. At
		/// the last step nextWaypoint stays unchanged; if the current waypoint is not in the path,
		/// the index is -1 and the first step is picked.
		/// </summary>
		public void DetermineNextWaypoint() 
		{
			var index = currentPath.steps.FindIndex(w => w == currentWaypoint);
			if (index < currentPath.steps.Count - 1) 
			{
				nextWaypoint = currentPath.steps[index + 1];
				//do not remove currentWaypoint from the path - we need it for SeenByCustomers functionality!
			}
		}

		/// <summary>
		/// Counts the steps left after the current waypoint (Count minus index minus 1) and returns
		/// true when that is n or fewer. With 5 steps and the current at index 1, three steps
		/// remain, so n = 3 gives true and n = 2 gives false.
		/// </summary>
		public bool IsNStepsFromGoal(int n)
		{
			var index = currentPath.steps.FindIndex(w => w == currentWaypoint);
			return currentPath.steps.Count < n + index + 2; //+2 because of current location and we count down from 0 in the list!
		}

		public CustomerGoal GetGoal()
		{
			return goal;
		}
	}

	public class CustomerGoal
    {
		public WaypointGoalType goalType;
        private Waypoint goalPosition;

        public Waypoint GoalPosition => goalPosition;

        public CustomerGoal(WaypointGoalType _goalType, Waypoint _goalPosition)
		{
			goalType = _goalType;
			goalPosition = _goalPosition;
		}
	}

	public class SetObject
	{
		public string name;

		public string LocalisedName => LocalisationUtility.GetLocalisation(name);
		public List<GameObject> rares;
		public List<GameObject> uncommons;
		public List<GameObject> commons;

		public SetSymbol setSymbol;

		/// <summary>
		/// Starts with empty rarity lists and an empty name, so callers can add to them right away
		/// without null checks.
		/// </summary>
		public SetObject()
		{
			rares = new List<GameObject>();
			uncommons = new List<GameObject>();
			commons = new List<GameObject>();
			name = "";
		}
	}

	public class SetSymbol
	{
		public string name;
		public Sprite image;
	}

	[Serializable]
	public class Waypoint
    {
        //for editing in the editor
        public Transform transform;
        public GameObject cardDisplay;
		public WaypointCategory category;
		public int queueOrder;
		public List<Transform> adjacentTransforms;

		public bool suitableForSetRelease = true; //used for pathfinding for set release crowd - nothing will walk too close to stand wando with the exception of table chairs

		//idle anims
		public bool idleForward;
		public bool idleLeft; //used to decide when an idle anim can be played

		//used by gameplay
		[NonSerialized]
		public List<Waypoint> adjacentWaypoints; //adjacent transforms, flip flopped into waypoints for gameplay

		/// <summary>
		/// Holds one path per reachable destination. It starts empty and is filled through the
		/// Paths property; Seen and GetShortestPath read it directly.
		/// </summary>
		private List<WaypointPath> paths; //every waypoint from this waypoint! 

		public List<WaypointPath> Paths { get => paths; set => paths = value; }

		/// <summary>
		/// True when the source waypoint has a stored path whose last step is this waypoint, judged
		/// by shared transform, meaning this point can be reached from the source.
		/// </summary>
		public bool Seen(Waypoint sourceWaypoint)
		{
			var shortestPath = false;
			foreach (WaypointPath wayPath in sourceWaypoint.paths)
			{
				if (wayPath.steps.Last().Equals(this))
				{
					shortestPath = true;
					break;
				}
			}
			
			return shortestPath;
		}

        /// <summary>
        /// Returns the first stored path ending at the other waypoint. LINQ First throws when there
        /// is no such path.
        /// </summary>
        public WaypointPath GetShortestPath(Waypoint other)
        {
            return paths.First(p => p.steps.Last().Equals(other));
        }

        /// <summary>
        /// Two waypoints are the same when they share a Transform, whatever their other settings.
        /// </summary>
        public bool Equals(Waypoint other) { return other.transform == transform; }

        
    }

    public class WaypointPath
    {
        public List<Waypoint> steps;

        /// <summary>
        /// The step list starts with the starting point, so a path's first entry is always where it
        /// begins.
        /// </summary>
        public WaypointPath(Waypoint startingPoint)
        {
            steps = new List<Waypoint> { startingPoint };
        }

		/// <summary>
		/// Leaves steps null; the caller must assign the list before the path is used.
		/// </summary>
		public WaypointPath()
		{
		}
	}

	[Serializable]
	public class CalendarDay
	{
		public int dayNumber;
		public List<CalendarDayEvent> dayEvents;
	}

	[Serializable]
	public class CalendarDayEvent
	{
		public CalendarDayEventType type;
		public bool seen;
		public string overrideTooltipText = "";
	}

	[Serializable]
	public enum CalendarDayEventType
	{
		Mail,
		Declan,
		SetRelease,
		Tournament,
		NewspaperEventPositive,
		BoosterDraft,
		ClearanceSale,
		NewspaperEventNegative,
		TaxDue,
		CgiAirlines
	}

	[Serializable]
	public class NpcScript
	{
		public int day;
		public float timeToVisit;
		public CustomerDialogue.DialogueEventTemplate dialogueEvent;
		public Yarn.Unity.DialogueCameraPositionState cameraPosition;
	}

	[Serializable]
	public class JsonCard
	{
		public int id;
		public string name;
		public string artistName;
		public int power;
		public int ability;
		public int rarity;
		public int colour;
		public string description;
		public string image;
		public float artSize;
		public float artXPosition;
		public float artYPosition;
	}

	[Serializable]
	public class Tag
	{
		public string name;

		public string LocalisedName => LocalisationUtility.GetLocalisation(name);

		public string discountText;

		public string descriptionText;
		public string LocalisedDescription => LocalisationUtility.GetLocalisation(descriptionText);

		public float priceModifier;
		public int reputationAmount;
		private int id;
		public TagEffect effect;
		public TagRarity rarity;
		public int numberOfCopiesInPack; 
		public float priceOfPack;
		public bool startingTag;

		/// <summary>
		/// Gives outside code access to the private id with no checks.
		/// </summary>
		public int Id { get { return id; } set { id = value; } }

		/// <summary>
		/// Builds a bold "&gt;" for positive reputation and "&lt;" otherwise, and wraps it in a
		/// colour tag from ToTextUtilities. Positive gives the positive colour and negative the
		/// negative colour, while zero gives an uncoloured bold "&lt;".
		/// </summary>
		public string GetReputationString()
		{
			var repString = (reputationAmount > 0) ? ">" : "<";
			repString = $"<b>{repString}";
			if (reputationAmount > 0)
				repString = $"<{ToTextUtilities.positiveColourHex}>{repString}";
			if (reputationAmount < 0)
				repString = $"<{ToTextUtilities.negativeColourHex}>{repString}";
			repString += "</b>";
			return repString;
		}

	}

	[Serializable]
	public class Tournament
	{
		public int turnNumber;
		public List<Set> legalSets;
	}

	[Serializable]
	public class CalendaryDayEventMapping
	{
		public CalendarDayEventType type;
		public Sprite sprite;
		public string tooltipText;
	}

	[Serializable]
	public class CardPriceEvent
	{
		public int cardId;
		public int eventTurn; //for ongoing, will be the number of days left
		public decimal priceAfterEvent;
		public decimal priceChangeAmount;
		//this has proved to be necessary, important for events that change the same card multiple times on the same day.
		public int
			changeEventOrder; //increments with each new change on the same day, so we can send in the correct order 
		public string eventDescription; //debug
		public bool highlightOnGraph;
		public bool trending; //to say if it is more prominent on the chart
	}

	public class ChartPoint
	{ 
		public Vector2 coordinates;
		/// <summary>
		/// Holds the price events that fall on this chart point, and purchasedAtPoint marks whether
		/// the card was bought there.
		/// </summary>
		public List<CardPriceEvent> priceEventsOnPoint;
		public bool purchasedAtPoint;

	}

	[Serializable]
	public class CardTrend
	{
		/// <summary>
		/// Pairs a card id with the last turn its trend lasts.
		/// </summary>
		public int CardId;
		public int FinalTurnForTrend;
	}
}
