/*
 * Runs the legendary-ability panel of the card game: it shows the chosen legendary card, gates its
 * one-shot ability behind a confirm step, and then applies the card's effect to the board. Start
 * localises every ability description and then sets CurrentLegendary, which fills the name, the
 * description and both card views. Pressing the ability or confirm button, or the left shoulder on
 * a controller, goes through ToggleConfirmUseLegendary and then UseCurrentLegendaryAbility. That
 * method spends a warlock token, plays a six-second animation, and then runs the effect matching
 * currentLegendary on the shared player and opponent game states, mostly through chains of
 * staggered timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using Rewired.UI.ControlMapper;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CardGameIsland {
	public class CardGameLegendaryAbilityiesManager : MonoBehaviour {

		[Serializable]
		public class LegendaryCardAbilityMapping {
			public LegendaryCardUnlock legendaryType;
			public string abilityDescription;
			private string localisedAbilityDescription;
			public string LocalisedAbilityDescription { get => localisedAbilityDescription;
				set => localisedAbilityDescription = value; }
		}

		public List<LegendaryCardAbilityMapping> abilityMappings;

		public GenericUIButton useAbilityButton;

		public GenericUIButton confirmUseAbilityButton;

		public GenericUIButton backButton;

		/// <summary>
		/// Objects turned on to grey out the use button whenever the warlock token count is zero or
		/// less.
		/// </summary>
		public List<GameObject> useAbilityButtonGreyOut;

		public WorldObjectAnimate playerDeckAnimation;
		public WorldObjectAnimate opponentDeckAnimation;

		public TMPro.TextMeshProUGUI legendaryName;
		public TMPro.TextMeshProUGUI legendaryDescription;


		public LegendaryCardUiComponent legendaryUiComponent;
		public LegendaryCardUiComponent legendaryAnimationCard;
		public GameObject legendaryAnimationParent;

		/// <summary>
		/// Set only through ToggleConfirmUseLegendary. When true, the next shoulder press uses the
		/// ability instead of opening the confirm step.
		/// </summary>
		public bool confirmLegendaryButtonActive;

		private LegendaryCardUnlock currentLegendary;
		public LegendaryCardUnlock CurrentLegendary { get => currentLegendary;
			// Both First calls throw InvalidOperationException if abilityMappings or the legendary
			// card list has no entry for the value, so every unlock type that can be set needs a
			// mapping.
			set {
				currentLegendary = value;
				LegendaryCardAbilityMapping mapping = abilityMappings.First(m => currentLegendary == m.legendaryType);
				// Shows the localised text, so the mappings must be localised before this setter
				// runs. Start does that first for this reason.
				legendaryDescription.text = mapping.LocalisedAbilityDescription;
				legendaryName.text = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards
					.First(c => c.unlockCondition == currentLegendary).LocalisedName;
				legendaryUiComponent.SetLegendary(currentLegendary);
				legendaryAnimationCard.SetLegendary(currentLegendary);
			} }

		private ControllerManager controllerManager;
		private InputManager inputManager;
		
		private CardGameManager cardGameManager;
		private CardGameUiManager cardGameUiManager;

		private void Awake() {
			// Cached once here. The setter and a few other calls still look up their managers each
			// time.
			controllerManager = ManagerUtility.GetManager<ControllerManager>();
			inputManager = ManagerUtility.GetManager<InputManager>();
			cardGameManager = ManagerUtility.GetManager<CardGameManager>();
			cardGameUiManager = ManagerUtility.GetManager<CardGameUiManager>();
		}

		private void Start() {
			foreach (LegendaryCardAbilityMapping m in abilityMappings) {
				m.LocalisedAbilityDescription = LocalisationUtility.GetLocalisation(m.abilityDescription, false, false);
			}

			// Runs after the localisation loop above, so the description shown is already
			// translated.
			CurrentLegendary = SceneCommunicatorUtility.legendaryCardForCgi;
		}

		private void Update() {
			if (controllerManager.controllerActive) {
				// Controller input uses two presses: the first opens the confirm buttons when
				// CanUseAbility allows it, and the second uses the ability.
				if (!ManagerUtility.GetManager<IslandManager>().paused && inputManager.GetLeftShoulderDown()) {
					if (confirmLegendaryButtonActive) {
						UseCurrentLegendaryAbility();
					} else if (CanUseAbility()) {
						ToggleConfirmUseLegendary(true);
					}
				}
			}
		}

		public void UseCurrentLegendaryAbility() {
			// The token is spent and the buttons refresh at once. The effect itself waits until
			// the six-second animation timer below fires.
			legendaryAnimationParent.SetActive(true);
			ManagerUtility.GetManager<IslandInventoryManager>().WarlockTokens--;
			
			ToggleConfirmUseLegendary(false);
			UpdateLegendaryButtonStatus();
			
			ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("UseLegendaryAbility");
			
			TimerUtility.AddTimer(6, () => {
				legendaryAnimationParent.SetActive(false);
				switch (currentLegendary) {
					case LegendaryCardUnlock.GivenByPhantomMask: {
						float delay = 0;
						// Each foreach iteration captures its own toDiscard, so every timer acts
						// on a different card. Player cards start at 0, 0.4 and 0.8 seconds and
						// are discarded 0.6 seconds after their sword animation.
						foreach (PhysicalCard toDiscard in cardGameManager.playerGameState.creatures) {
							TimerUtility.AddTimer(0 + delay, () => {
								cardGameUiManager.GetAllPlayedCards().FirstOrDefault(c => c.cardInSpot && c.card.Equals(toDiscard))
									.PlaySwordAnimation();
								TimerUtility.AddTimer(.6f, () => {
									cardGameManager.playerGameState.DiscardFromBoard(toDiscard);
								});
							});

							delay += .4f;
						}

						// Opponent cards start at 0.2 and step by 0.4, so they fall between the
						// player's. With two creatures each, the swords play at 0, 0.2, 0.4 and
						// 0.6, and the opponent's cards leave 0.8 seconds later.
						delay = .2f;
						foreach (PhysicalCard toDiscard in cardGameManager.opponentGameState.creatures) {
							TimerUtility.AddTimer(0 + delay, () => {
								cardGameUiManager.GetAllPlayedCards().FirstOrDefault(c => c.cardInSpot && c.card.Equals(toDiscard))
									.PlaySwordAnimation();
								TimerUtility.AddTimer(.8f, () => {
									cardGameManager.opponentGameState.DiscardFromBoard(toDiscard, false);
								});
							});

							delay += .4f;
						}
						break;
					}
					case LegendaryCardUnlock.TalkToPostie: {
						float delay = 0;
						// The same staggered sword-and-discard sequence as the creature case,
						// applied to the support cards on both sides.
						foreach (PhysicalCard toDiscard in cardGameManager.playerGameState.supports) {
							TimerUtility.AddTimer(0 + delay, () => {
								cardGameUiManager.GetAllPlayedCards().FirstOrDefault(c => c.cardInSpot && c.card.Equals(toDiscard))
									.PlaySwordAnimation();
								TimerUtility.AddTimer(.6f, () => {
									cardGameManager.playerGameState.DiscardFromBoard(toDiscard);
								});
							});

							delay += .4f;
						}

						delay = .2f;
						foreach (PhysicalCard toDiscard in cardGameManager.opponentGameState.supports) {
							TimerUtility.AddTimer(0 + delay, () => {
								cardGameUiManager.GetAllPlayedCards().FirstOrDefault(c => c.cardInSpot && c.card.Equals(toDiscard))
									.PlaySwordAnimation();
								TimerUtility.AddTimer(.8f, () => {
									cardGameManager.opponentGameState.DiscardFromBoard(toDiscard, false);
								});
							});

							delay += .4f;
						}
						break;
					}
					case LegendaryCardUnlock.FillAllDecorationSlots: {
						TimerUtility.AddTimer(.2f, () => {
							// Swaps the decks through fresh copies so the two game states never
							// share one list, then rebuilds both deck views to match.
							List<PhysicalCard> temp = new List<PhysicalCard>(cardGameManager.playerGameState.deck);
							cardGameManager.playerGameState.deck = new List<PhysicalCard>(cardGameManager.opponentGameState.deck);
							cardGameManager.opponentGameState.deck = new List<PhysicalCard>(temp);
							
							cardGameUiManager.CreateDeck(true, cardGameManager.playerGameState.deck);
							cardGameUiManager.CreateDeck(false, cardGameManager.opponentGameState.deck);
							
							playerDeckAnimation.StartForwardAnimation();
							opponentDeckAnimation.StartForwardAnimation();
						});
						
						TimerUtility.AddTimer(.2f, () => { ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("NPCVoice11"); });
						// The same sound plays a second time 0.2 seconds later, with an extra
						// argument.
						TimerUtility.AddTimer(.4f, () => { ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("NPCVoice11", .7f); });
						break;
					}
					case LegendaryCardUnlock.MakeLotsOfMoney: {
						float delay = 0;
						// Each played card, on either side, becomes a mint copy of the most
						// powerful released card of its colour, one every 0.15 seconds: 0, 0.15
						// and 0.30 for three cards.
						foreach (PlayingCardHandler playedCard in cardGameUiManager.GetAllPlayedCards()) {
							TimerUtility.AddTimer(0 + delay, () => {
								PhysicalCard originalCard = playedCard.card;
								PhysicalCard replacementCard = CardLibraryManager.GeneratePhysicalCard(CardLibraryManager.GetMostPowerfulReleasedCardOfColour(originalCard.card.colour),CardCondition.Mint,1,false,false,1);
							
								playedCard.ToggleCardInSpot(true, replacementCard);
								playedCard.StartUpgradeParticles();
								// The replacement is written back into the game-state list at the
								// original card's index, so the state matches what the slot shows.
								if (playedCard.playerCard) {
									if (playedCard.support) {
										cardGameManager.playerGameState.supports[cardGameManager.playerGameState.supports.IndexOf(originalCard)] = replacementCard;
									} else {
										cardGameManager.playerGameState.creatures[cardGameManager.playerGameState.creatures.IndexOf(originalCard)] = replacementCard;
									}
								} else {
									if (playedCard.support) {
										cardGameManager.opponentGameState.supports[cardGameManager.opponentGameState.supports.IndexOf(originalCard)] = replacementCard;
									} else {
										cardGameManager.opponentGameState.creatures[cardGameManager.opponentGameState.creatures.IndexOf(originalCard)] = replacementCard;
									}
								}
							});

							delay += .15f;
						}
						break;
					}
					case LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard: {
						ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("TrumpetStampede");
						
						// Five fixed card ids are added to the player's hand as mint cards at 1.2,
						// 1.4, 1.6, 1.8 and 2.0 seconds.
						List<int> cardIds = new List<int>();
						cardIds.Add(0);
						cardIds.Add(11);
						cardIds.Add(19);
						cardIds.Add(99);
						cardIds.Add(105);

						float delay = 1.2f;
						foreach (int cardId in cardIds) {
							TimerUtility.AddTimer(0 + delay, () => {
								PhysicalCard generatedCard = CardLibraryManager.GeneratePhysicalCard(CardLibraryManager.GetCardById(cardId), CardCondition.Mint);
								cardGameManager.AddCardToHand(true, generatedCard);
							});
							delay += .2f;
						}
						
						break;
					}
					case LegendaryCardUnlock.GenerouslyFillARequest: {
						// Keeps the current modifier ability but passes the negated current
						// amount.
						cardGameManager.SetGameModifier(cardGameManager.CurrentModifierAbility, -cardGameManager.currentModifierAmount, 1.5f);
						break;
					}
				}
			});
		}

		public void UpdateLegendaryButtonStatus() {
			// Greys out and locks the use button when tokens are zero or fewer, and restores it
			// otherwise. UseCurrentLegendaryAbility calls this right after spending a token.
			if (ManagerUtility.GetManager<IslandInventoryManager>().WarlockTokens <= 0) {
				useAbilityButtonGreyOut.ForEach(g => g.SetActive(true));
				useAbilityButton.canBeSelected = false;
			} else {
				useAbilityButtonGreyOut.ForEach(g => g.SetActive(false));
				useAbilityButton.canBeSelected = true;
			}
		}

		public void ToggleConfirmUseLegendary(bool toggle) {
			confirmLegendaryButtonActive = toggle;
			confirmUseAbilityButton.gameObject.SetActive(toggle);
			backButton.gameObject.SetActive(toggle);
			// The confirm and back buttons take the use button's place, and the reverse happens
			// when the toggle is false.
			useAbilityButton.gameObject.SetActive(!toggle);
			
			// The mango button is hidden while confirming, and after that it shows only if
			// CanUseMango allows it.
			ManagerUtility.GetManager<CardGameUiManager>().mangoButtonParent.SetActive(!toggle && cardGameManager.CanUseMango());
			ManagerUtility.GetManager<CardGameTutorialManager>().CheckForMessageUpdate();
		}

		private bool CanUseAbility() {
			// Requires a nonzero token count, the main phase, the player's turn and the legendary
			// button parent active in the hierarchy. It is checked before the confirm step opens
			// from controller input.
			return ManagerUtility.GetManager<IslandInventoryManager>().WarlockTokens != 0 && cardGameManager.CurrentGameState == CardGameManager.CardGameState.MainPhase &&
				   cardGameManager.PlayersTurn && cardGameUiManager.legendaryButtonParent.activeInHierarchy;
		}
	}
}
