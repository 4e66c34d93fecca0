using CardGameDef.Unity;
using System.Linq;
using Types;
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
