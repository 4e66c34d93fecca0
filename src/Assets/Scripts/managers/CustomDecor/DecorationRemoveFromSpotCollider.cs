/*
 * Removes the decoration from the spot collider on the parent object when this collider is
 * selected, and caches that lookup after the first use.
 */
using UnityEngine;

public class DecorationRemoveFromSpotCollider : WorldCollider
{
    private DecorationSpotCollider spotCollider;

    public override void HandleSelection() {
        base.HandleSelection();

        if (spotCollider == null) spotCollider = transform.parent.GetComponent<DecorationSpotCollider>();
        spotCollider.RemoveDecorationFromSpot();
    }
}
