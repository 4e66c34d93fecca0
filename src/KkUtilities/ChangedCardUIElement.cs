using static Types;
using UnityEngine;

namespace KkUtilities
{
    /// <summary>
    /// One of the player's cards in the end of day summary whose market price changed, with its old and new price.
    /// </summary>
    public class ChangedCardUIElement : MonoBehaviour
    {
        public CardImageHandler cardImage;
        public CardPriceUiElement cardPrice;
        public GameObject priceUpIndicator;
        public GameObject priceDownIndicator;

        public void SetUp(ChangedCard changedCard, bool priceWentUp)
        {
            cardImage.SetPhysicalCard(changedCard.card);
            // Takes the new price first and the old price second.
            cardPrice.SetUpElementForComparison(changedCard.newPrice, changedCard.oldPrice);
            // Exactly one indicator is ever shown; a false flag, including an unchanged price,
            // shows the down indicator.
            priceUpIndicator.SetActive(priceWentUp);
            priceDownIndicator.SetActive(!priceWentUp);
        }
    }
}
