/*
 * A button that selects itself on a right trigger press; presses are ignored while the island game
 * is paused.
 */
using System.Linq;
using static Types;
using UnityEngine;
using ZenneTix;

public class IslandViewMapButtonHandler : GenericUIButton
{
    public override void HandleUpdate() {
        base.HandleUpdate();

        if (inputManager.GetRightTriggerDown() && !ManagerUtility.GetManager<CardGameIsland.IslandManager>().paused) {
            this.Select();
        }
    }
}
