/*
 * Switches between room state and decoration edit state on UIStateManager; in any other state,
 * selecting does nothing beyond the base button behaviour.
 */
namespace ZenneTix
{
    public class DecorationModeButton : GenericUIButton
    {
        public override void HandleSelection()
        {
            base.HandleSelection();

            if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.RoomState)
            {
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.EditDecorationsState);
            }
            else if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.EditDecorationsState)
            {
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
            }
        }
    }
}
