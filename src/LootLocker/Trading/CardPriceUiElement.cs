/*
 * Fills one price row. SetUpElement writes a single price, while SetUpElementForComparison also
 * writes a comparison price and colours the main price by direction. Both first run a one-time
 * setup that records the current layout and derives alternate sizes, positions and caret
 * rotations.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardPriceUiElement : MonoBehaviour
{
    public TextMeshProUGUI price;
    public TextMeshProUGUI purchasedPrice;
    public RectTransform parentTransform;

    public Sprite minorChange;
    public Sprite midChange;
    public Sprite bigChange;

    private Vector3 positiveCaretRotation;
    private Vector3 negativeCaretRotation;

    private Vector3 textPositionNoChange;
    private Vector3 textPositionChange;

    private Vector2 noChangeParentSize;
    private Vector2 changeParentSize;
    private Vector2 noChangeParentPos;
    private Vector2 changeParentPos;

    private bool initialized = false;

    /// <summary>
    /// The current layout is stored as the "change" values, and the "no change" values subtract
    /// constants from it. For example, a parent 400 wide gives a no-change width of 300, the parent
    /// x moves 2.8 left, and the price text moves 9 left. Caret rotations are 0 and 180 degrees
    /// about z.
    /// </summary>
    private void CheckForInitialization()
    {
        if(!initialized)
        {
            float purchaseTextPosChange = 100f;

            float parentPosChange = 2.8f;

            float parentColWidth = 9f;

            positiveCaretRotation = Vector3.zero;
            negativeCaretRotation = Vector3.zero;
            negativeCaretRotation.z += 180;


            changeParentSize = this.parentTransform.sizeDelta;
            noChangeParentSize = changeParentSize;
            noChangeParentSize.x -= purchaseTextPosChange;

            changeParentPos = this.parentTransform.localPosition;
            noChangeParentPos = this.parentTransform.localPosition;
            noChangeParentPos.x -= parentPosChange;

            textPositionChange = price.transform.localPosition;
            textPositionNoChange = textPositionChange;
            textPositionNoChange.x -= parentColWidth;

            initialized = true;
        }
    }

    public void SetUpElementForComparison(decimal mainPrice, decimal priceToCompareAgainst)
    {
        this.CheckForInitialization();

        price.text = ToTextUtilities.GetMoneyToString(mainPrice);

        purchasedPrice.text = ToTextUtilities.GetMoneyToString(priceToCompareAgainst);

        // A main price above the comparison is coloured positive, below it negative, and equal
        // neutral. For example, 12.00 against 10.00 is positive.
        if(priceToCompareAgainst < mainPrice)
        {
            price.color = ToTextUtilities.GetPositiveColour();
        }
        else if(priceToCompareAgainst > mainPrice)
        {
            price.color = ToTextUtilities.GetNegativeColour();
        }
        else
        {
            price.color = ToTextUtilities.GetNeutralColour();
        }
    }

    public void SetUpElement(decimal mainPrice)
    {
        this.CheckForInitialization();

        this.price.text = ToTextUtilities.GetMoneyToString(mainPrice);
    }
}
