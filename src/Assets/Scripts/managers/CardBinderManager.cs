/*
 * Builds and drives a 3D card binder. On enable it destroys old pages and instantiates one page
 * per released set, then a legendary page. It appends the front cover as the last page and opens
 * there. Pages are stacked 0.01 units apart under a spawn point. SwitchSet moves the page index,
 * plays the page rotation animations and shifts the spawn point so the current page sits at the
 * focused position. Separately, store display cards are paired with library card ids in global set
 * order. Cards enabled with animation are queued until the room state callback reveals them one
 * after another.
 */
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.Events;

public class CardBinderManager : MonoBehaviour
{
    public FovAnimator fovAnimator;
    public WorldObjectAnimate binderDrop;
    public Transform binderPageSpawnPoint;
    public GameObject binderPagePrefab;
    public GameObject legendaryBinderPagePrefab;
    public GameObject hint;
    public GameObject binderFront;
    public GameObject cardToRenderGO;
    public UnityEngine.UI.Image nextSetButton;
    public UnityEngine.UI.Image previousSetButton;
    public GameObject binderMesh;
    public List<WorldCardHandler> binderCardsInStore;
    public List<CardInBinderHandler> renderedCards;
    /// <summary>
    /// Spawn point local position captured once in Initialize; SwitchSet offsets its y from this
    /// base on every page turn.
    /// </summary>
    private Vector3 focussedSetPosition;
    /// <summary>
    /// Card id to store display object, built by MapStoreCardsToLibrary, which must run before
    /// EnableStoreCard looks cards up.
    /// </summary>
    private Dictionary<int, WorldCardHandler> storeCardMapping;
    /// <summary>
    /// Set pages in render order, then the legendary page, then binderFront last, so the index into
    /// this list is the page number.
    /// </summary>
    List<GameObject> binderPages;
    List<Set> renderedSets;
    /// <summary>
    /// Index into binderPages; the last index is the cover, index 0 is the first set page.
    /// </summary>
    int currentPageIndex;

    InventoryManager inventoryManager;
    /// <summary>
    /// Reset at the start of each RenderSet and incremented by RenderRarity, so they count the set
    /// currently being rendered.
    /// </summary>
    int ownedCardCount;
    int discoveredCardCount;
    bool allCardsCollected;
    bool binderUnlocked;

    bool initialized;
    /// <summary>
    /// Store cards enabled with animate true; they stay inactive until AnimateNewlyAddedCards
    /// reveals them.
    /// </summary>
    private List<GameObject> cardsToAnimateUponReturningToRoom = new List<GameObject>();

    /// <summary>
    /// Assigning also shows or hides the binder mesh to match.
    /// </summary>
    public bool BinderUnlocked { get => binderUnlocked; set
        {
            binderUnlocked = value;
            binderMesh.SetActive(binderUnlocked);
        } }
    /// <summary>
    /// ElementAtOrDefault gives null when the index is past the rendered sets, i.e. on the
    /// legendary page or the cover.
    /// </summary>
    public Set CurrentSetPage => renderedSets.ElementAtOrDefault(currentPageIndex);
    public bool AllCardsCollected { get => allCardsCollected; set => allCardsCollected = value; }

    public void CheckForQueenLetter()
    {
        // Nothing happens until every set in the global list is released.
        if (CardLibraryManager.GetReleasedSets().Count != CardLibraryManager.GlobalSetList.Count)
        {
            return;
        }
        // Assumes every set has as many cards as the first one, e.g. 3 sets of 20 cards require
        // exactly 60 binder cards.
        if (ManagerUtility.GetManager<InventoryManager>().GetBinderCards().Count != CardLibraryManager.GlobalSetList.Count * CardLibraryManager.GlobalSetList[0].cards.Count)
        {
            return;
        }

        if (AllCardsCollected)
        {
            return;
        }
        // The flag is set before the letter lookup, so later calls return early and the letter is
        // scheduled at most once.
        AllCardsCollected = true;

        HandwrittenLetter arrivalLetter = ManagerUtility.GetManager<LetterManager>().handwrittenLetters.FirstOrDefault(l => l.letterCategory == LetterCategory.QueenLetter);
        // A negative turnToArrive means the letter is not yet scheduled, so it is set to arrive on
        // the current turn.
        if (arrivalLetter.turnToArrive < 0)
        {
            arrivalLetter.turnToArrive = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        }
    }

    public void AnimateNewlyAddedCards()
    {
        // Card k is revealed at 0.4 + 0.2k seconds, e.g. the third queued card (k = 2) appears at
        // 0.8 seconds.
        float initialBuffer = .4f;
        float staggerTime = .2f;
        int count = 0;
        foreach(GameObject card in cardsToAnimateUponReturningToRoom)
        {
            WorldObjectAnimate animation = card.GetComponent<WorldObjectAnimate>();
            // The sound is delayed by the time of the curve's last key, so it plays when that
            // card's animation ends.
            float animationTime = animation.curve.keys.Last().time;
            TimerUtility.AddTimer(initialBuffer + (count * staggerTime), () =>
            {

                card.SetActive(true);
                animation.StartForwardAnimation();
                TimerUtility.AddTimer(animationTime, () =>
                {
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BoosterTouch");
                });
            });

            count++;
        }
        // The queue is replaced after scheduling so each card animates only once; the timers keep
        // their own captured references.
        cardsToAnimateUponReturningToRoom = new List<GameObject>();
    }

    public void MapStoreCardsToLibrary()
    {
        // Store objects are consumed in the order of the global set and card lists; card ids
        // beyond the number of store objects get no entry.
        storeCardMapping = new Dictionary<int, WorldCardHandler>();
        int count = 0;
        foreach (Set set in CardLibraryManager.GlobalSetList)
        {
            for (int i = 0; i < set.cards.Count; i++)
            {
                int cardId = set.cards[i];
                if (binderCardsInStore.Count > count)
                {
                    // Dictionary.Add throws if the same card id appears twice across sets.
                    storeCardMapping.Add(cardId, binderCardsInStore[count]);
                    count++;
                }
            }
        }
    }

    public void EnableStoreCard(PhysicalCard card, bool animate = false)
    {
        // Cards with no store object are ignored.
        if (storeCardMapping.TryGetValue(card.card.id, out WorldCardHandler storeCard))
        {
            storeCard.SetCard(card);
            if (animate)
            {
                cardsToAnimateUponReturningToRoom.Add(storeCard.gameObject);
            }
            else
            {
                storeCard.gameObject.SetActive(true);
            }
        }
    }

    public void SafelyToggleBinderMesh(bool toggle)
    {
        // The mesh can only be shown while the binder is unlocked, but hiding always goes through.
        if (toggle && BinderUnlocked)
        {
            binderMesh.SetActive(toggle);
        }

        if (!toggle)
        {
            binderMesh.SetActive(toggle);
        }
    }

    private void Initialize()
    {
        // Guard so focussedSetPosition is captured only on the first enable, before any page turn
        // has moved the spawn point.
        if(initialized)
        {
            return;
        }
        initialized = true;
        focussedSetPosition = binderPageSpawnPoint.transform.localPosition;
    }
    private void OnEnable()
    {
        Initialize();

        hint.SetActive(false);
        // Removes pages from an earlier enable; Destroy is deferred to the end of the frame.
        foreach (Transform child in binderPageSpawnPoint)
        {
            Destroy(child.gameObject);
        }
        inventoryManager = ManagerUtility.GetManager<InventoryManager>();
        renderedSets = CardLibraryManager.GetReleasedSets();
        binderPages = new List<GameObject>();
        renderedCards = new List<CardInBinderHandler>();
        for (int i = 0; i < renderedSets.Count; i++)
        {
            RenderSet(renderedSets[i], i);
        }
        RenderLegendaries();
        // The cover's index equals the page count before it is added, so the binder opens on the
        // cover.
        currentPageIndex = binderPages.Count;
        binderPages.Add(binderFront);
        EnableCurrentSet();
        fovAnimator.StopAnimation();
        fovAnimator.ResetFOV();
        binderDrop.Initialize(false);
        binderDrop.ResetAnimation();
        binderDrop.StartForwardAnimation();
        foreach (var point in binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rotationPoints)
        {
            point.Initialize(false);
            point.ResetAnimation();
        }

        UnityEvent roomAnimationEvent = new UnityEvent();
        roomAnimationEvent.AddListener(() => AnimateNewlyAddedCards());
        // AnimateNewlyAddedCards runs when the UI enters the room state.
        ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(new List<UnityEvent> { roomAnimationEvent }, UIStateManager.UIStateType.RoomState);
    }
    public void TryAddCardToBinder(PhysicalCard physicalCard)
    {
        // Off a set page this is null and never equals an int, so nothing is added from the cover
        // or legendary page.
        int? pageSetId = ManagerUtility.GetManager<CardBinderManager>().CurrentSetPage?.id;
        int cardSetId = CardLibraryManager.GetSetForCard(physicalCard.card).id;

        if (pageSetId == cardSetId)
        {
            // Picks the first rendered slot whose assigned card has the same id.
            var validCard = renderedCards.FirstOrDefault(c => c.GetComponent<WorldCardHandler>()?.GetCard()?.id == physicalCard.card.id);
            if(validCard != null)
            { 
            validCard.TryAddCardToBinder(physicalCard);
            }
        }
    }

    public void PlayBinderDropSFX()
    {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BinderDrop");
    }

    /// <summary>
    /// increase moves toward the cover (higher index); the other direction moves toward the first
    /// set page.
    /// </summary>
    public void SwitchSet(bool increase)
    {
        if (increase)
        {
            if (!ViewingCover())
            {
                binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rewardInformationPivot.StartBackwardAnimation();
                currentPageIndex++;
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BinderPageTurn");
                foreach (var point in binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rotationPoints)
                {
                    point.StartBackwardAnimation();
                    if (!ViewingCover())
                    {
                        binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rewardInformationPivot.StartForwardAnimation();
                    }
                }
                // Arriving on the last index closes the cover by reversing the FOV animation and
                // hiding the hint.
                if(currentPageIndex == binderPages.Count -1)
                {
                    CloseCover();
                }

            }
        }
        else
        {
            // Index 0 is the lower bound, so the previous button does nothing there.
            if (currentPageIndex != 0)
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BinderPageTurn");

                foreach (var point in binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rotationPoints)
                {
                    point.StartForwardAnimation();
                }
                if (!ViewingCover())
                {
                    binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rewardInformationPivot.StartBackwardAnimation();
                }
                currentPageIndex--;
                binderPages[currentPageIndex].GetComponent<BinderPageHandler>().rewardInformationPivot.StartForwardAnimation();
                // Leaving the cover lands on Count - 2, which opens it and shows the hint only
                // when the last rendered set had no owned cards.
                if (currentPageIndex == binderPages.Count -2)
                {
                    OpenCover();
                }
            }
        }
        // Colliders and buttons are refreshed after the index change so only the new page can be
        // interacted with.
        EnableCurrentSet();
        var nextSetPosition = focussedSetPosition;
        // Pages sit higher by index, so the spawn point moves down by the same amount, e.g. index
        // 3 gives y = -0.03 and the current page lands at the focused height.
        nextSetPosition.y = - GetPagePositionForPageNumber(currentPageIndex);
        binderPageSpawnPoint.transform.localPosition = nextSetPosition;
    }
    private bool ViewingCover()
    {
        return currentPageIndex == binderPages.Count - 1;
    }

    private void CloseCover()
    {
        fovAnimator.StartReverseAnimation();
        hint.SetActive(false);
    }

    private void OpenCover()
    {
        fovAnimator.StartForwardAnimation();
        hint.SetActive(ownedCardCount == 0);
    }

    private void EnableCurrentSet()
    {
        // Only the current page keeps active colliders, so clicks cannot reach the pages stacked
        // behind it.
        for (int i = 0; i < binderPages.Count; i++)
        {
            if (i == currentPageIndex)
            {
                binderPages[i].GetComponent<BinderPageHandler>().ToggleAllCollidersInPage(true);

            }
            else
            {
                binderPages[i].GetComponent<BinderPageHandler>().ToggleAllCollidersInPage(false);
            }

        }
        // The next button hides on the cover and the previous button on index 0.
        if (currentPageIndex == binderPages.Count - 1)
        {
            nextSetButton.gameObject.SetActive(false);
        }
        else
        {
            nextSetButton.gameObject.SetActive(true);
        }
        if (currentPageIndex == 0)
        {
            previousSetButton.gameObject.SetActive(false);
        }
        else
        {
            previousSetButton.gameObject.SetActive(true);
        }
    }

    private void RenderLegendaries()
    {
        // Placed right after all set pages, since binderPages.Count is then the next free page
        // number.
        GameObject legendaryBinder = CreatePage(binderPages.Count, legendaryBinderPagePrefab);

        legendaryBinder.GetComponent<BinderPageHandler>().RenderLegendaries();
    }
    private void RenderSet(Set setToRender, int pageNumber)
    {
        List<Card> cardsInSet = new List<Card>();
        // pageNumber matches the loop index in OnEnable, which equals this page's position in
        // binderPages.
        GameObject newPage = CreatePage(pageNumber, binderPagePrefab);
        foreach (int id in setToRender.cards)
        {
            cardsInSet.Add(CardLibraryManager.GetCardById(id));
        }

        List<PhysicalCard> cardsToRender = inventoryManager.GetBinderCards();
        ownedCardCount = 0;
        discoveredCardCount = 0;
        // Rare, uncommon and common slots are filled in that order, which is also the order of
        // entries in renderedCards.
        renderedCards.AddRange(RenderRarity(newPage.GetComponent<BinderPageHandler>().rareCards, cardsInSet.Where(c => c.rarity == CardRarity.Rare).ToList(), cardsToRender));
        renderedCards.AddRange(RenderRarity(newPage.GetComponent<BinderPageHandler>().uncommonCards, cardsInSet.Where(c => c.rarity == CardRarity.Uncommon).ToList(), cardsToRender));
        renderedCards.AddRange(RenderRarity(newPage.GetComponent<BinderPageHandler>().commonCards, cardsInSet.Where(c => c.rarity == CardRarity.Common).ToList(), cardsToRender));

        newPage.GetComponent<BinderPageHandler>().SetSet(setToRender, ownedCardCount, discoveredCardCount);
    }
    private GameObject CreatePage(int pageNumber, GameObject prefab)
    {
        var page = Instantiate(prefab);
        page.transform.parent = binderPageSpawnPoint;
        var position = new Vector3(0, GetPagePositionForPageNumber(pageNumber), 0);
        page.transform.localPosition = position;
        page.transform.localEulerAngles = Vector3.zero;
        binderPages.Add(page);
        return page;
    }

    private static float GetPagePositionForPageNumber(int pageNumber)
    {
        return 0.01f * pageNumber;
    }
    private List<CardInBinderHandler> RenderRarity(List<GameObject> gosToRenderTo, List<Card> cardsToRender, List<PhysicalCard> binderCards)
    {
        // Each rarity needs exactly one slot per card; a mismatch throws and stops the rest of the
        // binder from rendering.
        if (gosToRenderTo.Count != cardsToRender.Count)
        {
            throw (new System.Exception("Card templates in binder and cards in set are different amounts!"));
        }
        // The highest power card goes in the first slot; OrderByDescending is stable, so ties keep
        // set order.
        cardsToRender = cardsToRender.OrderByDescending(c => c.power).ToList();
        var cardBinders = new List<CardInBinderHandler>();
        for (int i = 0; i < cardsToRender.Count; i++)
        {
            cardBinders.Add(gosToRenderTo[i].GetComponent<CardInBinderHandler>());
            gosToRenderTo[i].GetComponent<CardInBinderHandler>().cardFront.SetActive(true);
            // Owned cards show their real card with no whiteout and count as both owned and
            // discovered.
            PhysicalCard ownedCard = binderCards.Find(c => c.card.id == cardsToRender[i].id);
            if (ownedCard != null)
            {
                gosToRenderTo[i].GetComponent<WorldCardHandler>().SetCard(ownedCard);
                gosToRenderTo[i].GetComponent<WorldCardHandler>().physicalArtRenderer.parralaxArt = false;
                gosToRenderTo[i].GetComponent<CardInBinderHandler>().whiteout.SetActive(false);
                gosToRenderTo[i].GetComponent<CardInBinderHandler>().heavyWhiteout.SetActive(false);
                ownedCardCount++;
                discoveredCardCount++;

            }
            else
            {
                // Cards never owned get a heavy whiteout with the front hidden; previously owned
                // cards show their art under a light whiteout and count as discovered only.
                if (!inventoryManager.CheckIfPreviouslyOwnedCard(cardsToRender[i]))
                {
                    gosToRenderTo[i].GetComponent<CardInBinderHandler>().heavyWhiteout.SetActive(true);
                    gosToRenderTo[i].GetComponent<CardInBinderHandler>().cardFront.SetActive(false);
                    gosToRenderTo[i].GetComponent<CardInBinderHandler>().whiteout.SetActive(true);
                }
                else
                {
                    gosToRenderTo[i].GetComponent<WorldCardHandler>().SetCard(cardsToRender[i]);
                    gosToRenderTo[i].GetComponent<CardInBinderHandler>().whiteout.SetActive(true);
                    gosToRenderTo[i].GetComponent<CardInBinderHandler>().heavyWhiteout.SetActive(false);
                    discoveredCardCount++;
                }
            }
        }
        return cardBinders;
    }
}
