/*
 * A button that also selects itself whenever the back input is pressed, on top of the base
 * button's update.
 */
using System.Linq;
using static Types;
using UnityEngine;
using ZenneTix;

public class IslandBackButtonHandler : GenericUIButton {
    public override void HandleUpdate() {
        base.HandleUpdate();

        if (inputManager.GetPressingBack()) {
            this.Select();
        }
    }
}
