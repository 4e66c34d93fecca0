/*
 * Side-click area that asks UIStateManager to leave the current state; the manager is looked up on
 * the first selection and cached.
 */
using UnityEngine;

namespace ZenneTix
{
    public class CloseFocussedUICollider : GenericUIButton
    {

        private UIStateManager stateManager;

        public override void HandleSelection()
        {
            base.HandleSelection();

            if (stateManager == null)
            {
                stateManager = ManagerUtility.GetManager<UIStateManager>();
            }
            
            stateManager.TryToExitStateWithSideClick();
        }
    }
}
