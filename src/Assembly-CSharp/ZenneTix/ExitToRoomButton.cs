/*
 * Switches the UI back to the room state when selected.
 */
using UnityEngine;

namespace ZenneTix
{
	public class ExitToRoomButton : GenericUIButton
	{
		public override void HandleSelection()
		{
			ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
		}
	}
}
