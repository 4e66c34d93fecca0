/*
 * Closes the owned cards panel through its UI manager when the button is selected.
 */
using static Types;
using UnityEngine;

namespace ZenneTix
{
	public class CloseOwnedCardsButton : GenericUIButton
	{
		public override void HandleSelection()
		{
			ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, true, false, true, false, false);
		}
	}
}
