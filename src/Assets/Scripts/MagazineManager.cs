/*
 * Builds and navigates an in-game magazine of tabbed sections. Each time the object is enabled, it
 * rebuilds the tabs, creates one page per released card set plus a banlist page as inactive
 * templates under setPageParent, and shows the cover. RenderPage then places a fresh copy of a
 * page under pageParent. TurnPage moves within a section and across section edges, and a null
 * currentlyRenderedPage means the cover is showing. StartNewTurn decides whether the magazine
 * button and the magazine stack are available.
 */
using System.Collections.Generic;
using UnityEngine;
using ZenneTix;
using TMPro;
using System.Linq;
using static CutsceneManager;
using static CardLibraryManager;
using static CutsceneScheduler;

public class MagazineManager : MonoBehaviour
{
    /// <summary>
    /// setSection marks the section that receives generated set pages and banlistSection the one
    /// that receives the banlist page; each is found with Find. RenderTabs fills both tab
    /// references.
    /// </summary>
    [System.Serializable]
    public class MagazineSection
    {
        public string sectionTitle;
        public List<MagazinePage> sectionPages;
        public bool setSection;
        public bool banlistSection;
        private DirectionalSelectableForController tabForSection;
        public DirectionalSelectableForController TabForSection
        {
            get { return tabForSection; }
            set { tabForSection = value; }
        }

        private GameObject topTabForSection;
        public GameObject TopTabForSection
        {
            get { return topTabForSection; }
            set { topTabForSection = value; }
        }
    }

    /// <summary>
    /// SpecificSetPage marks pages made by LoadSpecificSetPages, so the next rebuild can remove
    /// them and RenderPage does not give them the fixed card.
    /// </summary>
    [System.Serializable]
    public class MagazinePage
    {
        public GameObject pagePrefab; // Should instantiate under the page parent
        private bool specificSetPage;
        public bool SpecificSetPage
        {
            get { return specificSetPage; }
            set { specificSetPage = value; }
        }
    }

    // Bools Things
    private bool firstRender = true;
    /// <summary>
    /// The setter also shows or hides magazineButton directly.
    /// </summary>
    private bool magazineUnlocked;
    public bool MagazineUnlocked
    {
        get
        {
            return magazineUnlocked;
        }
        set
        {
            magazineUnlocked = value;
            magazineButton.SetActive(value);
        }
    }

    private bool showMagazineStack;
    public bool ShowMagazineStack
    {
        get
        {
            return showMagazineStack;
        }
        set
        {
            showMagazineStack = value;
            magazineStack.SetActive(showMagazineStack);
        }
    }

    /// <summary>
    /// Set to true once the turn is past the day of the EndCredits cutscene.
    /// </summary>
    private bool magazinesThrownOut;

    // Prefabs And Parents
    public List<MagazineSection> magazineSections;
    public GameObject magazineCoverPrefab;
    public GameObject specificSetPagePrefab;
    public GameObject banlistPagePrefab;
    public GameObject pageTexture;
    public Transform pageParent;
    public Transform setPageParent;
    private List<GenericUIButton> renderedTabs;
    public GameObject tabPrefab;
    private Transform tabParent;
    public List<Color> tabColours;
    public Transform topTabParent;

    public GameObject magazineButton;
    public GameObject magazineStack;

    // Misc
    private MagazinePage currentlyRenderedPage;
    private const int dayToUnlockMagazine = 2;

    // Animator
    public UIElementAnimate magazineButtonAnimator;
    public UIElementAnimate magazineRotate;

    // Buttons
    public GenericUIButton pageForwardButton;
    public GenericUIButton pageBackButton;

    void OnEnable()
    {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CalendarAppear");
        // tabParent has to be read before RenderTabs places new tabs under it.
        tabParent = tabPrefab.transform.parent;
        RenderTabs();
        // Old set and banlist templates under setPageParent are destroyed before new ones are made
        // there; Destroy takes effect at the end of the frame.
        ClearSetPages();
        LoadSpecificSetPages();
        PopulateBanlistPage();
        RenderCover();
        firstRender = false;
    }

    public void StartNewTurn(int currentTurn)
    {
        TimerUtility.AddTimer(2.5f, () =>
        {
            // The unlock is applied 2.5 seconds later. With dayToUnlockMagazine 2, turn 1 stays
            // locked and turn 2 unlocks, unless UnlockAllMechanics already returns true.
            MagazineUnlocked = GameTurnManager.UnlockAllMechanics() || (currentTurn >= dayToUnlockMagazine);
        });

        // The schedule must contain an EndCredits entry, because First throws otherwise.
        int endDay = ManagerUtility.GetManager<CutsceneScheduler>().cutsceneSchedule.First(c => c.cutscene == Cutscene.EndCredits).dayNumber;

        magazinesThrownOut = currentTurn > endDay;

        // This line can only keep the stack hidden, never show it, so once the magazines are
        // thrown out the stack stays hidden.
        ShowMagazineStack = ShowMagazineStack && !magazinesThrownOut;
    }

    private void ClearSetPages()
    {
        foreach (Transform child in setPageParent)
        {
            Destroy(child.gameObject);
        }
    }

    private void PopulateBanlistPage()
    {
        MagazineSection banlist = magazineSections.Find(s => s.banlistSection);
        banlist.sectionPages.Clear();

        // With an empty banlist the section is left with no pages, and RenderTabs gives it no tab.
        if (BanlistUtility.Banlist.Count == 0) { return; }

        if (banlist.sectionPages == null || banlist.sectionPages.Count == 0)
        {
            GameObject instantiatedPage = Instantiate(banlistPagePrefab);
            instantiatedPage.transform.SetParent(setPageParent.transform, false);
            banlist.sectionPages.Add(new MagazinePage() { pagePrefab = instantiatedPage });
        }

        List<CardImageHandler> cardHandlers =  banlist.sectionPages.First().pagePrefab.GetComponentsInChildren<CardImageHandler>().ToList();

        List<int> cardIds = new(BanlistUtility.Banlist);

        // Slots are filled in banlist order. With 3 banned ids and 5 slots, slots 0 to 2 show
        // cards and the parents of slots 3 and 4 are hidden.
        for (int i = 0; i < cardHandlers.Count; i++) 
        { 
            if (cardIds.Count > i)
            {
                cardHandlers[i].transform.parent.gameObject.SetActive(true);
                cardHandlers[i].SetCard(GetCardById(cardIds[i]));
            }
            else
            {
                cardHandlers[i].transform.parent.gameObject.SetActive(false);
            }
        }

        banlist.sectionPages.First().pagePrefab.SetActive(false);
    }

    private void LoadSpecificSetPages()
    {
        MagazineSection setsSection = magazineSections.Find(s => s.setSection);

        // Removes the generated pages from the previous rebuild and keeps the section's authored
        // pages.
        setsSection.sectionPages.RemoveAll(p => p.SpecificSetPage);

        List<Types.Set> releasedSets = GetReleasedSets();

        foreach (Types.Set set in releasedSets)
        {
            GameObject instantiatedPage = Instantiate(specificSetPagePrefab);
            instantiatedPage.transform.SetParent(setPageParent.transform, false);

            // The first TextMeshProUGUI in the page is used as the set-name label.
            TextMeshProUGUI setNameText = instantiatedPage.GetComponentsInChildren<TextMeshProUGUI>().ToList()[0];
            setNameText.text = set.LocalisedName;

            List<CardImageHandler> cardHandlers = instantiatedPage.GetComponentsInChildren<CardImageHandler>().ToList();

            List<Types.Card> cardsFromSet = GetCardsFromSet(set.id);
            // Cards are shown strongest first: with 4 slots and powers 2, 9, 5, 7, 1, the slots
            // show 9, 7, 5, 2. The set must have at least as many cards as the page has slots.
            cardsFromSet = cardsFromSet.OrderByDescending(i => i.power).ToList();

            int index = 0;
            foreach (CardImageHandler cardHandler in cardHandlers)
            {
                cardHandler.SetCard(cardsFromSet[index]);
                index++;
            }

            setsSection.sectionPages.Add(new MagazinePage() { pagePrefab = instantiatedPage, SpecificSetPage = true });
            instantiatedPage.SetActive(false);
        }
    }

    public void PopMagazineButton()
    {
        magazineButtonAnimator.SetStartSize(new Vector3(0.0f, 0.0f, 0.0f));
        magazineButtonAnimator.StartAnimation();
    }

    public void TryOpenMagazineFromDpad()
    {
    }

    public void ToggleMagazineButton(bool toggle)
    {
        if (toggle && MagazineUnlocked && ManagerUtility.GetManager<UIStateManager>().CurrentState.showDecorationAndMagazineButtons)
        {
            magazineButton.SetActive(true);
        }
        else
        {
            magazineButton.SetActive(false);
        }
    }

    public void TabClicked(MagazineSection section)
    {
        // Opens the section at its first page, so the section needs at least one page.
        RenderPage(section.sectionPages[0]);
    }

    public void TurnPage(bool forward)
    {
        // On the cover no section matches, so sectionIndex and indexOfCurrentPage are both -1.
        MagazineSection currentSection = magazineSections.Find(s => s.sectionPages.Contains(currentlyRenderedPage));
        int sectionIndex = magazineSections.IndexOf(currentSection);

        int indexOfCurrentPage = currentSection == null ? -1 : currentSection.sectionPages.IndexOf(currentlyRenderedPage);

        if (currentSection != null)
        {
            // Any move that stays inside the current section renders the neighbouring page and
            // returns.
            if (!(indexOfCurrentPage == 0 && !forward))
            {
                if (!(indexOfCurrentPage == currentSection.sectionPages.Count - 1 && forward))
                {
                    RenderPage(currentSection.sectionPages[indexOfCurrentPage + (forward ? 1 : -1)]);
                    return;
                }
            }
        }

        // We only get here from the first page of the section or the last page of the section
        if (forward)
        {

            // Forward on the last page of the last section does nothing. From the cover,
            // IndexOf(null) is -1, so the next section is the first one.
            if (sectionIndex == magazineSections.Count - 1 && indexOfCurrentPage == currentSection.sectionPages.Count - 1) 
            {
                return; 
            }

            // Go to the first page of the next section
            MagazineSection nextSection = magazineSections[magazineSections.IndexOf(currentSection) + 1];
            // If the next section has no pages, nothing is rendered; later sections are not
            // searched.
            if (nextSection.sectionPages != null && nextSection.sectionPages.Count > 0)
            {
                RenderPage(nextSection.sectionPages[0]);
                return;
            }
        }
        else
        {
            if (sectionIndex == -1) { return; }

            if (sectionIndex == 0 && indexOfCurrentPage == 0)
            {
                RenderCover();
                return;
            }

            // Go to the last page of the previous section
            MagazineSection previousSection = magazineSections.Take(sectionIndex).LastOrDefault(s => s.sectionPages != null && s.sectionPages.Count > 0);
            if (previousSection == null)
            {
                RenderCover();
                return;
            }
            RenderPage(previousSection.sectionPages.Last());
        }
    }

    private void RenderTabs()
    {
        bool first = true;
        // Keeps the first child of tabParent and destroys the rest; tabPrefab sits under this
        // parent and is deactivated at the end of this method.
        foreach (Transform child in tabParent)
        {
            if (!first)
            {
                Destroy(child.gameObject);
            }
            first = false;
        }

        foreach (Transform child in topTabParent)
        {
            Destroy(child.gameObject);
        }

        float verticalPosition = -110;
        int index = 0;

        renderedTabs = new();

        foreach (MagazineSection magSection in magazineSections)
        {
            // The skipped banlist section does not advance index, so tab colours and positions
            // stay contiguous.
            if (magSection.banlistSection && BanlistUtility.Banlist.Count == 0) { continue; }

            GameObject newTab = Instantiate(tabPrefab);
            // Activated before copying, because an earlier call left tabPrefab inactive.
            newTab.SetActive(true);

            foreach (TextMeshProUGUI text in newTab.GetComponentsInChildren<TextMeshProUGUI>())
            {
                text.text = LocalisationUtility.GetLocalisation(magSection.sectionTitle);
            }

            foreach (UnityEngine.UI.Image image in newTab.GetComponentsInChildren<UnityEngine.UI.Image>())
            {
                // Colours are picked by rendered-tab index, so tabColours needs an entry for every
                // tab shown.
                image.color = tabColours[index];
            }

            newTab.GetComponent<GenericUIButton>().selectEvent.AddListener(() => { TabClicked(magSection); });

            renderedTabs.Add(newTab.GetComponent<GenericUIButton>());

            newTab.transform.SetParent(tabParent, false);
            Vector3 newLocalPosition = newTab.transform.localPosition;
            newLocalPosition = Vector3.zero;
            // Each tab sits 110 units below the previous one: index 2 is at y = -220.
            newLocalPosition.y = index * verticalPosition;
            newTab.transform.localPosition = newLocalPosition;

            // The top tab is a display-only copy. Its button and collider are removed, it is
            // scaled to 1.31, and it stays hidden until a page of its section is rendered.
            GameObject topTab = Instantiate(newTab);
            Destroy(topTab.GetComponent<GenericUIButton>());
            Destroy(topTab.GetComponent<BoxCollider2D>());

            topTab.transform.SetParent(topTabParent, false);
            topTab.transform.localPosition = newLocalPosition;
            topTab.GetComponent<RectTransform>().localScale = new Vector3(1.31f, 1.31f, 1.31f);
            topTab.SetActive(false);
            magSection.TopTabForSection = topTab;

            magSection.TabForSection = newTab.GetComponent<DirectionalSelectableForController>();

            index++;
        }

        // Links the tabs for controller navigation: up and down go to the neighbouring tabs, and
        // right goes to the forward button.
        for (int i = 0; i < renderedTabs.Count; i++)
        {
            if (i != 0) { renderedTabs[i].upSelectionObject = renderedTabs[i - 1]; }
            if (i != renderedTabs.Count - 1) { renderedTabs[i].downSelectionObject = renderedTabs[i + 1]; }
            renderedTabs[i].rightSelectionObject = pageForwardButton;
        }

        SetForwardAndBackButtonLeftSelections();

        tabPrefab.SetActive(false);
    }

    private void RenderPage(MagazinePage pageToRender)
    {
        ClearRenderedPages();

        pageTexture.SetActive(true);
        // Each render adds 180 degrees, so the page texture switches between two orientations on
        // successive renders.
        pageTexture.transform.Rotate(new Vector3(0, 0, 180));

        // A new instance is made each time, so the stored template stays untouched and inactive.
        GameObject newPage = Instantiate(pageToRender.pagePrefab);
        newPage.transform.SetParent(pageParent.transform, false);
        newPage.transform.localPosition = Vector3.zero;
        newPage.SetActive(true);

        currentlyRenderedPage = pageToRender;

        MagazineSection section = null;
        foreach (MagazineSection magazineSection in magazineSections)
        {
            if (magazineSection == null) { continue; }
            
            if (magazineSection.TabForSection != null)
            {
                // The current section's tab is flagged skipOver, and
                // SetForwardAndBackButtonLeftSelections then passes over it.
                magazineSection.TabForSection.skipOver = magazineSection.sectionPages.Contains(pageToRender);
            }
            if (magazineSection.TopTabForSection != null)
            {
                magazineSection.TopTabForSection?.SetActive(magazineSection.sectionPages.Contains(pageToRender));
            }

            if (magazineSection.sectionPages.Contains(pageToRender))
            {
                section = magazineSection;
            }
        }

        // Only authored pages outside the banlist section get their first CardImageHandler filled,
        // always with card id 3.
        if (!pageToRender.SpecificSetPage && section != null && !section.banlistSection)
        {
            CardImageHandler handler = newPage.GetComponentInChildren<CardImageHandler>();
            if (handler != null)
            {
                handler.SetCard(GetCardById(3));
            }
        }

        SetForwardAndBackButtonLeftSelections();

        magazineRotate.StartAnimation();
    }

    private void ClearRenderedPages()
    {
        foreach (Transform child in pageParent)
        {
            Destroy(child.gameObject);
        }
    }

    private void RenderCover()
    {
        ClearRenderedPages();

        pageTexture.SetActive(false);

        GameObject newCover = Instantiate(magazineCoverPrefab);
        newCover.transform.SetParent(pageParent.transform, false);
        newCover.transform.localPosition = Vector3.zero;

        // TurnPage treats a null current page as the cover.
        currentlyRenderedPage = null;

        foreach (MagazineSection magazineSection in magazineSections)
        {
            magazineSection?.TopTabForSection?.SetActive(false);
        }
    }

    private void SetForwardAndBackButtonLeftSelections()
    {
        // Both page buttons lead left to the first tab not marked skipOver.
        pageForwardButton.leftSelectionObject = renderedTabs.First(t => !t.skipOver);
        pageBackButton.leftSelectionObject = renderedTabs.First(t => !t.skipOver);
    }
}
