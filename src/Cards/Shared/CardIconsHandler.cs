/*
 * Sets three badges on a card view: one when the card is in current price news events, one when it
 * is on the banlist, and one when the physical card's condition is Used.
 */
using UnityEngine;

public class CardIconsHandler : MonoBehaviour
{
    public GameObject newspaperIcon;
    public GameObject banlistIcon;
    public GameObject taxFreeIcon;

    public void SetIconsForCard(Types.PhysicalCard card)
    {
        bool inNewspaper = ManagerUtility.GetManager<ChangeCardPriceManager>().CardIsInNewsEvents(card);
        bool onBanlist = BanlistUtility.CardIsOnBanlist(card.card);
        bool rip = card.condition == Types.CardCondition.Used;

        this.newspaperIcon.SetActive(inNewspaper);
        this.banlistIcon.SetActive(onBanlist);
        this.taxFreeIcon.SetActive(rip);
    }
}
