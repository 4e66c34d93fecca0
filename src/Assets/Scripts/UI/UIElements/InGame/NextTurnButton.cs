/*
 * Selecting this button switches the UI state manager to RoomState.
 */
namespace ZenneTix {
    public class NextTurnButton : GenericUIButton {
        public override void HandleSelection() {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        }
    }
}
