using UnityEngine;

namespace ZenneTix
{
	/// <summary>
	/// Unlike AttributeBountyUIHandler, this does not call base.HandleSelection.
	/// </summary>
	public class CloseAcceptedBountiesButton : GenericUIButton
	{
		// Button to optionally store and work on the currently accepted bounties
		public override void HandleSelection()
		{
			ManagerUtility.GetManager<AcceptedBountiesUiManager>().ToggleBounties(false, true, false);
		}
	}
}
