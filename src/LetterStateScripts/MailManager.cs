/*
 * Moves mail from arrival to opening. NextTurn counts down incomingMail each turn and moves items
 * that reach zero into recievedMail, plus at most one handwritten letter due on the current turn.
 * RenderLetterGrid lays the received letters out over renderSpots. OpenLetter either passes a
 * handwritten letter to LetterManager or spreads a letter's listings out as cards, decorations and
 * its first booster. Each shown element calls CloseMailItem when dismissed. Once nElementsClosed
 * reaches nElementsToRender, a legendary unlock screen may appear, then MailItemComplete shows the
 * next booster or returns to the letter grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MailManager : MonoBehaviour
{
    /// <summary>
    /// Mail still travelling; NextTurn decrements each item's turnsToArrive and moves it to
    /// recievedMail when it reaches zero.
    /// </summary>
    private List<Types.MailItem> incomingMail = new List<Types.MailItem>();
    /// <summary>
    /// Mail that has arrived but has not been opened; RenderLetterGrid shows these and OpenLetter
    /// removes them.
    /// </summary>
    private List<Types.MailItem> recievedMail = new List<Types.MailItem>();

    public GameObject notiDot;
    private List<MarketplaceListing> boostersToOpen;

    public List<GameObject> renderSpots;
    public List<GameObject> renderCardSpots;

    public Transform overflowSpot;

    public GameObject letterPrefab;
    public GameObject cardPrefab;
    public GameObject boosterUiPrefab;

    public GameObject mainManagerGo;
    public GameObject openBoosterManager;

    public GameObject cardFlyOffPoint;
    public GameObject tagFlyOffPoint;

    public GameObject letterFocusPoint;
    public GameObject offscreenStartSpot;
    public GameObject spotlight;

    public GameObject cardHoverFocusPosition;

    public List<Material> letterMaterials; 
    public Material cgiLetterMaterial; 
    private List<Material> letterMaterialsToChooseFrom;

    public bool openingDeclanBooster;

    /// <summary>
    /// nElementsToRender is how many elements are on screen for the current letter or booster, and
    /// nElementsClosed is how many have been dismissed; CloseMailItem acts when the two become
    /// equal.
    /// </summary>
    private int nElementsToRender;
    private int nElementsClosed;
    /// <summary>
    /// nBoostersToOpen is counted from the opened letter's listings and nBoostersOpened advances in
    /// MailItemComplete; together they decide whether another booster is shown or the letter grid
    /// returns.
    /// </summary>
    private int nBoostersToOpen;
    private int nBoostersOpened;

    public bool openingFromBooster;

    private List<GameObject> renderedCards;
    private List<GameObject> renderedDecorations;

    /// <summary>
    /// Starts at float.MaxValue so the countdown in Update stays idle until
    /// SetRenderedObjectRotation resets it to zero.
    /// </summary>
    private float animatingCardTimer = float.MaxValue;
    private List<GameObject> itemsToAnimate;
    private float animatingCardTimerMax;

    PauseManager pauseManager;
    /// <summary>
    /// Set when any listing in the opened letter carries a legendary card; CloseMailItem then opens
    /// the legendary unlock screen instead of finishing directly.
    /// </summary>
    private bool lotsOfMoneyLegendaryInLetter;

    void Awake(){
        pauseManager = ManagerUtility.GetManager<PauseManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if(pauseManager.paused)
            return;
        
        // Counts up to the entrance rotation time of the last rendered item; on reaching it, each
        // item still alive switches to its second AmbientRotation. The null check skips destroyed
        // items, which Unity's equality operator reports as null.
        if (animatingCardTimer <= animatingCardTimerMax){
            animatingCardTimer += Time.deltaTime;
            if (animatingCardTimer >= animatingCardTimerMax){
                foreach(var item in itemsToAnimate){
                    if (item != null){
                        // Index 1 requires at least two AmbientRotation components on the prefab;
                        // index 0 is the entrance rotation started in SetRenderedObjectRotation.
                        item.GetComponents<AmbientRotation>()[1].SetDefaultRotation();
                        item.GetComponents<AmbientRotation>()[1].StartForwardRotation();
                    }
                }
            }
        }
    }

    void OnEnable(){
        // Both branches rebuild the letter grid; the first also clears openingFromBooster.
        if (openingFromBooster){
            openingFromBooster = false;
            RenderLetterGrid();
        }
        else { 
            RenderLetterGrid();
        }
    }

    void OnDisable(){
        TriggerMailEvent(false);
    }

    public void AddMail(Types.MailItem mailItem){
        incomingMail.Add(mailItem);
    }

    /// <summary>
    /// Walks incomingMail backwards so RemoveAt never shifts an item not yet visited. An item that
    /// hits exactly zero arrives, and one that falls below -2 is dropped without arriving, e.g. -2
    /// becomes -3 and is removed. Find returns only the first handwritten letter due this turn with
    /// arriveInMail set, so at most one is added per call.
    /// </summary>
    public MailStatus NextTurn(){
        int arrivingMail = 0;
        for (int i = incomingMail.Count - 1; i >= 0; i--){
            incomingMail[i].turnsToArrive--;
            if(incomingMail[i].turnsToArrive == 0){
                arrivingMail++;
                AddToRecievedMail(incomingMail[i]);
                incomingMail.RemoveAt(i);
            }
            else if (incomingMail[i].turnsToArrive < -2){
                incomingMail.RemoveAt(i);
            }
        }
        var handwrittenLetter = ManagerUtility.GetManager<LetterManager>().handwrittenLetters.Find(l => l.turnToArrive == ManagerUtility.GetManager<GameTurnManager>().CurrentTurn && l.arriveInMail);
        if (handwrittenLetter != null){
            arrivingMail ++;
            AddToRecievedMail(new Types.MailItem(){ handwrittenLetterId = handwrittenLetter.Id});
        }
        return new MailStatus(){arrivingMail = arrivingMail, mailInTransit = incomingMail.Count != 0};
    }

    public void AddToRecievedMail(Types.MailItem item){
        recievedMail.Add(item);
    }

    public List<Types.MailItem> GetRecievedMail(){
        return recievedMail;
    }

    public void TriggerMailEvent(bool enableMail){
    }

    public List<Types.MailItem> GetIncomingMail(){
        return incomingMail;
    }

    public void OpenLetter(Types.MailItem letterContent){
        // A handwritten letter has a handwrittenLetterId other than -1. Its received entry is
        // found by id and removed before LetterManager shows it and the UI switches to the letter
        // state. Any other item renders its listings first and is then removed by reference.
        if (letterContent.handwrittenLetterId != -1){
            recievedMail.Remove(recievedMail.Find(m => m.handwrittenLetterId == letterContent.handwrittenLetterId));
            ManagerUtility.GetManager<LetterManager>().SetLetter(letterContent.handwrittenLetterId);
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.LetterState);
        }
        else{
            RenderLetterContents(letterContent.contents);

            recievedMail.Remove(letterContent);
        }
    }

    public void RenderLetterGrid(){
        // With nothing received the UI switches to the room state, but the method runs on and
        // renders no letters.
        if (recievedMail.Count == 0){
            mainManagerGo.GetComponent<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        }

        //Delay any additional letters
        bool firstHandwrittenLetter = false;
        // Only the first handwritten letter stays. Each later one gets turnsToArrive raised by one
        // and goes back to incomingMail; an item that arrived at 0 returns with 1, so the next
        // NextTurn delivers it again.
        var additionalHandwrittenLetters = new List<Types.MailItem>();
        foreach (var item in recievedMail){
            if (item.handwrittenLetterId != -1){
                if (firstHandwrittenLetter){
                    item.turnsToArrive++;
                    additionalHandwrittenLetters.Add(item);
                }     
                firstHandwrittenLetter = true;
            }
        }
        // Removal happens in a separate loop because changing recievedMail inside its own foreach
        // would throw.
        foreach (var item in additionalHandwrittenLetters){
            recievedMail.Remove(item);
            this.AddMail(item);
        }

        // Old letters are destroyed and the booster counters reset before the new layout is built.
        ClearSpots();
        nBoostersOpened = 0;
        nBoostersToOpen = 0; 
        List<GameObject> letters = new List<GameObject>();
        // With several items a handwritten letter gets no object, but its index i still reserves
        // its spot, which stays empty; a lone item is always rendered.
        for (int i = 0; i < recievedMail.Count; i++){
            var cgiletter = recievedMail[i].fromCgi;
            if (recievedMail.Count > 1){
                if (recievedMail[i].handwrittenLetterId == -1){
                    CreateMailItem(letters, i, cgiletter);
                }
            }
            else{
                CreateMailItem(letters, i, cgiletter);
            }
        }

        foreach(var item in letters){
            var otherLetters = new List<GameObject>();
            foreach (var otherLetter in letters){
                if (otherLetter != item){
                    otherLetters.Add(otherLetter);
                }
            }
            // Each letter gets a list of every other letter for LetterCollision.
            item.GetComponent<LetterCollision>().AddOtherMail(otherLetters);
        }
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whoosh");
    }

    /// <summary>
    /// Places letter i in the spot GetSpot picks for the current received count and starts its
    /// entrance translation and ambient rotation. It then gives the letter a material: CGI letters
    /// use cgiLetterMaterial and others draw from letterMaterialsToChooseFrom.
    /// </summary>
    private void CreateMailItem(List<GameObject> letters, int i, bool fromCgi = false){
        var content = recievedMail[i];
        var letter = GameObject.Instantiate(letterPrefab);
        letter.transform.SetParent(this.GetSpot(i, recievedMail.Count));
        letter.transform.localPosition = new Vector3(0,0,0);
        letter.transform.localEulerAngles = Vector3.zero;
        letters.Add(letter);
        letter.GetComponent<LetterCollision>().SetUpElement(mainManagerGo, this, content, letterFocusPoint.transform, offscreenStartSpot.transform, fromCgi);
        letter.GetComponent<BasicTranslation>().SetFinalPosition();
        letter.GetComponent<BasicTranslation>().StartForwardAnimation(0);
        letter.GetComponent<AmbientRotation>().SetDefaultRotation();
        letter.GetComponent<AmbientRotation>().StartForwardRotation();

        Material letterVariation = null;
        if (fromCgi){
            letterVariation = cgiLetterMaterial;
        }
        else{
            // The pool is rebuilt as a copy of letterMaterials when it is null or empty, so
            // letterMaterials itself is never drawn from.
            if (letterMaterialsToChooseFrom == null || letterMaterialsToChooseFrom.Count == 0){
                letterMaterialsToChooseFrom = new List<Material>(letterMaterials);
            }

            letterVariation = RandomUtility.PopRandomElementFromList(letterMaterialsToChooseFrom);
        }
        letter.GetComponent<LetterCollision>().letterMesh.GetComponent<MeshRenderer>().material = letterVariation;
    }

    /// <summary>
    /// Maps an item index to a renderSpots index through a fixed layout for each item count; counts
    /// of 0 or above 7 use the eight-spot layout. Example: maxItems 3 with itemNumber 1 gives
    /// renderSpots[4], while maxItems 10 with itemNumber 8 is past the eight entries and returns
    /// overflowSpot.
    /// </summary>
    private Transform GetSpot(int itemNumber, int maxItems){
        var spots = new List<int>();
        switch (maxItems){
            case 1:
                spots = new List<int>{4};
                break;
            case 2:
                spots = new List<int>{9,10};
                break;
            case 3:
                spots = new List<int>{3,4,5};
                break;
            case 4:
                spots = new List<int>{0,2,6,8};
                break;
            case 5:
                spots = new List<int>{0,2,4,6,8};
                break;
            case 6:
                spots = new List<int>{0,1,2,6,7,8};
                break;
            case 7:
                spots = new List<int>{0,1,2,4,6,7,8};
                break;
            default:
                spots = new List<int>{0,1,2,3,5,6,7,8};
                break;
        }
        if (itemNumber >= spots.Count){
            return overflowSpot;
        }
        return renderSpots[spots[itemNumber]].transform;
    }

    public void ClearSpots(){
        // Destroy is deferred to the end of the frame, so destroying children while iterating
        // spot.transform does not disturb the loop.
        foreach (var spot in renderSpots){
            foreach(Transform child in spot.transform){
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Resets the closing state, counts booster listings, and collects cards and decorations;
    /// tagsInLetter is passed on empty.
    /// </summary>
    public void RenderLetterContents(List<MarketplaceListing> letterContent){
        nElementsClosed = 0;
        lotsOfMoneyLegendaryInLetter = false;
        nBoostersToOpen = letterContent.Where(l => l.IsBoosterAd()).ToList().Count;
        List<PhysicalCard> cardsInLetter = new List<PhysicalCard>();
        List<Tag> tagsInLetter = new List<Tag>();
        List<Decoration> decorationsInLetter = new List<Decoration>();
        foreach (var item in letterContent){
            if (item.legendaryCard){
                lotsOfMoneyLegendaryInLetter = true;
            }
            if (item.IsCardAd()){
                cardsInLetter.Add(item.card);
            }
            if (item.IsDecorationAd()){
                decorationsInLetter.Add(ManagerUtility.GetManager<DecorationManager>().GetDecorationFromSaved(item.decoration));
            }
        }

        // A letter whose only listing is a legendary card renders nothing and goes straight to the
        // unlock screen; nElementsClosed is first set equal to the current nElementsToRender.
        if (lotsOfMoneyLegendaryInLetter && letterContent.Count == 1){
            this.nElementsClosed = this.nElementsToRender;
            RecieveLegendary(Types.LegendaryCardUnlock.MakeLotsOfMoney);
        }
        else{
            // Sorting by descending price puts the most valuable card at index 0, which is the top
            // of the stack and the only card clickable at first.
            cardsInLetter = cardsInLetter.OrderByDescending(c => CardPriceManager.GetCardPrice(c)).ToList();

            // Items must render before boosters: RenderItemsToGrid overwrites nElementsToRender,
            // and RenderBoostersToGrid then adds one for the booster it shows.
            this.RenderItemsToGrid(cardsInLetter, tagsInLetter, decorationsInLetter, false);

            this.RenderBoostersToGrid(letterContent);
        }
    }

    /// <summary>
    /// Rebuilds boostersToOpen from every listing passed in, booster or not, but renders only the
    /// first booster listing, at GetSpot(0, 1), and adds one to nElementsToRender. That listing is
    /// then removed from the list passed in, which is the letter's own contents list when called
    /// from RenderLetterContents.
    /// </summary>
    void RenderBoostersToGrid(List<MarketplaceListing> listings){
        int nIter = 0;
        List<GameObject> boosters = new List<GameObject>();
        boostersToOpen = new List<MarketplaceListing>();
        MarketplaceListing listingRendered = null;
        foreach (var listing in listings){
            boostersToOpen.Add(listing);
            if (listingRendered == null && listing.IsBoosterAd()){
                this.nElementsToRender += 1;
                var booster = listing.booster;
                var renderedBooster = RenderMailItem(nIter, 1, boosterUiPrefab, false);
                renderedBooster.GetComponent<PhysicalBoosterHandler>().SetBooster(listing.booster);
                renderedBooster.GetComponent<MailBooster>().SetUpElement(booster, transform.parent.gameObject, this, listing, ManagerUtility.GetManager<AudioManager>());
                renderedBooster.GetComponent<AmbientRotation>().SetDefaultRotation();
                renderedBooster.GetComponent<AmbientRotation>().StartForwardRotation();
                renderedBooster.SetActive(true);
                nIter ++;
                boosters.Add(renderedBooster);
                listingRendered = listing;
            }
        }
        if (listingRendered != null)
            listings.Remove(listingRendered);
    }

    public void OpenBooster(MarketplaceListing listing){
        // The pending entry is matched by comparing first cards, so both boosters need at least
        // one card. The cards are then laid out with fromBooster set, which CloseMailItem checks
        // before offering the booster legendary.
        boostersToOpen.Remove(boostersToOpen.Find(i => i.booster.cards[0].Equals(listing.booster.cards[0])));
        RenderItemsToGrid(listing.booster.cards, new List<Tag>(), new List<Decoration>(), true);
    }

    /// <summary>
    /// Cards stack on one spot, while tags and decorations get their own spots from GetSpot using
    /// the total element count. Each element is shrunk to a tenth of its scale after setup.
    /// </summary>
    public void RenderItemsToGrid(List<PhysicalCard> cards, List<Tag> tags, List<Decoration> decorations, bool fromBooster){        
        openingFromBooster = fromBooster;
        this.nElementsToRender = cards.Count + tags.Count + decorations.Count;
        this.nElementsClosed = 0;

        itemsToAnimate = new List<GameObject>();
        renderedCards = new List<GameObject>();
        renderedDecorations = new List<GameObject>();

        for (int i = 0; i < cards.Count; i++){
            var card = cards[i];
            var cardElement = this.RenderMailItem(i, this.nElementsToRender, cardPrefab, true);
            this.SetRenderedObjectRotation(cardElement);
            cardElement.GetComponent<MailItem>().SetUpElement(this, card, null, null, cardFlyOffPoint.transform, transform.parent.gameObject, cardHoverFocusPosition.transform);
            cardElement.GetComponent<WorldCardHandler>().SetCard(card);
            cardElement.SetActive(true);
            if (i == 0){
                // Focus on the first card is set after 0.1 seconds, while the decoration loop
                // below sets it immediately.
                TimerUtility.AddTimer(.1f, () => {
                    ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(cardElement.GetComponent<ZenneTix.DirectionalSelectableForController>());
                }, false);
            }
            cardElement.transform.localScale = new Vector3(.1f,.1f,.1f);
        }

        for (int i = 0; i < tags.Count; i++){
            var tag = tags[i];
            var tagElement = this.RenderMailItem(i + cards.Count, this.nElementsToRender, cardPrefab, false);
            tagElement.GetComponent<MailItem>().tagComponents[0].GetComponent<WorldTagHandler>().RenderTag(tag, true);
            this.SetRenderedObjectRotation(tagElement);
            tagElement.GetComponent<MailItem>().SetUpElement(this, null, tag, null, tagFlyOffPoint.transform, transform.parent.gameObject, cardHoverFocusPosition.transform);
            tagElement.SetActive(true);
            tagElement.transform.localScale = new Vector3(.1f,.1f,.1f);
        }

        for (int i = 0; i < decorations.Count; i++){
            var decoration = decorations[i];
            var decorationElement = this.RenderMailItem(i + cards.Count, this.nElementsToRender, cardPrefab, false);
            decorationElement.GetComponent<MailItem>().decorationComponents[0].GetComponent<WorldDecorationHandler>().RenderDecoration(decoration);
            renderedDecorations.Add(decorationElement);
            if (i == 0){
                ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(decorationElement.GetComponent<ZenneTix.DirectionalSelectableForController>());
            }
            this.SetRenderedObjectRotation(decorationElement);
            decorationElement.GetComponent<MailItem>().SetUpElement(this, null, null,  decoration, tagFlyOffPoint.transform, transform.parent.gameObject, cardHoverFocusPosition.transform);
            decorationElement.SetActive(true);
            decorationElement.transform.localScale = new Vector3(.1f,.1f,.1f);
        }
    }

    /// <summary>
    /// Starts the element's first AmbientRotation and restarts the timer in Update with that
    /// rotation's remaining time. The last element set this way decides when every item in
    /// itemsToAnimate switches to its second rotation.
    /// </summary>
    void SetRenderedObjectRotation(GameObject cardElement){
        cardElement.transform.localEulerAngles = new Vector3(-23.58f,153.02f,53.17f);
        cardElement.GetComponents<AmbientRotation>()[0].SetDefaultRotation();
        cardElement.GetComponents<AmbientRotation>()[0].StartForwardRotation();
        itemsToAnimate.Add(cardElement);
        animatingCardTimerMax = cardElement.GetComponents<AmbientRotation>()[0].GetTimeLeft();
        animatingCardTimer = 0f;
    }

    /// <summary>
    /// Creates the element inactive, parents it to its spot, and starts it from the offscreen point
    /// converted into the spot's local space before animating it to its final position.
    /// </summary>
    GameObject RenderMailItem(int i, int itemsToRender, GameObject prefabToRender, bool renderCard = false){
        var renderedElement = GameObject.Instantiate(prefabToRender);
        renderedElement.SetActive(false);
        // Cards share spot GetSpot(0, 1) and are offset by index with a jitter of up to 0.01; for
        // i = 2 the target is about (0.14, 0.14, -0.28). Only card 0 gets an enabled collider, and
        // CloseMailItem enables the rest one at a time. This branch adds to renderedCards, so that
        // list must exist first.
        if (renderCard){
            var spot = GetSpot(0, 1);
            renderedElement.transform.SetParent(spot);
            renderedElement.transform.localPosition = spot.InverseTransformPoint(offscreenStartSpot.transform.position);
            var xyrandom = new Vector2(RandomUtility.Range(-0.01f,0.01f),RandomUtility.Range(-0.01f,0.01f));
            var finalposition = Vector3.zero;
            finalposition.x += 0.07f * i + xyrandom.x;
            finalposition.y += 0.07f * i + xyrandom.y;
            finalposition.z -= 0.14f * i;
            renderedElement.GetComponent<BasicTranslation>().SetFinalPosition(finalposition);
            renderedElement.GetComponent<BoxCollider>().enabled = (i == 0);
            renderedCards.Add(renderedElement);
        }
        else{
            var spot = GetSpot(i, itemsToRender);
            renderedElement.transform.SetParent(spot);
            renderedElement.transform.localPosition = spot.InverseTransformPoint(offscreenStartSpot.transform.position);
            renderedElement.GetComponent<BasicTranslation>().SetFinalPosition(Vector3.zero);
        }
        // The entrance delay grows by 0.02 seconds per index and is scaled by 0.9 to 1.1, e.g. i =
        // 3 gives 0.054 to 0.066 seconds; the whoosh timer uses the same delay.
        var delay = .02f * i;
        //Randomize delays a bit
        delay *= RandomUtility.Range(0.9f,1.1f);
        renderedElement.GetComponent<BasicTranslation>().StartForwardAnimation(-delay);


        TimerUtility.AddTimer(new TimerUtility.Timer(delay, () => {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whoosh", 1.2f);
        }, false));

        return renderedElement;
    }

    /// <summary>
    /// Called once per dismissed element. When the last one closes, the checks run in order: the
    /// first flag returns to the room and clears itself, then the booster legendary, then the
    /// letter legendary, otherwise MailItemComplete. Before that point, focus moves to the next
    /// decoration or card.
    /// </summary>
    public void CloseMailItem(bool closingCard, bool closingDecoration){
        this.nElementsClosed += 1;
        if (nElementsClosed == nElementsToRender){
            if(openingDeclanBooster){
                openingDeclanBooster = false;
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
            }
            else if (openingFromBooster && ManagerUtility.GetManager<LegendaryCardManager>().CanClaimLegendaryFromBooster() && (nBoostersOpened + 1 >= nBoostersToOpen)){
                RecieveLegendary(Types.LegendaryCardUnlock.GenerouslyFillARequest);
            }
            else if (lotsOfMoneyLegendaryInLetter){
                RecieveLegendary(Types.LegendaryCardUnlock.MakeLotsOfMoney);
            }
            else {
                MailItemComplete();                
            }
        }
        else {
            if(closingDecoration){
                ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(renderedDecorations.First(d => d != null && d.activeInHierarchy).GetComponent<ZenneTix.DirectionalSelectableForController>());
            }
            else if (closingCard && this.nElementsClosed < renderedCards.Count){
                renderedCards[this.nElementsClosed].GetComponent<BoxCollider>().enabled = true;
                ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(renderedCards[this.nElementsClosed].GetComponent<ZenneTix.DirectionalSelectableForController>());
            }
        }
    }

    /// <summary>
    /// The unlock screen's callback returns to the mail state and continues through
    /// MailItemComplete.
    /// </summary>
    private void RecieveLegendary(LegendaryCardUnlock legendaryCard){
        var callback = new UnityEvent();
        callback.AddListener(() => {
            BackToMailFromLegendary();
        });
        ManagerUtility.GetManager<LegendaryCardManager>().SetupCardUnlockScreen(legendaryCard, callback);
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.ClaimLegendaryState);
    }

    public void BackToMailFromLegendary(){
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.MailState);
        MailItemComplete();
    }

    void MailItemComplete(){
        // With boosters in the letter, each completion counts one as opened. While some remain,
        // the next is rendered from boostersToOpen; otherwise the letter grid is rebuilt. Letters
        // without boosters go straight back to the grid.
        if (nBoostersToOpen > 0){
            nBoostersOpened += 1;
            if (nBoostersOpened < nBoostersToOpen){
                RenderBoostersToGrid(boostersToOpen);
            }
            else{
                RenderLetterGrid();
            }
        }
        else{
            RenderLetterGrid();
        }
    }
    /// <summary>
    /// Result of NextTurn: how many items arrived this turn and whether incomingMail still holds
    /// any.
    /// </summary>
    public class MailStatus{
        public int arrivingMail;
        public bool mailInTransit;
    }
}
