/*
 * A button that selects itself on a left trigger press; presses are ignored while the island game
 * is paused.
 */
using System.Linq;
using static Types;
using UnityEngine;
using ZenneTix;

public class IslandViewDeckButtonHandler : GenericUIButton
{
    public override void HandleUpdate() {
        base.HandleUpdate();

        if (inputManager.GetLeftTriggerDown() && !ManagerUtility.GetManager<CardGameIsland.IslandManager>().paused) {
            this.Select();
        }
    }
}
