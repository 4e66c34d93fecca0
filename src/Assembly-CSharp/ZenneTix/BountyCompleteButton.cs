/*
 * Button holding a bounty, a managers object and a fulfillable flag, with no selection action.
 */
using static Types;
using UnityEngine;

namespace ZenneTix
{
	public class BountyCompleteButton : GenericUIButton
	{
		public GameObject bountyManagers;
		public Bounty bounty;
		public bool canBeFulfilled;

		public override void HandleSelection()
		{
		}
	}
}
