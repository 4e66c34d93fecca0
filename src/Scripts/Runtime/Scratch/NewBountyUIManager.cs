/*
 * Holds a bounty scroll area, a listing prefab and a BountyBoard field; OnEnable and
 * ReRenderBounties have empty bodies.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewBountyUIManager : MonoBehaviour
{
    public GameObject bountyScrollingSection;
    public GameObject bountyListingPrefab;

    private BountyBoard bountyBoard;

    private void OnEnable()
    {
    }

    public void ReRenderBounties()
    {
    }
}
