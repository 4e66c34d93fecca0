using System.Collections.Generic;
using static Types;
using UnityEngine;

namespace KkUtilities
{
    /// <summary>
    /// Notices when the shop is stuck (no cards to sell, no parcels to open and too little money to restock)
    /// and supplies the rescue phone call, after which a care package of boosters is posted.
    /// </summary>
    public class FailStateManager : MonoBehaviour
    {
        public NpcScript failStateScript;
        public float failStateBalance;
        public int nBoostersInCarePackage;

        public bool IsInFailState()
        {
            InventoryManager inventoryManager = ManagerUtility.GetManager<InventoryManager>();
            MailManager mailManager = ManagerUtility.GetManager<MailManager>();

            return inventoryManager.GetPlayerCards().Count == 0
                   && mailManager.GetIncomingMail().Count == 0
                   && mailManager.GetRecievedMail().Count == 0
                   && inventoryManager.GetBalance() < (decimal)failStateBalance;
        }

        public NpcScript GetFailStateEvent()
        {
            return failStateScript;
        }

        public void RecieveFailStateCarePackage()
        {
            List<MarketplaceListing> boosters = new List<MarketplaceListing>();
            for (int i = 0; i < nBoostersInCarePackage; i++)
            {
                Set set = RandomUtility.SelectRandomElementFromList(CardLibraryManager.GetReleasedSets());
                boosters.Add(new MarketplaceListing { booster = BoosterUtility.CreateBooster(set) });
            }

            ManagerUtility.GetManager<MailManager>().AddMail(new Types.MailItem
            {
                contents = boosters,
                maxTurnsToArrive = 1,
                turnsToArrive = 1
            });
        }
    }
}
