using UnityEngine;

/// <summary>
/// The collider on a booster laid out for a booster draft: shows its prompt as a tooltip and picks the booster when selected.
/// </summary>
public class DraftBoosterHandler : WorldCollider
{
    public GameObject boosterObject;

    public override void HandleSelection()
    {
        base.HandleSelection();
        ManagerUtility.GetManager<BoosterDraftManager>().BoosterSelected(boosterObject);
    }
}
