/*
 * Continue button for a popup that returns the UI to room state; while a controller is active, it
 * also selects itself on an initial selection press.
 */
using UnityEngine;

namespace ZenneTix
{
    public class KoGPopupContinueButton : GenericUIButton
    {
        public GameObject parent;
        public override void HandleUpdate()
        {
            base.HandleUpdate();

            if (controllerManager.controllerActive && inputManager.SelectionInitialPress())
            {
                Select();
            }
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        }
    }
}
