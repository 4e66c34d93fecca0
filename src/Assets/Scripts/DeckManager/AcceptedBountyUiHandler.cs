/*
 * Fills one accepted-bounty entry: the reward and remaining-turn text, the complete button's
 * bounty data and colour, and one ticked name row per required card.
 */
#region

using System.Collections.Generic;
using ZenneTix;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class AcceptedBountyUiHandler : MonoBehaviour
{
    public GameObject      rewardGo;
    public GameObject      cardListGO;
    public GameObject      cardNamePrefab;
    public GameObject      completeButtonGo;
    public GameObject      timeLimitGo;

    public Color canTurnInColor;
    public Color cannotTurnInColor;

    //Runtime
    private bool focussed;

    public void SetupAcceptedBountyUI(Bounty bounty, GameObject bountyManager, List<bool> cardChecks,
                                      GameObject    hoverClone)
    {
        rewardGo.GetComponent<TextMeshProUGUI>().text
            = ToTextUtilities.GetMoneyToString(bounty.reward);

        // The unit is plural unless exactly one turn is left: 1 gives singular, while 0 or 3 give
        // plural.
        timeLimitGo.GetComponent<TextMeshProUGUI>().text
            = bounty.turnsUntilLimit + " " + ToTextUtilities.GetTurnUnit(bounty.turnsUntilLimit != 1);

        completeButtonGo.GetComponent<BountyCompleteButton>().bountyManagers = bountyManager;

        completeButtonGo.GetComponent<BountyCompleteButton>().bounty = bounty;

        // The bounty counts as fulfilled only when no check is false, so an empty list counts as
        // fulfilled. The same flag allows both turning in and focusing the button.
        bool bountyFulfilled = !cardChecks.Contains(false);

        completeButtonGo.GetComponent<BountyCompleteButton>().canBeFulfilled = bountyFulfilled;
        completeButtonGo.GetComponent<BountyCompleteButton>().canBeFocussed  = bountyFulfilled;

        if (bountyFulfilled)
            completeButtonGo.GetComponent<Image>().color = canTurnInColor;
        else
            completeButtonGo.GetComponent<Image>().color = cannotTurnInColor;





        // cardChecks is indexed in step with requiredCards, so it needs at least as many entries
        // or the indexer throws.
        for (int i = 0; i < bounty.requiredCards.Count; i++)
        {
            GameObject cardNameInstance = Instantiate(cardNamePrefab);


            cardNameInstance.GetComponent<CardNameUIElement>().SetPhysicalCardWithTick
            (
                bounty.requiredCards[i], bountyManager.transform.parent.gameObject,
                cardChecks[i], hoverClone
            );

            cardNameInstance.transform.SetParent(cardListGO.transform);
        }
    }
}
