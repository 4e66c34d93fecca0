/*
 * Returns from the shipping view to the marketplace listings when selected or when back is
 * pressed.
 */
using UnityEngine;

namespace ZenneTix
{
	public class CloseShippingButton : GenericUIButton
	{
		public GameObject toDisableGO;
		public GameObject marketplaceScrollingSection;

		public override void HandleSelection()
		{
			this.BackToListings();
		}

		public override void Update()
		{
			base.Update();
			// This is checked every frame, so back input works even without focus on the button.
			if (inputManager.IsGoingBack())
			{
				this.BackToListings();
			}
		}

		private void BackToListings()
		{
			this.marketplaceScrollingSection.SetActive(true);
			this.toDisableGO.SetActive(false);
		}
	}
}
