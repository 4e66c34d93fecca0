/*
 * Lets the player pick a legendary card to take to the card game island. SetupCardsForSelection
 * fills the selector widgets. SelectLegendaryCardForCgi passes the choice on through
 * SceneCommunicatorUtility, saves the game and switches scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using ZenneTix;
using static Types;
using System.Linq;

public class CgiLegendaryCardManager : MonoBehaviour
{
    public List<LegendaryCardSelectorForCgi> selectors;
    public bool showLegendarySelectorScreen;
    public List<LegendaryCardUnlock> legendariesBroughtToCgi = new List<LegendaryCardUnlock>();

    public void SetupCardsForSelection()
    {
        List<LegendaryCard> legendaries = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards;
        // Selectors are matched to legendaries by index, so the selector list must be at least as
        // long as the legendary list.
        for (int i = 0; i < legendaries.Count; i++)
        {
            // A card is locked once its unlock condition has already been used to complete the
            // island.
            bool locked = ManagerUtility.GetManager<LegendaryCardManager>().LegendariesUsedToCompleteCgi.Any(l => legendaries[i].unlockCondition == l);
            selectors[i].SetupElement(legendaries[i], locked, legendariesBroughtToCgi.Contains(legendaries[i].unlockCondition));
        }
    }

    public void SelectLegendaryCardForCgi(LegendaryCard card)
    {
        SceneCommunicatorUtility.legendaryCardForCgi = card.unlockCondition;
        // The new turn is started before saving, so the saved state already includes it.
        ManagerUtility.GetManager<GameTurnManager>().StartNewTurn(true);
        ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
        SceneCommunicatorUtility.continueGame = false;
        SceneUtility.SwitchScene(SceneUtility.Scene.CardGameIsland, true);
    }
}
