/*
 * Holds the two text fields that show a checkout shop's name and discount.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class CheckoutShopHandler : MonoBehaviour
{
    public TextMeshProUGUI shopName;
    public TextMeshProUGUI shopDiscount;

}
