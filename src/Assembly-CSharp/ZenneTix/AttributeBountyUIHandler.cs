/*
 * Shows one attribute bounty as a drop target for a dragged card, and turns a legitimate card into
 * a completed bounty. SetUpAttributeBountyUI must run first: it stores the bounty and the board
 * that the focus and completion code read, and builds the description lines from the bounty's
 * attributes. While a dragged card hovers, HandleFocusStart shows legitimate or illegitimate
 * feedback and a rep gain or loss marker, and HandleFocusEnd hides all of it again. A mouse drop
 * (HandleFocusUpdate) or a controller selection (HandleSelection) calls TryCompleteBounty. That
 * removes the card from the inventory, plays the animation and, after timers, asks the board to
 * complete the bounty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZenneTix
{
	public class AttributeBountyUIHandler : GenericUIButton
	{
		public GameObject timeLimit;
		public GameObject reward;
		public GameObject descriptiveLine;
		public GameObject largeDescriptiveLine;
		public GameObject dropCardHereText;
		public GameObject cardFeedbackParent;
		public GameObject animatedCard;
		public GameObject completeTick;

		public List<GameObject> legitimateCardObjects;
		public List<GameObject> illegitimateCardObjects;

		public TextMeshProUGUI repModText;

		private AttributeBounty bounty;
		private BountyBoard bountyBoard;
		private float attributeWidth = 200f;

		public override void HandleSelection()
		{
			base.HandleSelection();

			// Only the controller path completes here; with a mouse, the drop is detected in
			// HandleFocusUpdate instead.
			if (controllerManager.controllerActive)
			{
				TryCompleteBounty();
			}
		}

		public override void HandleFocusStart()
		{
			base.HandleFocusStart();

			if (cursorManager.draggingPhysicalCard)
			{
				PhysicalCard card = cursorManager.currentlyDraggingCard;

				ToggleCardFeedback(true);

				// TryCompleteBounty runs the same check when the card is dropped, so this preview
				// matches the actual outcome.
				bool legit = BountyBoard.CheckIfCardIsLegitimate(card, this.bounty);

				foreach (var g in legitimateCardObjects)
				{
					g.SetActive(legit);
				}

				foreach (var g in illegitimateCardObjects)
				{
					g.SetActive(!legit);
				}

				// The marker is hidden before the rep is worked out, so a repMod of exactly zero
				// leaves it hidden because neither branch below runs.
				DisableAllRepFeedback();

				if (legit)
				{
					// The rep change depends on the card's current price, so the same card can
					// show gain or loss at different times.
					int repMod = ManagerUtility.GetManager<BountyBoard>().DetermineRepForFulfillingBounty(this.bounty, CardPriceManager.GetCardPrice(card));

					if (repMod > 0)
					{
						repModText.transform.parent.gameObject.SetActive(true);
						repModText.text = "+" + LocalisationUtility.GetLocalisation("Rep", true, false);
						repModText.color = ToTextUtilities.GetPositiveColour();
					}

					if (repMod < 0)
					{
						repModText.transform.parent.gameObject.SetActive(true);
						repModText.text = "-" + LocalisationUtility.GetLocalisation("Rep", true, false);
						repModText.color = ToTextUtilities.GetNegativeColour();
					}
				}

				// The cancel-drag icon goes to 75% of the screen width and 10% of the screen
				// height above this bounty; e.g. a 1920x1080 screen with the bounty at y 500 gives
				// (1440, 608).
				Vector3 pos = this.transform.position;
				Vector2 screen = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();
				pos.x = 0.75f * screen.x;
				pos.y = pos.y + (0.1f * screen.y);

				ManagerUtility.GetManager<CancelDragIconManager>().SetPosition(pos);
			}
		}

		private void ToggleCardFeedback(bool toggle)
		{
			this.cardFeedbackParent.SetActive(toggle);
			this.dropCardHereText.SetActive(!toggle);
		}

		private void DisableAllRepFeedback()
		{
			this.repModText.transform.parent.gameObject.SetActive(false);
		}

		public override void HandleFocusEnd()
		{
			base.HandleFocusEnd();

			this.ToggleCardFeedback(false);

			DisableAllRepFeedback();

			foreach (var g in legitimateCardObjects)
			{
				g.SetActive(false);
			}

			foreach (var g in illegitimateCardObjects)
			{
				g.SetActive(false);
			}

			ManagerUtility.GetManager<CancelDragIconManager>().DisableIcon();
		}

		public override void HandleFocusUpdate()
		{
			base.HandleFocusUpdate();

			if (controllerManager.controllerActive)
			{
				// Pressing back while focused drops the dragged card, clears this feedback and
				// returns to the room state.
				if (inputManager.GetPressingBack())
				{
					cursorManager.StopDraggingPhysicalCard();
					HandleFocusEnd();
					ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
					ManagerUtility.GetManager<CancelDragIconManager>().DisableIcon();
				}
			}

			if (!controllerManager.controllerActive)
			{
				// Either a drop reported last frame or a released select button while still
				// dragging counts as dropping onto this bounty, because this only runs while the
				// bounty has focus.
				if (cursorManager.droppedCardLastFrame || (cursorManager.draggingPhysicalCard && inputManager.GetSelectionUnpressed()))
				{
					TryCompleteBounty();
				}
			}
		}

		private void TryCompleteBounty()
		{
			// An illegitimate card does nothing here and leaves the drag as it is.
			PhysicalCard card = cursorManager.currentlyDraggingCard;

			if (BountyBoard.CheckIfCardIsLegitimate(card, this.bounty))
			{
				this.StartCompletionAnimation(card);
			}
		}

		private void StartCompletionAnimation(PhysicalCard card)
		{
			// we take from a clone as sometimes it's not taking the right one.
			PhysicalCard golden = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().First((PhysicalCard c) => c.Equals(card));
			// The inventory entry that equals the dragged card is removed, not the dragged
			// reference; First throws if no inventory card matches.
			ManagerUtility.GetManager<InventoryManager>().RemoveCardFromInventory(golden, true);
			this.animatedCard.SetActive(true);
			this.animatedCard.GetComponentInChildren<CardImageHandler>().SetPhysicalCard(card);

			// The time of the curve's last key is the animation length, so the tick appears just
			// as the card animation finishes.
			float animationTime = animatedCard.GetComponent<UIElementAnimate>().curve.keys.Last().time;

			ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear3");

			// Chained timers: the tick and whoosh play at the end of the animation, Request_SFX
			// 0.05 s later, and CompleteBounty 0.5 s after the tick; e.g. a curve ending at 1.2 s
			// completes the bounty 1.7 s after the drop.
			TimerUtility.AddTimer(animationTime, () =>
			{
				this.completeTick.SetActive(true);
				ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whoosh");
				TimerUtility.AddTimer(0.05f, () => ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Request_SFX", 0.8f), false);
				TimerUtility.AddTimer(0.5f, () => this.bountyBoard.CompleteBounty(this.bounty, card), false);
			}, false);
		}

		public void SetUpAttributeBountyUI(AttributeBounty _bounty, GameObject bountyManagerObject)
		{
			bountyBoard = bountyManagerObject.GetComponent<BountyBoard>();
			this.bounty = _bounty;

			this.reward.GetComponent<TextMeshProUGUI>().text = ToTextUtilities.GetMoneyToString(_bounty.reward, false, true);
			// The turn unit is plural for every limit except exactly 1.
			this.timeLimit.GetComponent<TextMeshProUGUI>().text = _bounty.timeLimit.ToString() + " " + ToTextUtilities.GetTurnUnit(_bounty.timeLimit != 1);

			string descriptiveLineText;

			string spacing = "         ";

			// in order of priority of attributes due to line space restraints
			// "a {rarity} {shiny} {colour} card
			// "with {ability}"
			// "from set {set}
			// "in {power}"
			// "in {condition} condition"

			// "a rare blue card from Set A with Psychic effect in 190+ power"

			string good = "";

			string rare = "";

			// The loop breaks after the first element, so only the first rarity is read; Uncommon
			// shows "Rare or Uncommon", Rare shows "Rare", and any other value leaves the text
			// empty.
			foreach (CardRarity r in _bounty.rarities)
			{
				// don't want multiple lines
				if (r == CardRarity.Uncommon)
				{
					rare = LocalisationUtility.GetLocalisation("<b>Rare</b> or <b>Uncommon</b>", false, true);
				}
				else if (r == CardRarity.Rare)
				{
					rare = "<b>" + LocalisationUtility.GetLocalisation("Rare", false, true) + "</b>";
				}
				break;
			}

			string colour = "";

			// Only the first colour is shown.
			if (_bounty.colours.Count > 0)
			{
				colour = "<b>" + LocalisationUtility.GetLocalisation(_bounty.colours[0].ToString(), false, true) + "</b>";
			}

			string shiny = "";

			if (_bounty.shiny)
			{
				shiny = "<b>" + LocalisationUtility.GetLocalisation("Shiny", false, true) + "</b>";
			}

			// ("rare", "shiny", "blue")
			good = LocalisationUtility.GetLocalisation("A {rarities}{shiny}{colour}card", false, false).Replace("{rarities}", rare).Replace("{shiny}", shiny).Replace("{colour}", colour);

			// "A rare blue card"
			descriptiveLineText = good;

			this.descriptiveLine.GetComponent<TextMeshProUGUI>().text = descriptiveLineText;

			if (_bounty.abilityIds.Count > 0)
			{
				// The leading spacing leaves room for the icon in child 0, which shows the first
				// ability's sprite.
				var ability = this.CreateNewLine((spacing + LocalisationUtility.GetLocalisation("with {ability}", false, false)).Replace("{ability}", "<b>" + CardLibraryManager.GetAbilityById(_bounty.abilityIds[0]).LocalisedName + "</b>"));
				ability.transform.GetChild(0).gameObject.SetActive(true);
				ability.transform.GetChild(0).GetComponent<Image>().sprite = CardLibraryManager.GetAbilitySprite(_bounty.abilityIds[0]);
			}

			// A minPower of -1 means there is no power requirement, so no line is added.
			if (_bounty.minPower != -1)
			{
				var minPower = this.CreateNewLine((LocalisationUtility.GetLocalisation("with {power} power", false, false)).Replace("{power}", string.Format("<b>{0}+</b>", _bounty.minPower)));
			}

			if (_bounty.conditions.Count > 0)
			{
				var minPower = this.CreateNewLine((LocalisationUtility.GetLocalisation("in {condition} condition", false, false)).Replace("{condition}", "<b>" + LocalisationUtility.EnumToLocalisedString(_bounty.conditions[0]) + "</b>"));
			}

			if (_bounty.set != null)
			{
				// The set line is cloned from the large template; its second child shows the first
				// character of the localised set name.
				var setLine = this.CreateNewLine((spacing + LocalisationUtility.GetLocalisation("from set {setName}", false, false)).Replace("{setName}", "<b>" + _bounty.set.LocalisedName + "</b>"), true);
				setLine.transform.GetChild(1).gameObject.SetActive(true);
				setLine.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = _bounty.set.LocalisedName[0].ToString();
			}

			// The large template is destroyed only after any set line has been cloned from it, so
			// setup runs once per handler: a second call could not clone a set line.
			Destroy(this.largeDescriptiveLine);
		}

		private GameObject CreateNewLine(string lineText, bool largeDescriptiveLine = false)
		{
			var clone = Instantiate(largeDescriptiveLine ? this.largeDescriptiveLine : this.descriptiveLine);
			// Clones share the parent of descriptiveLine, so they stack after it in creation
			// order: ability, power, condition, set.
			clone.transform.SetParent(this.descriptiveLine.transform.parent);
			clone.GetComponent<TextMeshProUGUI>().text = lineText;
			return clone;
		}
	}
}
