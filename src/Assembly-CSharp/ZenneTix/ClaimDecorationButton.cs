/*
 * Claims a season reward from a customer dialogue, either a decoration or a booster, whichever was
 * set last, because each setter clears the other. SetCustomer must be called before selection,
 * since both paths resume that customer's reward-selection event.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using static Types;
using UnityEngine;

namespace ZenneTix
{
	public class ClaimDecorationButton : GenericUIButton
	{
		public GameObject decorationManager;
		private bool claimingQueensLetter;

		private Decoration decoration;
		private Booster booster;

		private CustomerDialogue customerToReturnTo;

		public void SetDecoration(Decoration _dec)
		{
			this.booster = null;

			this.decoration = _dec;
			this.claimingQueensLetter = _dec.queensLetter;
		}

		public void SetBooster(Booster booster)
		{
			this.decoration = null;

			this.booster = booster;
		}

		public void SetCustomer(CustomerDialogue _customer)
		{
			this.customerToReturnTo = _customer;
		}

		public override void HandleSelection()
		{
			base.HandleSelection();

			if (decoration != null)
			{
				this.decorationManager.GetComponent<DecorationManager>().ClaimDecoration(decoration, false);
				this.customerToReturnTo.StartSpecificEvent("DeclanSelectSeasonReward.Start");
			}
			if (booster != null)
			{
				// The booster is wrapped in a single listing so the mail manager can render it
				// like letter contents before the open-booster state starts.
				List<MarketplaceListing> declanRewardBoosterListings = new List<MarketplaceListing>
				{
					new MarketplaceListing
					{
						booster = booster
					}
				};

				ManagerUtility.GetManager<MailManager>().openingDeclanBooster = true;

				ManagerUtility.GetManager<MailManager>().RenderLetterContents(declanRewardBoosterListings);

				ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.OpenBoosterState);

				UnityEvent tempEvent = new UnityEvent();
				// The callback fires when the UI returns to RoomState and resumes the dialogue
				// through a near-zero timer, so the dialogue starts on a later timer tick rather
				// than during the state change itself.
				tempEvent.AddListener(() =>
				{
					TimerUtility.AddTimer(new TimerUtility.Timer(0.000001f, () =>
					{
						this.customerToReturnTo.StartSpecificEvent("DeclanSelectSeasonReward.Start");
					}, false));
				});
				ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(new List<UnityEvent> { tempEvent }, UIStateManager.UIStateType.RoomState);
			}
		}
	}
}
