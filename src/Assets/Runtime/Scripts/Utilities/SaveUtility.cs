/*
 * Stores up to three game save slots in one binary file in Unity's persistent data folder. Saving
 * reads the whole file back first. It then copies a few flags from SceneCommunicatorUtility onto
 * the container and the slot, puts the slot at its own index and rewrites the file. Loading
 * deserializes through SaveTypesBinder. When the file is missing, unreadable or rejected, the
 * result is null, which SaveGame and SaveExists treat as having no saves. The nested classes are
 * plain serializable snapshots of game objects, and LoadCard turns a saved card back into a live
 * one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

public class SaveUtility
{
    /// <summary>
    /// Reads the existing container so that the other slots and the shared unlock flag are kept. A
    /// missing or unreadable file starts a fresh container with three empty slots.
    /// </summary>
    public static void SaveGame(SaveData data)
    {
        AllSaves allSavesData = GetSavedData();

        if (allSavesData == null || allSavesData.saveSlots == null)
        {
            allSavesData = new AllSaves();
        }

        // The unlock flag lives on the container and is shared by every slot, while the enabled
        // flag is stored per slot.
        allSavesData.kingOfGamesUnlocked = SceneCommunicatorUtility.kingOfGamesUnlocked;
        data.kingOfGamesEnabled = SceneCommunicatorUtility.kingOfGamesEnabled;

        // Consumes the pending cutscene trigger once. It clears the trigger and records on this
        // slot that the failure was seen.
        if (SceneCommunicatorUtility.triggerIslandLossCutscene)
        {
            SceneCommunicatorUtility.triggerIslandLossCutscene = false;
            data.cgiFailureSeen = true;
        }

        // Removing and then inserting at the same index replaces the slot in place and keeps the
        // list length unchanged. For example, index 1 in [A, B, C] gives [A, data, C]. The index
        // must lie between 0 and Count - 1, which is 0 to 2 for a fresh container, or RemoveAt
        // throws.
        allSavesData.saveSlots.RemoveAt(data.saveSlotIndex);
        allSavesData.saveSlots.Insert(data.saveSlotIndex, data);

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = null;

        try
        {
            // FileMode.Create truncates any existing file, so the whole container is rewritten on
            // each save.
            file = new FileStream(GetFilePath(), FileMode.Create);
            bf.Serialize(file, allSavesData);
        }
        catch { }
        finally
        {
            // Closing in finally releases the file handle even when Serialize throws.
            if (file != null)
            {
                file.Close();
            }
        }
    }

    /// <summary>
    /// Returns null when the file is missing or unreadable, when the binder rejects a type, or when
    /// the file holds something other than AllSaves.
    /// </summary>
    public static AllSaves GetSavedData()
    {
        FileStream file = null;
        AllSaves data = null;

        try
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new SaveTypesBinder() };
            file = new FileStream(GetFilePath(), FileMode.Open);
            data = bf.Deserialize(file) as AllSaves;
        }
        catch { }
        finally
        {
            if (file != null)
            {
                file.Close();
            }
        }

        return data;
    }

    /// <summary>
    /// A file whose three slots are all null counts as no save. A true result needs the file to
    /// deserialize with at least one non-null slot.
    /// </summary>
    public static bool SaveExists()
    {
        if (File.Exists(GetFilePath()))
        {
            AllSaves sd = GetSavedData();
            if (sd == null || sd.saveSlots == null)
                return false;
            return sd.saveSlots.Any(s => s != null);
        }
        return false;
    }

    static string GetFilePath()
    {
        return UnityEngine.Application.persistentDataPath + "/save.game";
    }

    [System.Serializable]
    public class AllSaves
    {
        public List<SaveData> saveSlots;
        public bool kingOfGamesUnlocked;

        /// <summary>
        /// Null marks an empty slot, so a new container holds exactly three slots with nothing in
        /// them.
        /// </summary>
        public AllSaves()
        {
            saveSlots = new List<SaveData>();
            for (int i = 0; i < 3; i++)
            {
                saveSlots.Add(null);
            }
        }
    }

    [System.Serializable]
    public class SaveData
    {
        public int saveSlotIndex;

        public string reputationBracket = "old save issue";

        public bool tagsUnlocked;
        public bool binderUnlocked;
        public bool twitterUnlocked;
        public bool twitterTournamentEventsUnlocked;
        public bool setReleasesUnlocked;
        public bool boosterDraftUnlocked;
        public bool clearanceSaleUnlocked;
        public bool calendarUnlocked;
        public bool tournamentsUnlocked;
        public bool trendingUnlocked;
        public bool collectionUnlocked;
        public bool decorationsUnlocked;
        public bool requestsUnlocked;
        public bool magazineUnlocked;
        public bool allCardsCollected;
        public bool bargainBinUnlocked;
        public bool showMagazineStack;
        public bool boosterDraftOccurred; //occurred (after unlocked)
        public bool trendingEventOccurred; //occurred (after unlocked)
        public int gameTurn;

        public float balance;
        public int reputation;

        public SavedPhysicalCard[] ownedCards;
        public SavedPhysicalCard[] binderCards;
        public SavedPhysicalCard[] favouriteCards;

        public Types.MarketplaceListing[] marketplaceListings;

        public Types.AttributeBounty[] requests;

        public Types.MailItem[] incomingMail;
        public Types.MailItem[] recievedMail;

        /// <summary>
        /// This dictionary passes the binder because its type is in System.Collections.Generic and
        /// both of its type arguments, string and decimal, are allowed.
        /// </summary>
        public Dictionary<string, decimal> cardPrices;

        public int[] releasedSetIds;
        /// <summary>
        /// The field initializer gives a slot built with the constructor a non-null island state.
        /// </summary>
        public CardGameIslandSavedState cardGameIslandSavedState = new CardGameIslandSavedState();

        public Types.Tournament upcomingTournament;
        public int upcomingBoosterDraftTurn;
        public Types.Set upcomingBoosterDraftSet;
        public int lastBoosterDraftSetId;
        public int upcomingClearanceSaleTurn;
        public int upcomingClearanceSaleNCards;

        public int nextSetReleaseIndex;

        public GoalManager.WeeklyGoalDto currentWeeklyGoal;

        public Types.CardPriceChangesDto cardPriceChanges;
        public Types.CardPriceEvent[] cardPriceEvents;

        public SavedDecoration[] ownedDecorations;
        public Types.Tag[] ownedTags;

        public SavedCardStand[] cardsOnStands;

        public bool birdInStore;

        public bool giuseppeServingOnWeekends;

        public SavedNpc[] savedNpcs;
        public Types.LegendaryCard[] legendaryCards;

        public int declanDayIndex;

        public int NTipsSeen;
        public int nNewsEventsSeen;
        public int nTradesCompleted;

        public Types.CardTrend[] currentTrends;
        public int[] currentBanlist;
        public int nextDayForRushHour;

        public bool generouslyFilledRequest;

        public int[] setOrder;

        public int beachSceneCount;
        public int daysSinceBeachScene;

        public RankingManager.TurnRank[] turnRanks;

        public bool kingOfGamesEnabled;

        public TaxManager.TaxPeriod currentTaxPeriod;

        public Types.LegendaryCardUnlock[] legendariesUsedToCompleteIsland;
        public Types.LegendaryCardUnlock[] legendariesBroughtToIsland;

        public string[] charactersEncounteredOnIsland;

        public bool cgiTutorialSeen;
        public bool cgiFailureSeen;

        public int currentPassingRankStreak;
        public int longestPassingRankStreak;

        public SaveData()
        {

        }
    }

    [System.Serializable]
    public class SavedPhysicalCard
    {
        public int cardId;
        public string serialNumber;
        public bool shiny;
        public bool mintCondition;
        public float purchasedAt;
        public int turnPurchased;
        public bool fromBooster;
        /// <summary>
        /// The constructor does not set this field, so a card built from a PhysicalCard keeps the
        /// -1 default.
        /// </summary>
        public int displayIndex = -1;

        public SavedPhysicalCard(Types.PhysicalCard card)
        {
            // Only the card's id is stored. LoadCard looks up the full card definition again
            // through CardLibraryManager.
            cardId = card.card.id;
            serialNumber = card.serialNumber;
            fromBooster = card.fromBooster;
            // Condition is reduced to Mint or not Mint. LoadCard restores every non-mint card as
            // Used.
            mintCondition = card.condition == Types.CardCondition.Mint;
            // The price is narrowed to float for storage. LoadCard converts it back to decimal and
            // passes it through MathUtilities.RoundToFiveCents.
            purchasedAt = (float)card.purchasedAt;
            shiny = card.shiny;
            turnPurchased = card.turnPurchased;
        }
    }

    [System.Serializable]
    public class SavedNpc
    {
        public int id;
        public int lastFlavourTextIndex;
        public int nHearts;
        public NPCUtility.CustomerType customerType;

        public SavedNpc()
        {

        }
    }

    [System.Serializable]
    public class SavedDecoration
    {
        /// <summary>
        /// A decoration built with the parameterless constructor keeps id -1 until it is set.
        /// </summary>
        public int id = -1;
        public string name;
        public int decorSpotIndex;
        public Types.DecorationCategory decorationCategory;

        public bool inRoom;

        public SavedDecoration()
        {

        }

        public SavedDecoration(Types.Decoration dec)
        {
            id = dec.Id;
            name = dec.name;
            decorSpotIndex = dec.CurrentSpotIndex;
            decorationCategory = dec.category;
            inRoom = dec.GetInRoom();
        }
    }

    [System.Serializable]
    public class SavedCardStand
    {
        public int standIndex;
        public SavedPhysicalCard card;
        public Types.Tag tag;

        public SavedCardStand()
        {

        }
    }

    [System.Serializable]
    public class CardGameIslandSavedState
    {
        public bool onCardGameIsland;

        public SavedPhysicalCard[] playerDeck;
        public SavedCardGameIslandNode[] islandNodes;
        public int playerAtNodeId;
        public int coins;
        public int warlockTokens;

        public Types.LegendaryCardUnlock legendary;
    }

    [System.Serializable]
    public class SavedCardGameIslandNode
    {
        public CardGameIsland.IslandNodeCollider.IslandNodeType nodeType;
        public int[] nextNodes;
        public bool startingNode;
        public int id;

        public bool mysteryNode;
        public bool firstBattle;
    }

    // A save file is read back only as the game's own types and the values and collections that hold them
    class SaveTypesBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Rebuilds the assembly-qualified name and resolves it. If no type resolves, or the
        /// resolved type is not allowed, it throws SerializationException, which the catch in
        /// GetSavedData turns into a null result.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsSaveType(type))
            {
                throw new System.Runtime.Serialization.SerializationException("Not a save type: " + typeName);
            }
            return type;
        }

        static bool IsSaveType(Type type)
        {
            // The check recurses into element types and generic arguments. For example,
            // List<SaveData> passes because its namespace is System.Collections.Generic and
            // SaveData is in the game assembly, and int[] passes because int is primitive.
            return type.Assembly == typeof(SaveUtility).Assembly || type.IsPrimitive || type == typeof(string) || type == typeof(decimal) ||
                   type.IsArray && IsSaveType(type.GetElementType()) ||
                   type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsSaveType);
        }
    }

    /// <summary>
    /// Builds a fresh card from the stored id, condition, rounded price, booster flag, shine and
    /// purchase turn.
    /// </summary>
    public static Types.PhysicalCard LoadCard(SavedPhysicalCard card)
    {
        var loaded = CardLibraryManager.GeneratePhysicalCard(
            CardLibraryManager.GetCardById(card.cardId),
            card.mintCondition ? Types.CardCondition.Mint : Types.CardCondition.Used,
            MathUtilities.RoundToFiveCents((decimal)card.purchasedAt),
            card.fromBooster,
            card.shiny,
            card.turnPurchased);

        // The saved serial number replaces whatever serial number the generated card was given.
        loaded.serialNumber = card.serialNumber;

        return loaded;
    }
}
