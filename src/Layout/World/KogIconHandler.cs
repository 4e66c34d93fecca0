/*
 * Each time this object is enabled, it shows the blocker if King of Games mode is on and hides it
 * if not.
 */
using UnityEngine;

public class KogIconHandler : MonoBehaviour
{
    public GameObject kogBlocker;

    private void OnEnable()
    {
        kogBlocker.SetActive(ManagerUtility.GetManager<KingOfGamesManager>().KingOfGamesEnabled);
    }
}
