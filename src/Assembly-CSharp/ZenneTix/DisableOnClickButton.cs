/*
 * Hides the assigned GameObject when the button is selected.
 */
using UnityEngine;

namespace ZenneTix
{
	public class DisableOnClickButton : GenericUIButton
	{
		public GameObject toDisableGO;

		public override void HandleSelection()
		{
			this.toDisableGO.SetActive(false);
		}
	}
}
