/*
 * Controls whether the bargain bin is available and what a sale pays. Setting BargainBinUnlocked
 * swaps the bin object with the bird stand. The sale stands' downward controller navigation points
 * at the bin only while it is unlocked. Selling a card removes it from the inventory and adds a
 * fixed 0.1 to the balance.
 */
using UnityEngine;
using ZenneTix;
using KkUtilities;

public class BargainBinManager : MonoBehaviour
{
    public GameObject bargainBinObject;
    public GameObject bargainBinCanBeFocussedIndicator;
    public GameObject birdStand;
    public DirectionalSelectableForController binSelectable;

    public readonly int minTurnForBargainBin = 35;
    
    private readonly decimal moneyFromBargainBin = 0.1M;
    private bool bargainBinUnlocked;

    private void Awake()
    {
        // Dev builds unlock the bin from the start.
        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Dev)
        {
            BargainBinUnlocked = true;
        }
    }

    public bool BargainBinUnlocked
    {
        get => bargainBinUnlocked;
        set
        {
            bargainBinUnlocked = value;
            bargainBinObject.SetActive(bargainBinUnlocked);
            birdStand.SetActive(!bargainBinUnlocked);
        }
    }


    public void ToggleDownSelectableForStands(bool toggle)
    {
        foreach (var standGameObject in ManagerUtility.GetManager<CardsForSaleManager>().cardDisplays)
        {
            var selectable = standGameObject.GetComponent<DirectionalSelectableForController>();

            // The link is cleared when toggle is false or the bin is locked, so navigation never
            // points at a hidden bin.
            selectable.downSelectionObject = toggle && BargainBinUnlocked 
                ? binSelectable 
                : null;
        }
    }

    public void ToggleCanBeFocussed(bool toggle)
    {
        // Hiding waits 0.01 seconds on a timer, while showing happens at once. The deferred lambda
        // captures toggle, which is false on that branch.
        if (!toggle)
        {
            TimerUtility.AddTimer(0.01f, () =>
            {
                bargainBinCanBeFocussedIndicator.SetActive(toggle);
                binSelectable.gameObject.SetActive(toggle);
            });
        }
        else
        {
            bargainBinCanBeFocussedIndicator.SetActive(toggle);
            binSelectable.gameObject.SetActive(toggle);
        }
    }

    public void CardAddedToBargainBin(Types.PhysicalCard card)
    {
        ManagerUtility.GetManager<InventoryManager>().RemoveCardFromInventory(card, true);
        ManagerUtility.GetManager<InventoryManager>().AddBalance(moneyFromBargainBin);
    }
}
