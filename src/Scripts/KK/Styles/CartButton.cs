/*
 * Switches a shop card's cart button between its in-cart tick and its cart icon, and shows or
 * hides its background while the card is focused.
 */
using ZenneTix;
using UnityEngine;

public class CartButton : MonoBehaviour
{
    public ShopCardCollider shopCardCollider;
    public GameObject tickImage;
    public GameObject cartImage;
    public System.Collections.Generic.List<UnityEngine.UI.Image> backgroundImages;

    bool inCart;

    public void ToggleInCartUI(bool toggle)
    {
        inCart = toggle;

        tickImage.SetActive(toggle);
        cartImage.SetActive(!toggle);
        // Needs at least two background images; the second one takes the negative colour while in
        // the cart and the positive colour otherwise.
        backgroundImages[1].color = inCart ? ToTextUtilities.GetNegativeColour() : ToTextUtilities.GetPositiveColour();
    }

    public void ToggleParentFocus(bool toggle)
    {
        // While the card is in the cart, the button keeps its visuals whatever the focus.
        if (inCart == false)
        {
            foreach (UnityEngine.UI.Image image in backgroundImages)
            {
                image.gameObject.SetActive(toggle);
            }
            cartImage.SetActive(toggle);
        }
    }
}
