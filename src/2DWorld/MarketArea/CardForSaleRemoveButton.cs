/*
 * A text button on a market listing that dims itself and turns red while focused. When selected,
 * it asks CardsForSaleManager to take that listing's card off sale.
 */
using UnityEngine;
using TMPro;

public class CardForSaleRemoveButton : WorldCollider
{
    public GameObject cardForSaleManager;
    public GameObject parent;
    Color defaultColor;
    private void Awake() {
        base.Awake();
        defaultColor = GetComponent<TextMeshPro>().color;
        // Only the alpha changes: the text keeps its colour at 60% opacity, and HandleFocusEnd
        // restores that dimmed colour.
        defaultColor.a = 0.6f;
        GetComponent<TextMeshPro>().color = defaultColor;
    }

    Color focusColor = Color.red;
    public override void HandleFocusStart() {
        base.HandleFocusStart();
        GetComponent<TextMeshPro>().color = focusColor;
    }

    public override void HandleFocusEnd() {
        base.HandleFocusEnd();
        GetComponent<TextMeshPro>().color = defaultColor;
    }

    public override void HandleSelection() {
        base.HandleSelection();
        // The card comes from the CreateCardForSale on parent, so parent must carry that
        // component.
        cardForSaleManager.GetComponent<CardsForSaleManager>().RemoveCardFromSale(
            parent.GetComponent<CreateCardForSale>().GetListing().card, true);
    }
    
}
