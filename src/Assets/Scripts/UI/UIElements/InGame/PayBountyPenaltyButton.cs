/*
 * Selecting subtracts penalty from the inventory balance and then deactivates toDisable;
 * roomMangerGO is not read here.
 */
using UnityEngine;

namespace ZenneTix {
    public class PayBountyPenaltyButton : GenericUIButton {
        public decimal penalty;
        public GameObject toDisable;
        public GameObject roomMangerGO;

        public override void HandleSelection() {
            ManagerUtility.GetManager<InventoryManager>().SubtractBalance(penalty, false);
            toDisable.SetActive(false);
        }
    }
}
