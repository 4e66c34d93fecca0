/*
 * Fills a scroll container with the island player's deck, either to view it or to pick a card to
 * remove. Both views sort by power from high to low and break ties by ascending id. In the remove
 * view, each card's button calls RemoveCardFromDeck, which shows the shrunken deck with the plain
 * prefab and returns to the map after 1.3 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;

public class IslandViewDeckManager : MonoBehaviour {
    public List<GameObject> toEnableForState;

    public ScrollContainerLogic scrollContainer;
    public GameObject cardPrefab;
    public GameObject removeCardPrefab;
    public GameObject backButton;

    private InputManager inputManager;

    private void Awake() {
        inputManager = ManagerUtility.GetManager<InputManager>();
    }

    public void ViewPlayerDeck() {
        List<PhysicalCard> playerDeck = ManagerUtility.GetManager<CardGameIsland.IslandInventoryManager>().GetPlayerDeck();
        // LINQ sorts are stable, so the second sort keeps id order among equal powers. For
        // example, powers 3, 5, 5 with ids 7, 2, 9 come out as 5 (id 2), 5 (id 9), 3 (id 7).
        playerDeck = playerDeck.OrderBy(c => c.card.id).OrderByDescending(c => c.card.power).ToList();
        SetCardsForState(playerDeck, cardPrefab);
        backButton.SetActive(true);
        scrollContainer.SetupDirectionalControllerSelection(true);
    }

    public void ViewRemoveCardFromDeck() {
        List<PhysicalCard> playerDeck = ManagerUtility.GetManager<CardGameIsland.IslandInventoryManager>().GetPlayerDeck();
        playerDeck = playerDeck.OrderBy(c => c.card.id).OrderByDescending(c => c.card.power).ToList();
        SetCardsForState(playerDeck, removeCardPrefab, true);
        // The back button is hidden in this view, so the player has to pick a card to leave it.
        backButton.SetActive(false);
        scrollContainer.SetupDirectionalControllerSelection(true);
    }

    public void RemoveCardFromDeck(PhysicalCard card) {
        ManagerUtility.GetManager<CardGameIsland.IslandInventoryManager>().RemoveCardFromDeck(card);
        List<PhysicalCard> playerDeck = ManagerUtility.GetManager<CardGameIsland.IslandInventoryManager>().GetPlayerDeck();
        playerDeck = playerDeck.OrderBy(c => c.card.id).OrderByDescending(c => c.card.power).ToList();
        SetCardsForState(playerDeck, cardPrefab);
        // The delay leaves the updated deck on screen before the map state is set to wait for node
        // selection and the map returns.
        TimerUtility.AddTimer(1.3f, () => {
            ManagerUtility.GetManager<CardGameIsland.IslandMapManager>().CurrentState = CardGameIsland.IslandMapManager.MapState.WaitingForNodeSelection;
            ManagerUtility.GetManager<CardGameIsland.IslandManager>().ReturnToMap();
        });
    }

    public void SetCardsForState(List<PhysicalCard> toRender, GameObject prefabToUse, bool removeCardFromDeck = false) {
        // Destroy only takes effect at the end of the frame, so DetachChildren removes the old
        // cards from the section at once; otherwise they would still be there when the grid is
        // measured below.
        foreach (Transform child in scrollContainer.scrollingSectionObject.transform) {
            Destroy(child.gameObject);
        }

        scrollContainer.scrollingSectionObject.transform.DetachChildren();

        // Iterates over a copy, so changes to the passed list during the loop don't affect
        // rendering.
        foreach (PhysicalCard card in toRender.ToList()) {
            GameObject cardObject = Instantiate(prefabToUse);
            cardObject.GetComponentInChildren<CardImageHandler>().SetPhysicalCard(card);
            cardObject.transform.SetParent(scrollContainer.scrollingSectionObject.transform);
            // SetParent keeps world scale by default, so the scale is reset to match the
            // container.
            cardObject.transform.localScale = new Vector3(1f, 1f, 1f);

            if (removeCardFromDeck) {
                // Each listener captures its own loop card, so a button removes the card it shows.
                cardObject.GetComponentInChildren<ZenneTix.GenericUIButton>().selectEvent.AddListener(() => RemoveCardFromDeck(card));
            }
        }

        // The grid is recomputed only after all new children are in place.
        scrollContainer.DetermineGridValues(true);
        scrollContainer.mouseInside = true;
    }

    /// <summary>
    /// Only the back button is forced off when hiding; ViewPlayerDeck is what turns it on.
    /// </summary>
    public void ToggleState(bool toggle) {
        toEnableForState.ForEach(g => g.SetActive(toggle));

        if (!toggle) {
            backButton.SetActive(false);
        }
    }
}
