/*
 * Tracks which legendary cards are unlocked and runs the sequence for claiming one.
 * SetupCardUnlockScreen spawns a card that slides to a rest point, and selecting it calls
 * UnlockCard, which flies the card off, marks the matching legendaryCards entry unlocked, grants
 * achievements and refreshes the room display. Initialize pairs each legendaryCards entry with the
 * roomLegendaries entry at the same index and hides them; UpdateLegendariesInShop and
 * CheckForNewlyUnlockedLegendaries run it on their first call. The spawned card is held in one
 * shared field, read by setup, UnlockCard and Update, so a second setup replaces the reference to
 * the first. Other methods schedule a letter, add a marketplace listing or report whether a
 * booster legendary can be claimed.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using KkUtilities;

public class LegendaryCardManager : MonoBehaviour
{
    /// <summary>
    /// This class reads and writes the list only through the LegendariesUsedToCompleteCgi property.
    /// </summary>
    private List<LegendaryCardUnlock> legendariesUsedToCompleteCgi = new();

    /// <summary>
    /// Pairs an unlock condition with its material and sprite. LegendaryCardUiComponent looks up
    /// the sprite with FirstOrDefault, so if a condition appears twice, the first mapping wins.
    /// </summary>
    [System.Serializable]
    public class LegendaryCardMaterialMapping
    {
        public LegendaryCardUnlock legendaryCardUnlock;
        public Material material;
        public Sprite sprite;
    }

    public AnimationCurve cardMoveUpCurve;
    public List<LegendaryCard> legendaryCards;

    public GameObject letterRecievalUI;

    public GameObject legendaryCardToClaimPrefab;
    public Transform legendaryCardClaimStartPosition;
    public Transform legendaryCardClaimRestPosition;
    public Transform legendaryCardClaimFlyOffPosition;
    public UnityEvent afterCardRecieval;
    public List<LegendaryCardMaterialMapping> legendaryCardMaterialMappings;

    public GameObject roomLegendaryParent;
    public List<WorldCardHandler> roomLegendaries;
    /// <summary>
    /// Keyed by LegendaryCard instance. It is null until Initialize runs, which is why the public
    /// methods that use it initialize first.
    /// </summary>
    private Dictionary<LegendaryCard, WorldCardHandler> legendaryRoomMapping;
    private ControllerManager controllerManager;
    private bool initialized = false;
    private int tradesCompleted;
    /// <summary>
    /// The card being claimed. SetupCardUnlockScreen sets it, Update and UnlockCard read it, and a
    /// timer destroys it after the fly-off. Unity's overloaded null check then reports it as null.
    /// </summary>
    private GameObject instantiatedCard;



    public int TradesCompleted
    {
        get { return this.tradesCompleted; }
        set { this.tradesCompleted = value; }
    }
    public List<LegendaryCardUnlock> LegendariesUsedToCompleteCgi
    {
        get { return this.legendariesUsedToCompleteCgi; }
        set { this.legendariesUsedToCompleteCgi = value; }
    }

    private void Awake() {
        controllerManager = ManagerUtility.GetManager<ControllerManager>();
    }

    /// <summary>
    /// While a controller is active and a claim card exists, focus is forced onto the card's
    /// collider every frame so that directional input can select it.
    /// </summary>
    private void Update() {
        if (controllerManager.controllerActive && instantiatedCard != null) {
            controllerManager.SetFocusForDirectionalEvents(instantiatedCard.GetComponent<WorldCollider>());
        }
    }

    /// <summary>
    /// Only unlocked cards are touched here: their room slot, shiny layer and the shared parent are
    /// switched on. Locked cards keep the hidden state Initialize gave them.
    /// </summary>
    public void UpdateLegendariesInShop()
    {
        if (!initialized)
        {
            Initialize();
        }
        foreach (LegendaryCard card in legendaryCards)
        {
            if (card.unlocked)
            {
                legendaryRoomMapping[card].SetLegendaryCard(card.unlockCondition);
                legendaryRoomMapping[card].legendaryShinyLayer.SetActive(true);
                legendaryRoomMapping[card].gameObject.SetActive(true);
                roomLegendaryParent.SetActive(true);
            }
        }
    }

    /// <summary>
    /// endEvent is stored and later given to the fly-off translation in UnlockCard, so it fires
    /// only once the card has left the screen. The prefab must carry at least two BasicTranslation
    /// components: index 1 slides from start to rest, and index 0 is the fly-off. The card is
    /// parented under the start position's parent so that all three local positions share one
    /// frame.
    /// </summary>
    public void SetupCardUnlockScreen(LegendaryCardUnlock unlockCondition, UnityEvent endEvent)
    {
        afterCardRecieval = endEvent;
        instantiatedCard = Instantiate(legendaryCardToClaimPrefab);
        instantiatedCard.GetComponent<WorldCardHandler>().SetLegendaryCard(unlockCondition);
        instantiatedCard.GetComponent<WorldCardHandler>().EnableLegendaryParticles();
        instantiatedCard.transform.parent = legendaryCardClaimStartPosition.transform.parent;
        instantiatedCard.transform.localPosition = legendaryCardClaimStartPosition.transform.localPosition;
        // Selecting the card calls UnlockCard with the same condition. This replaces any select
        // event the prefab had.
        UnityEvent r = new UnityEvent();
        r.AddListener(() => UnlockCard(unlockCondition));
        instantiatedCard.GetComponent<WorldCollider>().selectEvent = r;
        instantiatedCard.GetComponents<BasicTranslation>()[1].SetFinalPosition(legendaryCardClaimRestPosition.localPosition);
        instantiatedCard.GetComponents<BasicTranslation>()[1].StartForwardAnimation();
    }

    public void UnlockCard(LegendaryCardUnlock unlockCondition)
    {
        // The rest slide is stopped first so that it can't fight the fly-off translation started
        // next.
        instantiatedCard.GetComponents<BasicTranslation>()[1].StopAnimation();
        BasicTranslation basicTranslation = instantiatedCard.GetComponents<BasicTranslation>()[0];
        basicTranslation.SetFinalPosition(legendaryCardClaimFlyOffPosition.localPosition);
        basicTranslation.onTranslationFinished = afterCardRecieval;
        basicTranslation.StartForwardAnimation();

        // Destruction waits for the fly-off curve's last key time plus half a second. For example,
        // a curve ending at 1.2 destroys the card after 1.7 seconds.
        TimerUtility.AddTimer(basicTranslation.curve.keys.Last().time + 0.5f, () => {
            Destroy(instantiatedCard);
        });

        // Requires legendaryCards to hold an entry for this condition, because Find's result is
        // used directly.
        legendaryCards.Find((l) => l.unlockCondition == unlockCondition).unlocked = true;
        // The TalkToPostie legendary is not reported to the beach scene as a gained legendary.
        if (unlockCondition != LegendaryCardUnlock.TalkToPostie)
        {
            ManagerUtility.GetManager<BeachSceneManager>().GainedLegendary();
        }

        // LegendaryFairness is the fallback for any condition not listed in the switch.
        AchievementUtility.AchievementCondition achievementCondition = AchievementUtility.AchievementCondition.LegendaryFairness;
        switch (unlockCondition)
        {
            case LegendaryCardUnlock.GivenByPhantomMask:
                achievementCondition = AchievementUtility.AchievementCondition.LegendaryKnowledge;
                break;
            case LegendaryCardUnlock.TalkToPostie:
                achievementCondition = AchievementUtility.AchievementCondition.LegendaryFriendship;
                break;
            case LegendaryCardUnlock.FillAllDecorationSlots:
                achievementCondition = AchievementUtility.AchievementCondition.LegendaryVanity;
                break;
            case LegendaryCardUnlock.MakeLotsOfMoney:
                achievementCondition = AchievementUtility.AchievementCondition.LegendaryHunger;
                break;
            case LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard:
                achievementCondition = AchievementUtility.AchievementCondition.LegendaryFairness;
                break;
            case LegendaryCardUnlock.GenerouslyFillARequest:
                achievementCondition = AchievementUtility.AchievementCondition.LegendaryKarma;
                break;
            default:
                break;
        }

        AchievementUtility.CompleteAchievement(achievementCondition);

        // All is checked after the flag above is set, so claiming the last locked card also grants
        // AllLegendaries.
        if (legendaryCards.All((l) => { return l.unlocked; }))
        {
            AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.AllLegendaries);
        }

        // Refreshes the room so that the newly unlocked card appears there.
        UpdateLegendariesInShop();
    }

    /// <summary>
    /// Only the FillAllDecorationSlots condition does anything here. Once every decoration slot is
    /// filled and that legendary is still locked, the DecorationAdoringFan letter is scheduled for
    /// the next turn, but only if its turnToArrive is negative. For example, a check on turn 12
    /// sets it to 13. Later checks leave an already scheduled letter alone.
    /// </summary>
    public void CheckForNewlyUnlockedLegendaries()
    {
        if (!initialized)
        {
            Initialize();
        }
        foreach (LegendaryCard card in legendaryCards)
        {
            if (!card.unlocked)
            {
                LegendaryCardUnlock legendaryCardUnlock = card.unlockCondition;
                switch (legendaryCardUnlock)
                {
                    //Have a necessary letter be given the turn after all decoration slots have been filled
                    case LegendaryCardUnlock.FillAllDecorationSlots:
                        if (ManagerUtility.GetManager<DecorationManager>().AllSlotsFilled())
                        {
                            HandwrittenLetter letter = ManagerUtility.GetManager<LetterManager>().handwrittenLetters.FirstOrDefault((l) => l.letterCategory == LetterCategory.DecorationAdoringFan);
                            if (letter.turnToArrive < 0)
                            {
                                letter.turnToArrive = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn + 1;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Adds a money legendary listing to the batch when the balance is at least 500, the
    /// MakeLotsOfMoney card is still locked and no legendary listing is already in the batch. The
    /// new listing takes the place of the first ad from the vintage shop. For example, a balance of
    /// 499.99 adds nothing, while 500 swaps one vintage ad for a listing priced at 500.
    /// </summary>
    public void CheckForLegendaryInMarketplace(List<MarketplaceListing> adsToRelease)
    {
        decimal legendaryPrice = 500;
        if (ManagerUtility.GetManager<InventoryManager>().GetBalance() >= legendaryPrice)
        {
            LegendaryCard moneyLegendary = legendaryCards.FirstOrDefault((l) => l.unlockCondition == LegendaryCardUnlock.MakeLotsOfMoney);
            if (!moneyLegendary.unlocked)
            {
                if (!adsToRelease.Any((i) => i.legendaryCard))
                {
                    MarketplaceShop vintageStore = ManagerUtility.GetManager<MarketplaceManager>().shops.FirstOrDefault((s) => s.cardRange == MarketplaceShop.CardRange.Vintage);
                    adsToRelease.Remove(adsToRelease.FirstOrDefault((a) => a.shopId == vintageStore.GetId()));
                    adsToRelease.Add(new MarketplaceListing
                    {
                        card = null,
                        booster = null,
                        discount = false,
                        marketPrice = legendaryPrice,
                        price = legendaryPrice,
                        seen = false,
                        shopId = vintageStore.GetId(),
                        legendaryCard = true,
                        legendaryCardUnlockCondition = LegendaryCardUnlock.MakeLotsOfMoney,
                        turnCreated = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn
                    });
                }
            }
        }
    }

    /// <summary>
    /// The flag is set first so that later calls skip this work. Because cards are paired by index,
    /// roomLegendaries needs at least as many entries as legendaryCards. Every paired slot and the
    /// parent start hidden until UpdateLegendariesInShop reveals the unlocked ones.
    /// </summary>
    private void Initialize()
    {
        initialized = true;
        legendaryRoomMapping = new Dictionary<LegendaryCard, WorldCardHandler>();
        int legendaryCounter = 0;
        foreach (LegendaryCard card in legendaryCards)
        {
            card.Localise();
            legendaryRoomMapping.Add(card, roomLegendaries[legendaryCounter]);
            roomLegendaries[legendaryCounter].gameObject.SetActive(false);
            legendaryCounter++;
        }
        roomLegendaryParent.SetActive(false);
    }

    /// <summary>
    /// True only when the GenerouslyFillARequest legendary is still locked and the bounty board has
    /// recorded a generously filled request.
    /// </summary>
    public bool CanClaimLegendaryFromBooster()
    {
        return (!legendaryCards.FirstOrDefault((l) => l.unlockCondition == LegendaryCardUnlock.GenerouslyFillARequest).unlocked && ManagerUtility.GetManager<BountyBoard>().generouslyFilledRequest);
    }
}
