/*
 * Swaps the Harry character to the phone while this object is enabled, and sends him back to the
 * counter on disable unless human Giuseppe is serving.
 */
using UnityEngine;

public class PhoneCallManager : MonoBehaviour
{
    public HarryManager harryManager;

    private void OnEnable()
    {
        harryManager.SwitchHarryState(HarryManager.HarryState.AtPhone);
    }
    private void OnDisable()
    {
        harryManager.DisableAllHarries();
        if(!ManagerUtility.GetManager<GiuseppeHumanManager>().HumanGiuseppeServing)
            harryManager.SwitchHarryState(HarryManager.HarryState.AtCounter);
    }
}
