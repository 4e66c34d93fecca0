/*
 * Drives the on-screen side of a two-player card game: the player's fanned hand, dragging cards
 * onto creature and support areas, phase and turn banners, the creature-against-creature battle
 * sequence, deck, discard and trophy piles, and the end-of-game screens. Game and battle data live
 * in CardGameManager and CardBattleManager, which this class reads; its public methods are the
 * entry points for those managers and for UI buttons. A battle runs as a small state machine in
 * CurrentBattleState, whose setter re-evaluates buttons and focus each time it changes. Much of
 * the sequencing rests on TimerUtility delays and coroutines, so changing one delay can reorder
 * visible steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KkUtilities;
using ZenneTix;
using static NPCUtility;
using static Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CardGameIsland
{
    /// <summary>
    /// Manager references are only resolved in Awake, so the property setters and public methods
    /// below must not run before this component's Awake has completed.
    /// </summary>
    public class CardGameUiManager : MonoBehaviour
    {
        #region Variables
        
        #region Cards in Hand
        [Header("Cards in Hand")]
        public GameObject cardInHandPrefab;
        /// <summary>
        /// Starts at float.MaxValue so AlignCardsInHand does nothing until
        /// RecalculateCardsInHandGoalPositions resets it to 0. From then on it counts up by
        /// Time.deltaTime until it passes the time of the curve's last key, which ends the hand
        /// animation.
        /// </summary>
        private float currentHandAnimationTimer = float.MaxValue;
        /// <summary>
        /// Start and goal pose for every card in the player's hand. The list is rebuilt from
        /// scratch on each hand change, and entries whose card object has since been destroyed are
        /// skipped during the lerp.
        /// </summary>
        private List<GoalCardTransform> currentCardHandGoals = new List<GoalCardTransform>();
        /// <summary>
        /// Evaluated at the seconds elapsed since the last layout change; the result is the lerp
        /// factor between each card's starting and goal pose, and the time of its last key is the
        /// length of the whole animation.
        /// </summary>
        public AnimationCurve handAnimationCurve;

        #endregion Cards in Hand

        #region General

        [Header("General")]
        public GameObject interactionGreyOut;
        /// <summary>
        /// Checked by CancelCurrentAction in the main phase: while this is visible, cancelling
        /// closes the legendary confirmation.
        /// </summary>
        public GameObject confirmLegendaryButtonParent;
        /// <summary>
        /// Toggled by the drag setter, SwitchCardGameState and ToggleMangoMode; each applies its
        /// own conditions, so its state depends on which of them ran last.
        /// </summary>
        public GameObject legendaryButtonParent;
        bool playerCanInteract = false;
        public bool PlayerCanInteract
        {
            get => playerCanInteract; set
            {
                playerCanInteract = value;
            }
        }
        /// <summary>
        /// True while a card is held, whether it is dragged by mouse or carried with a controller.
        /// Many visibility rules below hide buttons while this is true.
        /// </summary>
        public bool IsCurrentlyDraggingCard => currentlyDraggingCard != null;
        public GameObject cancelButton;
        CursorManager cursorManager;

        #endregion General

        #region Cards in Focus
        
        [Header("Cards in Focus")]
        CardInHandCollider currentlyFocussedCard;
        /// <summary>
        /// Remembers the most recent non-null focus so a controller can return to it after focus
        /// was cleared.
        /// </summary>
        CardInHandCollider lastFocussedCard;
        public CardInHandCollider CurrentlyFocussedCard
        {
            get => currentlyFocussedCard; set
            {
                currentlyFocussedCard = value;
                // Only non-null values are stored, so clearing the focus keeps lastFocussedCard
                // intact for GetCardInHandToFocus to restore later.
                if (CurrentlyFocussedCard != null)
                {
                    lastFocussedCard = currentlyFocussedCard;
                }
            }
        }


        /// <summary>
        /// Hand cards currently under the mouse cursor, filled by AddCardToFocus and pruned by
        /// RemoveCardFromFocus. CheckCurrentHandCardFocus picks the one nearest the cursor
        /// horizontally from this list.
        /// </summary>
        private List<CardInHandCollider> currentlyFocussedCards = new List<CardInHandCollider>();
        Types.PhysicalCard currentlyDraggingCard;
        /// <summary>
        /// Assigning this refreshes every piece of UI that depends on a held card: the mouse drag
        /// image, drop-area colliders and highlights, the hand, the legendary, next-phase and mango
        /// buttons, the controller hint and the tutorial message. Assigning null ends the hold;
        /// StopDraggingCard does that.
        /// </summary>
        public Types.PhysicalCard CurrentlyDraggingCard
        {
            get => currentlyDraggingCard;
            set
            {
                currentlyDraggingCard = value;
                // With a controller there is no floating drag image; only mouse drags show
                // draggingCardObject and copy the held card into it.
                if (!controllerManager.controllerActive)
                {
                    if (currentlyDraggingCard != null)
                    {
                        draggingCardObject.SetPhysicalCard(currentlyDraggingCard);
                    }

                    draggingCardObject.gameObject.SetActive(IsCurrentlyDraggingCard);
                }

                UpdateDropAreaColliders();

                // The hand hides while a card is held and comes back when the hold ends.
                ToggleHandUi(!IsCurrentlyDraggingCard);
                
                bool veryFirstTurn = IsVeryFirstTurnOnIsland();
                // The legendary button shows only on the player's turn, with nothing held, no
                // legendary confirmation pending and mango mode off. On the island's very first
                // turn it stays hidden, except in the Dev environment where that turn check is
                // ignored.
                bool legendaryButtonActive = cardGameManager.PlayersTurn && (EnvironmentUtility.environment == EnvironmentUtility.Environment.Dev || !veryFirstTurn) && currentlyDraggingCard == null && !(currentlyDraggingCard == null && ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().confirmLegendaryButtonActive) && !inMangoMode;

                legendaryButtonParent.SetActive(legendaryButtonActive);
                CheckForTriggerFocusIcon();
                // Deferred 0.02 s because StopDraggingCard clears this property before returning
                // the card to the hand; an immediate check of hand and board counts would find the
                // card in neither place and could hide the next-phase button wrongly.
                TimerUtility.AddTimer(0.02f, () =>
                {
                    nextPhaseButton.SetActive(currentlyDraggingCard == null && CanProgressToNextPhase());
                    
                    UpdateMangoButtonVisibility();
                    ManagerUtility.GetManager<CardGameTutorialManager>().CheckForMessageUpdate();

                });
            }
        }

        /// <summary>
        /// Mouse drags need physical drop colliders, while controller drags reach the areas through
        /// DirectionalSelectableForController, whose skipOver follows the focussable checks. The
        /// highlights show for either input whenever a card is held.
        /// </summary>
        private void UpdateDropAreaColliders()
        {
            bool showColliders = IsCurrentlyDraggingCard && !controllerManager.controllerActive;
            bool creatureAreaSkippable = !CreatureAreaFocussable();
            bool supportAreaSkippable = !SupportAreaFocussable();
            bool usingCreatureDropArea = showColliders && !creatureAreaSkippable;
            bool usingSupportDropArea = showColliders && !supportAreaSkippable;
            
            creatureDropAreaCollider.enabled = usingCreatureDropArea;
            creatureDropAreaCollider.GetComponent<DirectionalSelectableForController>().skipOver = creatureAreaSkippable;
            creatureDropAreaHighlight.SetActive(IsCurrentlyDraggingCard);

            supportDropAreaCollider.enabled = usingSupportDropArea;
            supportDropAreaCollider.GetComponent<DirectionalSelectableForController>().skipOver = supportAreaSkippable;
            supportDropAreaHighlight.SetActive(IsCurrentlyDraggingCard);

        }

        /// <summary>
        /// Both focussable checks return true, so neither area is ever skipped and the colliders
        /// depend only on whether a mouse drag is in progress.
        /// </summary>
        public bool CreatureAreaFocussable()
        {
            return true;
        }

        public bool SupportAreaFocussable()
        {
            return true;
        }

        /// <summary>
        /// Unlike the inline very-first-turn checks in SwitchCardGameState,
        /// UpdateMangoButtonVisibility and the CurrentBattleState setter, this one is always false
        /// in the Dev environment.
        /// </summary>
        bool IsVeryFirstTurnOnIsland()
        {
            return cardGameManager.CurrentTurn == 1 && ManagerUtility.GetManager<CardGameTutorialManager>().IsFirstBattleOnIsland() && EnvironmentUtility.environment != EnvironmentUtility.Environment.Dev;
        }


        #endregion Cards in Focus
        
        #region Controller Inputs

        InputManager inputManager;

        #endregion Controller Inputs
        
        #region Card Battle UI

        [Header("Card Battle UI")]
        public TextMeshProUGUI playerIndicatorText;
        public TextMeshProUGUI phaseIndicatorText;
        public GameObject turnIndicatorParent;
        /// <summary>
        /// One bundle per side, filled in the Inspector. Many methods below choose between the two
        /// with a bool player flag, true meaning the player's side.
        /// </summary>
        public CardGamePlayerUiElements opponentUiElements;
        public CardGamePlayerUiElements playerUiElements;
        public GameObject nextPhaseButton;
        public TextMeshProUGUI nextPhaseButtonText;
        public GameObject passBattleButton;
        /// <summary>
        /// Shown and re-texted by ShowReshuffleIndicator when a deck runs out.
        /// </summary>
        public GameObject reshuffleUiIndicator;
        public GameObject drawCardsParent;
        public GameObject drawCardsText;
        public TextMeshProUGUI trophiesToWinUi;

        /// <summary>
        /// Controller hint for jumping focus from the hand to the board. CheckForTriggerFocusIcon
        /// decides its visibility and a right-shoulder press dismisses it.
        /// </summary>
        public GameObject triggerFocusUi;
        public UIElementAnimate triggerFocusAnimation;

        #endregion Card Battle UI

        #region Managers

        AudioManager audioManager;
        CardGameManager cardGameManager;
        ControllerManager controllerManager;
        CardBattleManager cardBattleManager;
        IslandRulesManager rulesManager;
        DroneManager droneManager;

        #endregion Managers

        #region Mango mode

        /// <summary>
        /// While true, hand selections collect cards for the mango action instead of starting a
        /// carry, and the legendary button, controller hint and mango button stay hidden.
        /// </summary>
        bool inMangoMode = false;
        public bool InMangoMode
        {
            get => inMangoMode; set
            {
                inMangoMode = value;
            }
        }
        public GameObject mangoButtonParent;
        public TextMeshProUGUI mangoButtonText;
        public GenericUIButton mangoCancelButton;
        public GameObject mangoConfirmButton;
        public List<GameObject> mangoCards;
        public GameObject mangoUiParent;
        /// <summary>
        /// Cards already taken out of the hand for the pending mango action. ToggleMangoMode
        /// replaces it with a new empty list on every call, and it is null until the first toggle.
        /// </summary>
        private List<Types.PhysicalCard> cardsSelectedForMangoMode;
        /// <summary>
        /// Reaching this many picks shows the confirm button; CardInHandSelected ignores further
        /// picks once the count is reached.
        /// </summary>
        const int nCardsNeededForMango = 2;

        #endregion Mango mode

        #region Outro Endgame
        
        [Header("Outro Endgame")]
        public GameObject finalBlowParent;
        /// <summary>
        /// Seconds the final-blow banner stays up before GameFinished clears the board UI; static,
        /// so it is shared by every instance.
        /// </summary>
        public static float FinalBlowDelay = 3.8f;
        public TextMeshProUGUI finalPlayerTrophies;
        public TextMeshProUGUI finalOpponentTrophies;
        public TextMeshProUGUI finishGameButtonText;
        public GenericUIButton finishGameButton;
        public GameObject gameFinishedParent;
        public GameObject claimRewardParent;
        public UIElementAnimate finalBlowAnimation;
        public GameObject gameResultsParent;
        
        #endregion Outro Endgame
        
        #region Battle Sub-UI

        [Header("Battle Sub-UI")]
        public Transform battleInfoDisplayParent;
        public GameObject battleInfoOpponentWinningIndicator;
        public GameObject battleInfoPlayerWinningIndicator;
        public BattlingCardElements battleLoserElementsOpponent;
        public BattlingCardElements battleLoserElementsPlayer;
        public GameObject battleDrawElements;
        public BattlingCardElements battleDrawElementsOpponent;
        public BattlingCardElements battleDrawElementsPlayer;
        public GameObject battleDrawCardsParent;
        public TextMeshProUGUI battleResultTitle;
        public GameObject battleStatusText;
        public GameObject battleTiedPromptBox;
        public BattlingCardElements battleWinnerElements;
        /// <summary>
        /// Set when a side passes its chance to add a support, and cleared only by StartNewBattle.
        /// OpponentSupportSelected and PlayerPassBattleTurn end the battle once both have passed,
        /// or straight away when the side passing is the one behind.
        /// </summary>
        private bool playerPassed;
        private bool opponentPassed;

        #endregion Battle Sub-UI
        
        #region Cards Viewing Rules
        
        public GameObject gameUiParent;
        public GenericUIButton viewRulesButton;
        public UIElementAnimate rulesButtonAnimate;

        #endregion Cards Viewing Rules
        
        #region Hover Card

        [Header("Hover Card")]
        public GameObject hoverCard;
        /// <summary>
        /// Multiplied by the screen width, so the hover card's offset from the focused hand card
        /// scales with resolution. Example: (0, 0.2, 0) on a 1920-unit-wide screen lifts it by 384
        /// units.
        /// </summary>
        public Vector3 hoverCardOffsetProportion;
        ScreenSizeUtility screenSizeUtility;
        public CardHoverCloneHandler hoverCloneHandler;

        #endregion Hover Card
        
        #region Area Modifier Ui

        [Header("Area Modifier Ui")]
        public GameObject modifierParent;
        public SpriteRenderer modifierAbilityIcon;
        public TextMeshPro modifierText;
        public WorldObjectAnimate modifierUpdateAnimation;
        public BoxCollider creatureDropAreaCollider;
        public GameObject creatureDropAreaHighlight;
        public Sprite brawnAreaSprite;
        public Sprite beautyAreaSprite;
        public Sprite brainsAreaSprite;
        public Sprite neutralAreaSprite;
        public GameObject firstTurnWinningTip;
        
        #endregion Area Modifier Ui
        
        #region Support UI

        [Header("Support UI")]
        public Transform selectSupportTypeParent;
        public TextMeshProUGUI selectSupportPowerText;
        public Image selectSupportAbilityIcon;
        public Image supportAbilityWithModIcon;
        public TextMeshProUGUI supportAbilityWithModText;
        public BattlingCardElements supportPopupElements;

        #endregion Support UI
        
        #region Drag & Drop Logic
        
        [Header("Drag & Drop Logic")]
        public CardImageHandler draggingCardObject;
        /// <summary>
        /// Set by CheckDragFinish: true only during the Update in which a held card was released,
        /// false in every other Update.
        /// </summary>
        public bool droppedCardLastFrame;
        /// <summary>
        /// The card most recently released, kept after CurrentlyDraggingCard has been cleared so
        /// StopDraggingCard can return it to the hand.
        /// </summary>
        public PhysicalCard lastDroppedCard;
        public BoxCollider supportDropAreaCollider;
        public GameObject supportDropAreaHighlight;

        #endregion Drag & Drop Logic

        #endregion Variables

        #region Unity methods

        /// <summary>
        /// Resolves every manager once and caches it; Update, the property setters and all public
        /// methods below read these fields.
        /// </summary>
        private void Awake()
        {
            droneManager = ManagerUtility.GetManager<DroneManager>();
            audioManager = ManagerUtility.GetManager<AudioManager>();
            cursorManager = ManagerUtility.GetManager<CursorManager>();
            inputManager = ManagerUtility.GetManager<InputManager>();
            cardGameManager = ManagerUtility.GetManager<CardGameManager>();
            cardBattleManager = ManagerUtility.GetManager<CardBattleManager>();
            controllerManager = ManagerUtility.GetManager<ControllerManager>();
            screenSizeUtility = ManagerUtility.GetManager<ScreenSizeUtility>();
            rulesManager = ManagerUtility.GetManager<IslandRulesManager>();
        }

        /// <summary>
        /// All per-frame work stops once the game is finished, including hand alignment and
        /// trophy-bar stepping. With a controller and the rules screen closed, input is read as
        /// button presses; otherwise, including while the rules are showing, the mouse path runs
        /// hover focus and drop detection.
        /// </summary>
        private void Update()
        {
            if (cardGameManager.GameFinished)
            {
                return;
            }
            AlignCardsInHand();
            if (controllerManager.controllerActive && !ViewingRules())
            {
                CheckForButtonPresses();
            }
            else
            {
                CheckCurrentHandCardFocus();
                CheckDragFinish();
            }
            UpdateHoverHandCardPosition();
            // The per-side helpers are plain serializable classes, not components, so their trophy
            // counters are ticked from here each frame.
            playerUiElements.Update();
            opponentUiElements.Update();
        }

        #endregion Unity methods

        #region Custom methods

        /// <summary>
        /// Maps controller buttons onto on-screen buttons by calling Select on whichever is
        /// visible, so each shortcut does exactly what clicking that button would. Nothing happens
        /// while the island is paused.
        /// </summary>
        private void CheckForButtonPresses()
        {
            if (ManagerUtility.GetManager<IslandManager>().paused)
            {
                return;
            }
            // Back selects both cancel buttons when both happen to be visible.
            if (inputManager.IsGoingBack())
            {
                if (cancelButton.activeInHierarchy)
                {
                    cancelButton.GetComponent<GenericUIButton>().Select();
                }
                if (mangoCancelButton.gameObject.activeInHierarchy)
                {
                    mangoCancelButton.GetComponent<GenericUIButton>().Select();
                }
            }
            if (inputManager.IsTriangleSelecting() && mangoButtonParent.activeInHierarchy)
            {
                mangoButtonParent.GetComponent<GenericUIButton>().Select();
            }
            // Alt-select takes the first visible of next phase, pass battle and mango confirm, in
            // that priority order.
            if (inputManager.IsAltSelecting())
            {
                if (nextPhaseButton.activeInHierarchy)
                {
                    nextPhaseButton.GetComponent<GenericUIButton>().Select();
                }
                else if (passBattleButton.activeInHierarchy)
                {
                    passBattleButton.GetComponent<GenericUIButton>().Select();
                }
                else if (mangoConfirmButton.activeInHierarchy)
                {
                    mangoConfirmButton.GetComponent<GenericUIButton>().Select();
                }
            }
            // The rules button is hidden for 2 s after a trigger press, so a held or repeated
            // trigger cannot select it again within that window.
            if (inputManager.GetRightTriggerDown() && viewRulesButton.gameObject.activeInHierarchy)
            {
                viewRulesButton.Select();
                viewRulesButton.gameObject.SetActive(false);
                TimerUtility.AddTimer(2f, () =>
                {
                    viewRulesButton.gameObject.SetActive(true);
                });
            }
            // Shoulder shortcuts work only while the hand is usable (any state but Battle) and
            // mango mode is off. Pressing moves controller focus to a board card and dismisses the
            // hint; releasing moves it back to a hand card and re-checks the hint.
            if (PlayerHandUiActive() && !InMangoMode)
            {
                if (inputManager.GetRightShoulderDown() && currentlyDraggingCard == null && triggerFocusUi.activeInHierarchy)
                {
                    controllerManager.SetFocusForDirectionalEvents(GetDefaultFieldCardToFocus());
                    triggerFocusAnimation.StopAnimation();
                    triggerFocusAnimation.ResetState();
                    triggerFocusAnimation.enabled = false;
                    triggerFocusUi.SetActive(false);
                }
                if (inputManager.GetRightShoulderUp() && currentlyDraggingCard == null)
                {
                    controllerManager.SetFocusForDirectionalEvents(GetCardInHandToFocus());
                    CheckForTriggerFocusIcon();
                }
            }
        }

        bool ViewingRules()
        {
            return rulesManager.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Two-step banner: the short text appears at once with a whoosh; at 0.5 s a second whoosh
        /// plays, the object is switched off and on again and gets the longer reshuffle text; at
        /// 1.2 s it hides.
        /// </summary>
        public void ShowReshuffleIndicator()
        {
            reshuffleUiIndicator.SetActive(true);
            reshuffleUiIndicator.GetComponentInChildren<TextMeshProUGUI>().text = LocalisationUtility.GetLocalisation("OUT OF CARDS!");
            audioManager.PlayGlobalSound("Whoosh");
            TimerUtility.AddTimer(0.5f, () =>
            {
                audioManager.PlayGlobalSound("Whoosh");
                reshuffleUiIndicator.SetActive(false);
                reshuffleUiIndicator.SetActive(true);
                reshuffleUiIndicator.GetComponentInChildren<TextMeshProUGUI>().text = LocalisationUtility.GetLocalisation("OUT OF CARDS!<br>Reshuffling Board!");
            });
            TimerUtility.AddTimer(0.5f + 0.7f, () =>
            {
                reshuffleUiIndicator.SetActive(false);
            });
        }

        /// <summary>
        /// Among hand cards under the cursor, focuses the one whose x is nearest the cursor's x; on
        /// a tie the earlier entry wins because the comparison is strict. Example: cards at x 10
        /// and 30 with the cursor at 22 give distances 12 and 8, so the second card is focused.
        /// Nothing happens when the list is empty or the nearest card already has focus.
        /// </summary>
        private void CheckCurrentHandCardFocus()
        {
            float smallestPositionDifference = float.MaxValue;
            CardInHandCollider nearestCard = null;
            foreach (CardInHandCollider cardInFocus in currentlyFocussedCards)
            {
                var currentDifference = Mathf.Abs(cardInFocus.gameObject.transform.position.x - cursorManager.cursorObject.transform.position.x);
                if (currentDifference < smallestPositionDifference)
                {
                    smallestPositionDifference = currentDifference;
                    nearestCard = cardInFocus;
                }
            }
            if (nearestCard != null && CurrentlyFocussedCard != nearestCard)
            {
                FocusHandCard(nearestCard);
            }
        }

        /// <summary>
        /// Only the Battle state hides the hand; main phase, end phase and any other state report
        /// it as usable.
        /// </summary>
        public bool PlayerHandUiActive()
        {
            switch (cardGameManager.CurrentGameState)
            {
                case CardGameManager.CardGameState.MainPhase:
                    {
                        return true;
                    }
                case CardGameManager.CardGameState.Battle:
                    {
                        return false;
                    }
                case CardGameManager.CardGameState.EndPhase:
                    {
                        return true;
                    }
            }

            return true;
        }

        /// <summary>
        /// Runs on a phase change. It first closes transient prompts (cancel, battle status, tie
        /// prompt, support picker, legendary confirmation), then applies the phase's own UI, and
        /// finally refreshes the controller hint, mango button, phase banner and interaction
        /// grey-out.
        /// </summary>
        public void SwitchCardGameState(CardGameManager.CardGameState toSwitch)
        {
            cancelButton.SetActive(false);
            battleStatusText.SetActive(false);
            battleTiedPromptBox.SetActive(false);
            selectSupportTypeParent.gameObject.SetActive(false);
            ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().ToggleConfirmUseLegendary(false);
            string gameStateNotificationText = "";
            bool playerTurn = ManagerUtility.GetManager<CardGameManager>().PlayersTurn;
            bool battlePhase = toSwitch == CardGameManager.CardGameState.Battle;
            // Here the very-first-turn flag ignores the environment: it shows the winning tip on
            // the opponent's very first turn and hides the rules button, while the legendary
            // button alone skips it in Dev.
            bool veryFirstTurn = cardGameManager.CurrentTurn == 1 && ManagerUtility.GetManager<CardGameTutorialManager>().IsFirstBattleOnIsland();
            bool legendaryButtonActive = playerTurn && (EnvironmentUtility.environment == EnvironmentUtility.Environment.Dev || !veryFirstTurn);

            firstTurnWinningTip.SetActive(veryFirstTurn && !playerTurn);
            // Called with the battle state from before the switch; when entering Battle, the
            // CurrentBattleState setter below calls it again with the new state.
            UpdateRulesButtonVisibility(playerTurn, battlePhase, veryFirstTurn, toSwitch == CardGameManager.CardGameState.EndPhase);
            if (ManagerUtility.GetManager<CardGameTutorialManager>().IsFirstBattleOnIsland())
            {
                rulesButtonAnimate.StartAnimation();
            }

            switch (toSwitch)
            {
                case CardGameManager.CardGameState.MainPhase:
                {
                    ToggleHandUi(true);
                    gameStateNotificationText = "Main Phase";
                    legendaryButtonParent.SetActive(legendaryButtonActive);
                    nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("Combat Phase");
                    
                } break;
                
                case CardGameManager.CardGameState.Battle:
                {
                    gameStateNotificationText = "Combat Phase";
                    legendaryButtonParent.SetActive(false);
                    // On the player's turn the battle opens with picking an attacker, so the
                    // player's creatures become selectable and the hand hides. On the opponent's
                    // turn the state only waits for the opponent's pick.
                    if (cardGameManager.PlayersTurn)
                    {
                        CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickAttackingCreature;
                        UpdatePlayedCardSelectables();
                        UpdateControllerFocussable();
                        ToggleHandUi(false);
                    }
                    else
                    {
                        CurrentBattleState = CardBattleUiState.WaitingForOpponentToPickAttackingCreature;
                    }
                    
                    nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("End Turn");
                } break;
                
                // The end phase readies every creature on both sides, shows the hand again but
                // makes every board card unselectable, and on the player's turn drops any hand
                // focus and hover clone.
                case CardGameManager.CardGameState.EndPhase:
                {
                    ToggleHandUi(true);
                    gameStateNotificationText = "End Phase";
                    legendaryButtonParent.SetActive(false);
                    UpdatePlayedCardSelectables(true);
                    if (cardGameManager.PlayersTurn)
                    {
                        if (currentlyFocussedCard != null)
                        {
                            currentlyFocussedCard.UnfocusSelf();
                        }
                        hoverCloneHandler.ForceUnfocus();
                    }
                    nextPhaseButton.SetActive(false);
                    playerUiElements.creatureCards.ForEach(c =>
                    {
                        //Ready all player cards for next turn
                        c.GetComponent<PlayingCardHandler>().ToggleCardExhausted(false);
                        
                    });
                    opponentUiElements.creatureCards.ForEach(c =>
                    {
                        //Ready all opponent cards for next turn
                        c.GetComponent<PlayingCardHandler>().ToggleCardExhausted(false);
                    });
                    break;
                }
            }
            CheckForTriggerFocusIcon();
            UpdateMangoButtonVisibility();
            SetPhaseNotificationText(gameStateNotificationText);
            CheckForPlayerInteraction();
        }

        private void UpdateRulesButtonVisibility(bool playersTurn, bool battlePhase, bool veryFirstTurn, bool endPhase)
        {
            // The rules button shows on the player's turn or during any battle, but never in the
            // end phase, on the very first turn, or in battle states where the opponent is
            // choosing. Example: opponent's turn, Battle, WaitingForPlayerToPickSupport gives
            // visible; WaitingForOpponentToPickSupport gives hidden.
            bool skipForAkiraBattles = battlePhase && (currentBattleState != CardBattleUiState.WaitingForPlayerToPickAttackingCreature && currentBattleState != CardBattleUiState.WaitingForPlayerToPickSupport && currentBattleState != CardBattleUiState.WaitingForPlayerToPickOpponentCreature);
            bool rulesButtonVisible = (!endPhase && !skipForAkiraBattles) && !veryFirstTurn && (playersTurn || battlePhase);
            viewRulesButton.gameObject.SetActive(rulesButtonVisible);
        }

        /// <summary>
        /// Shows the controller hint only in the main phase with a controller in use, at least one
        /// card on the board, mango mode off, nothing held and the support picker closed; it also
        /// stays hidden on the opponent's very first island turn.
        /// </summary>
        public void CheckForTriggerFocusIcon()
        {
            bool veryFirstTurn = IsVeryFirstTurnOnIsland() && cardGameManager.CurrentTurn == 1 && !cardGameManager.PlayersTurn;
            triggerFocusUi.SetActive(!veryFirstTurn && controllerManager.controllerActive && GetAllPlayedCards().Count != 0 && !inMangoMode && currentlyDraggingCard == null && !selectSupportTypeParent.gameObject.activeInHierarchy && cardGameManager.CurrentGameState == CardGameManager.CardGameState.MainPhase);
        }

        /// <summary>
        /// The mango button needs the main phase on the player's turn (on the very first island
        /// turn only in Dev), CardGameManager.CanUseMango, mango mode off, nothing held and no
        /// legendary confirmation pending.
        /// </summary>
        private void UpdateMangoButtonVisibility()
        {
            bool veryFirstTurn = cardGameManager.CurrentTurn == 1 && ManagerUtility.GetManager<CardGameTutorialManager>().IsFirstBattleOnIsland();
            bool legendaryButtonActive = ManagerUtility.GetManager<CardGameManager>().PlayersTurn && (EnvironmentUtility.environment == EnvironmentUtility.Environment.Dev || !veryFirstTurn);
            mangoButtonParent.SetActive((cardGameManager.CurrentGameState == CardGameManager.CardGameState.MainPhase & legendaryButtonActive) && cardGameManager.CanUseMango() && !inMangoMode && currentlyDraggingCard == null && !ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().confirmLegendaryButtonActive);
        }

        private void SetPhaseNotificationText(string gameStateNotificationText)
        {
            phaseIndicatorText.GetComponent<UIElementAnimate>().ResetState();
            phaseIndicatorText.GetComponent<UIElementAnimate>().StartAnimation();
            phaseIndicatorText.text = LocalisationUtility.GetLocalisation(gameStateNotificationText);
        }

        /// <summary>
        /// Plays the player indicator and the turn banner with the localised "Your Turn" or
        /// "Opponent's Turn" text, re-checks the next-phase button 0.01 s later and recomputes
        /// whether the player may act.
        /// </summary>
        public void SwitchPlayer(bool playersTurn)
        {
            TimerUtility.AddTimer(0.01f, () =>
            {
                nextPhaseButton.SetActive(CanProgressToNextPhase());
            });
            string notificationText = LocalisationUtility.GetLocalisation(playersTurn ? "Your Turn" : "Opponent's Turn");
            playerIndicatorText.GetComponent<UIElementAnimate>().ResetState();
            playerIndicatorText.GetComponent<UIElementAnimate>().StartAnimation();
            playerIndicatorText.text = notificationText;
            turnIndicatorParent.SetActive(true);
            turnIndicatorParent.GetComponent<UIElementAnimate>().ResetState();
            turnIndicatorParent.GetComponent<UIElementAnimate>().StartAnimation();
            turnIndicatorParent.GetComponentInChildren<TextMeshProUGUI>().text = notificationText;
            CheckForPlayerInteraction();
            EnableTurnIndicatorParticles(playersTurn);

        }
        
        private void EnableTurnIndicatorParticles(bool playersTurn)
        {
        }
        
        /// <summary>
        /// Decides whether the player may act: in the main phase only on their own turn, in battle
        /// only in the three WaitingForPlayer states (whoever's turn it is), never in the end
        /// phase. The grey-out covers the screen whenever they cannot; 0.2 s later the turn
        /// particles move to the acting side, and both sets are off in the end phase.
        /// </summary>
        private void CheckForPlayerInteraction()
        {
            bool playersTurn = cardGameManager.PlayersTurn;
            PlayerCanInteract = false;
            switch (cardGameManager.CurrentGameState)
            {
                case CardGameManager.CardGameState.MainPhase:
                    {
                        PlayerCanInteract = playersTurn;
                        break;
                    }
                case CardGameManager.CardGameState.Battle:
                    {
                        switch (CurrentBattleState)
                        {
                            case CardBattleUiState.WaitingForOpponentToPickSupport:
                            case CardBattleUiState.WaitingForOpponentToPickAttackingCreature:
                            case CardBattleUiState.WaitingForOpponentToPickPlayerCreature:
                                break;
                            case CardBattleUiState.WaitingForPlayerToPickAttackingCreature:
                            case CardBattleUiState.WaitingForPlayerToPickOpponentCreature:
                            case CardBattleUiState.WaitingForPlayerToPickSupport:
                                PlayerCanInteract = true;
                                break;
                        }
                        break;
                    }
                case CardGameManager.CardGameState.EndPhase:
                    {
                        break;
                    }
            }
            interactionGreyOut.SetActive(!PlayerCanInteract);
            TimerUtility.AddTimer(0.2f, () =>
            {
                playerUiElements.turnIndicatorParticlesParent.SetActive(PlayerCanInteract && cardGameManager.CurrentGameState != CardGameManager.CardGameState.EndPhase);
                opponentUiElements.turnIndicatorParticlesParent.SetActive(!PlayerCanInteract && cardGameManager.CurrentGameState != CardGameManager.CardGameState.EndPhase);
            });
        }

        /// <summary>
        /// Coroutine for the player's draw step: after 1.2 s it counts 1 to nCardsToDraw on the
        /// draw banner, 0.4 s per step with rising click pitch (0.7, 0.9, 1.1 ...), then waits 0.8
        /// s, draws the cards, clears the highlights and advances the game state after 0.5 s, or 3
        /// s during a board wipe.
        /// </summary>
        public IEnumerator StartPlayerDrawAnimation(int nCardsToDraw)
        {
            yield return new WaitForSeconds(1.2f);
            drawCardsParent.gameObject.SetActive(true);
            drawCardsText.GetComponent<TextMeshProUGUI>().text = "1";
            List<PlayingCardHandler> playerCreatures = playerUiElements.creatureCards.Select(g => g.GetComponent<PlayingCardHandler>()).ToList().FindAll(c => c.cardInSpot);

            List<CardColour> allColours = EnumHelper.GetListOfEnumValues<CardColour>();
            List<PlayingCardHandler> uniquelyColouredCreatures = new List<PlayingCardHandler>();
            for (int i = 0; i < nCardsToDraw; i++)
            {
                // Collects one board creature per colour, keeping the first of each; only the
                // first pass adds anything because each colour is removed once used. Example: red,
                // red, blue on the board gives [first red, blue].
                foreach (PlayingCardHandler creature in playerCreatures)
                {
                    if (allColours.Contains(creature.card.card.colour))
                    {
                        uniquelyColouredCreatures.Add(creature);
                        allColours.Remove(creature.card.card.colour);
                    }
                }

                // From the second count on, step i highlights the (i-1)th distinctly coloured
                // creature; with the example above and three cards the banner reads 1, then 2 with
                // red lit, then 3 with blue lit. The list must therefore hold at least
                // nCardsToDraw - 1 creatures.
                if (i != 0)
                {
                    uniquelyColouredCreatures[i - 1].hoverIndicatorWithoutSelection.SetActive(true);
                }
                drawCardsText.GetComponent<TextMeshProUGUI>().text = (i + 1).ToString();
                drawCardsText.GetComponent<UIElementAnimate>().StartAnimation();
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick", 0.7f + i * 0.2f);
                yield return new WaitForSeconds(0.4f);

            }
            yield return new WaitForSeconds(0.8f);
            cardGameManager.DrawCardsFromDeck(true, nCardsToDraw);
            drawCardsParent.gameObject.SetActive(false);
            foreach (PlayingCardHandler card in GetAllPlayedCards())
            {
                card.hoverIndicatorWithoutSelection.SetActive(false);
            }
            
            float waitTime = cardGameManager.currentlyPerformingBoardWipe ? 3f : 0.5f;
            yield return new WaitForSeconds(waitTime);
            cardGameManager.NextGameState();



        }

        /// <summary>
        /// Only a release of the selection input while holding a card ends the hold; every other
        /// frame resets the dropped flag.
        /// </summary>
        private void CheckDragFinish()
        {
            if (inputManager.GetSelectionUnpressed() && IsCurrentlyDraggingCard)
            {
                droppedCardLastFrame = true;
                StopDraggingCard();
            }
            else
            {
                droppedCardLastFrame = false;
            }
        }

        /// <summary>
        /// Returns null while the hand is hidden. Prefers the last focused card; if there is none
        /// or it carries a mango mark, takes the first hand card without a mark, and if every card
        /// is marked it still falls back to lastFocussedCard.
        /// </summary>
        private CardInHandCollider GetCardInHandToFocus()
        {
            if (!PlayerHandUiActive())
            {
                return null;
            }
            if (lastFocussedCard == null || lastFocussedCard.mangoIndicator.activeInHierarchy)
            {
                CardInHandCollider firstFocusableCard = playerUiElements.handUiParent.GetComponentsInChildren<CardInHandCollider>().FirstOrDefault(c => !c.mangoIndicator.activeInHierarchy);
                if (firstFocusableCard != null)
                {
                    return firstFocusableCard;
                }
            }

            return lastFocussedCard;

        }

        /// <summary>
        /// Ends a hold. If the released card is not now among the player's creatures or supports it
        /// goes back into the hand, so a release that did not place it returns it. The cancel
        /// button stays up only while a legendary confirmation still needs it.
        /// </summary>
        public void StopDraggingCard()
        {
            lastDroppedCard = CurrentlyDraggingCard;
            CurrentlyDraggingCard = null;
            if (!cardGameManager.playerGameState.creatures.Any(c => c.Equals(lastDroppedCard)) && !cardGameManager.playerGameState.supports.Any(c => c.Equals(lastDroppedCard)))
            {
                cardGameManager.AddCardToHand(true, lastDroppedCard);
            }
            if (!ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().confirmLegendaryButtonActive)
            {
                cancelButton.SetActive(false);
            }

        }

        /// <summary>
        /// Highlights a drop area while a card hovers it, only in the main phase: the normal
        /// indicator when the area holds fewer than 5 cards, the no-space indicator at 5 or more.
        /// Turning the hover off clears both indicators in any phase.
        /// </summary>
        public void ToggleDropAreaHover(CardGameDropArea dropArea, bool creatures, bool toggle)
        {
            if (toggle)
            {
                if ((cardGameManager.CurrentGameState != CardGameManager.CardGameState.MainPhase))
                {
                    return;
                }

                if ((creatures ? cardGameManager.playerGameState.creatures : cardGameManager.playerGameState.supports).Count < 5)
                {
                    dropArea.areaHoverIndicator.SetActive(true);
                }
                else
                {
                    dropArea.noSpaceIndicator.SetActive(true);
                }
            }
            else
            {
                dropArea.areaHoverIndicator.SetActive(false);
                dropArea.noSpaceIndicator.SetActive(false);
            }
        }

        /// <summary>
        /// Resets the board UI for a new game: trophy target text, focusable board slots, hidden
        /// pass button and finish screen. The drone intro starts 0.1 s later and the default
        /// controller focus is set after 2.3 s.
        /// </summary>
        public void StartNewCardGame()
        {
            TimerUtility.AddTimer(0.1f, () =>
            {
                StartCoroutine(StartIntroDroneRoutines());

            });
            trophiesToWinUi.text = CardGameManager.scoreToWin.ToString();
            ToggleFocussableOfAllPlayedCards(true);
            passBattleButton.SetActive(false);
            gameUiParent.SetActive(true);
            gameFinishedParent.SetActive(false);
            ControllerFocusDefaultCard(2.3f);
            TimerUtility.AddTimer(1f, () =>
            {
                EnableTurnIndicatorParticles(false);
            });
            
        }

        /// <summary>
        /// Hides all four drop areas; StartIntroDroneRoutines reveals them again one at a time.
        /// </summary>
        public void DisableDropAreas()
        {
            playerUiElements.creatureDropArea.gameObject.SetActive(false);
            playerUiElements.supportDropArea.gameObject.SetActive(false);
            opponentUiElements.creatureDropArea.gameObject.SetActive(false);
            opponentUiElements.supportDropArea.gameObject.SetActive(false);
        }

        /// <summary>
        /// Timeline from its start: player creature area appears at 2.0 s, player support area at
        /// 2.6 s, opponent creature area at 4.0 s, opponent support area at 4.7 s, the drone flies
        /// away at 4.9 s and its engine sound stops at 6.4 s.
        /// </summary>
        private IEnumerator StartIntroDroneRoutines()
        {
            droneManager.ToggleDroneEngineSfx(true);
            droneManager.StartDroneRoutine(DroneManager.DroneRoutine.ProjectPlayerCreatures);
            yield return new WaitForSeconds(2f);
            droneManager.FlashProjection(1f);
            playerUiElements.creatureDropArea.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            droneManager.StartDroneRoutine(DroneManager.DroneRoutine.ProjectPlayerSupports);
            yield return new WaitForSeconds(0.4f);
            droneManager.FlashProjection(1.05f);
            playerUiElements.supportDropArea.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.4f);
            droneManager.StartDroneRoutine(DroneManager.DroneRoutine.ProjectOpponentCreatures);
            yield return new WaitForSeconds(1f);
            droneManager.FlashProjection(1.1f);
            opponentUiElements.creatureDropArea.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            droneManager.StartDroneRoutine(DroneManager.DroneRoutine.ProjectOpponentSupports);
            yield return new WaitForSeconds(0.5f);
            droneManager.FlashProjection(1.15f);
            opponentUiElements.supportDropArea.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            droneManager.StartDroneRoutine(DroneManager.DroneRoutine.FlyAway);
            yield return new WaitForSeconds(1.5f);
            droneManager.ToggleDroneEngineSfx(false);

        }
        
        /// <summary>
        /// Re-assigning CurrentBattleState to its own value re-runs the setter, which restores the
        /// battle buttons, controller focus and interaction state after leaving the rules screen.
        /// </summary>
        public void ReturnToGameFromRules()
        {
            ControllerFocusDefaultCard(0.1f);
            
            if (cardGameManager.CurrentGameState == CardGameManager.CardGameState.Battle)
            {
                CurrentBattleState = currentBattleState;
            }
        }

        /// <summary>
        /// After timeOffset seconds focuses a hand card from GetCardInHandToFocus; with focusField
        /// set, a board card is used when no hand card is available. If nothing is found the hover
        /// card is hidden and the existing focus is left as it was.
        /// </summary>
        public void ControllerFocusDefaultCard(float timeOffset = 0.1f, bool focusField = false)
        {
            TimerUtility.AddTimer(timeOffset, () =>
            {
                DirectionalSelectableForController toFocus = GetCardInHandToFocus();
                if (focusField && toFocus == null)
                {
                    toFocus = GetDefaultFieldCardToFocus();
                }
                if (toFocus == null)
                {
                    hoverCard.SetActive(false);
                }

                if (toFocus != null)
                {
                    controllerManager.SetFocusForDirectionalEvents(toFocus);
                }
            });
        }

        /// <summary>
        /// Prefers the player's first card on the board, falls back to the first of any card on the
        /// board, and returns null when the board is empty; "first" follows the order of
        /// GetAllPlayedCards.
        /// </summary>
        private DirectionalSelectableForController GetDefaultFieldCardToFocus()
        {
            DirectionalSelectableForController toFocus = null;
            toFocus = GetAllPlayedCards().Where(c => c.playerCard).FirstOrDefault(c => c.cardInSpot);
            if (toFocus == null)
            {
                toFocus = GetAllPlayedCards().FirstOrDefault(c => c.cardInSpot);
            }

            return toFocus;
        }

        public void ResetTrophyUi()
        {
            playerUiElements.SetTrophies(0);
            opponentUiElements.SetTrophies(0);
        }

        /// <summary>
        /// Forwards the gain together with that side's current trophy total from CardGameManager;
        /// EndBattle passes the losing creature's current power as the gain.
        /// </summary>
        public void UpdateTrophyUi(bool player, int deltaTrophies)
        {
            if (player)
            {
                playerUiElements.AnimateDeltaTrophies(deltaTrophies, cardGameManager.playerGameState.trophies);
            }
            else
            {
                opponentUiElements.AnimateDeltaTrophies(deltaTrophies, cardGameManager.opponentGameState.trophies);
            }
        }

        /// <summary>
        /// Picked cards go back into the hand before ToggleMangoMode, because the toggle replaces
        /// the selection list. Needs mango mode to have been entered at least once, since that is
        /// where the list is first created.
        /// </summary>
        public void CancelMangoMode()
        {
            foreach (PhysicalCard card in cardsSelectedForMangoMode)
            {
                cardGameManager.AddCardToHand(true, card);
            }
            ToggleMangoMode();

            
        }

        /// <summary>
        /// Flips mango mode and resets everything tied to it: an empty selection, hidden selection
        /// slots and confirm button, and every mango mark cleared on board and hand cards. The
        /// legendary and mango buttons hide on entry and show again on exit, and the next-phase
        /// button returns only if progressing is allowed.
        /// </summary>
        public void ToggleMangoMode()
        {
            InMangoMode = !InMangoMode;
            legendaryButtonParent.SetActive(!InMangoMode);
            nextPhaseButton.SetActive(!InMangoMode && CanProgressToNextPhase());
            ManagerUtility.GetManager<CardGameTutorialManager>().CheckForMessageUpdate();
            CheckForTriggerFocusIcon();
            mangoUiParent.SetActive(InMangoMode);
            mangoConfirmButton.SetActive(false);
            mangoButtonParent.SetActive(!InMangoMode);
            CheckForTriggerFocusIcon();
            cardsSelectedForMangoMode = new List<Types.PhysicalCard>();
            foreach (GameObject card in mangoCards)
            {
                card.SetActive(false);
            }

            foreach (GameObject creatureCard in playerUiElements.creatureCards)
            {
                creatureCard.GetComponent<PlayingCardHandler>().mangoIndicator.SetActive(false);
            }
            foreach (GameObject creatureCard in playerUiElements.supportCards)
            {
                creatureCard.GetComponent<PlayingCardHandler>().mangoIndicator.SetActive(false);
            }
            foreach (Transform cardParent in playerUiElements.handUiParent)
            {
                cardParent.GetComponentInChildren<CardInHandCollider>().mangoIndicator.SetActive(false);
            }
        }

        /// <summary>
        /// The current selection list is handed over as it is; the PerformMango method of this
        /// class only toggles mango mode.
        /// </summary>
        public void ConfirmMangoAction()
        {
            ManagerUtility.GetManager<CardGameManager>().PerformMango(cardsSelectedForMangoMode, true);
        }
        
        /// <summary>
        /// Never on the opponent's turn. Main phase: allowed once the hand is empty or at least one
        /// creature is on the board; on the very first island turn a support is needed as well.
        /// Battle: only while the player is choosing an attacker. Any other state returns true.
        /// Example: three cards in hand, one creature, no support gives true normally but false on
        /// the very first turn.
        /// </summary>
        private bool CanProgressToNextPhase()
        {
            if (!cardGameManager.PlayersTurn)
            {
                return false;
            }

            switch (cardGameManager.CurrentGameState)
            {
                case CardGameManager.CardGameState.MainPhase:
                {
                    if (IsVeryFirstTurnOnIsland())
                    {
                        return cardGameManager.playerGameState.hand.Count == 0 || (cardGameManager.playerGameState.creatures.Count != 0 && cardGameManager.playerGameState.supports.Count != 0);
                    }
                    return cardGameManager.playerGameState.hand.Count == 0 || cardGameManager.playerGameState.creatures.Count != 0;
                }
                case CardGameManager.CardGameState.Battle:
                {
                    if (currentBattleState == CardBattleUiState.WaitingForPlayerToPickAttackingCreature)
                    {
                        return true;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Endgame timeline: the final-blow banner and the winner's portrait animate at once; after
        /// FinalBlowDelay the hand is destroyed, the opponent's hand hidden and the game UI closed;
        /// 2 s later trophy totals show and the slime plays; 3 s after that a win starts the outro
        /// dialogue while a loss shows the results screen.
        /// </summary>
        public void GameFinished(bool playerWins)
        {
            ToggleFocussableOfAllPlayedCards(false);
            finalBlowParent.SetActive(true);
            finalBlowAnimation.ResetState();
            finalBlowAnimation.StartAnimation();
            playerUiElements.finalBlowPortrait.SetActive(playerWins);
            opponentUiElements.finalBlowPortrait.SetActive(!playerWins);
            if (playerWins)
            {
                playerUiElements.finalBlowPortrait.GetComponent<UIElementAnimate>().ResetState();
                playerUiElements.finalBlowPortrait.GetComponent<UIElementAnimate>().StartAnimation();
            }
            else
            {
                opponentUiElements.finalBlowPortrait.GetComponent<UIElementAnimate>().ResetState();
                opponentUiElements.finalBlowPortrait.GetComponent<UIElementAnimate>().StartAnimation();
            }
            audioManager.PlayGlobalSound("CardBattleFinalBlow");
            TimerUtility.AddTimer(FinalBlowDelay, () =>
            {
                finalBlowParent.SetActive(false);
                foreach (Transform card in playerUiElements.handUiParent)
                {
                    Destroy(card.gameObject);
                }

                foreach (GameObject card in opponentUiElements.opponentHandCards)
                {
                    card.gameObject.SetActive(false);
                }
                controllerManager.SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
                claimRewardParent.SetActive(false);
                gameUiParent.SetActive(false);
                TimerUtility.AddTimer(2f, () =>
                {
                    finalOpponentTrophies.text = cardGameManager.opponentGameState.trophies.ToString();
                    finalPlayerTrophies.text = cardGameManager.playerGameState.trophies.ToString();
                    // Listeners are cleared before any new one is added, so the finish button
                    // carries no handler left over from a previous game.
                    finishGameButton.selectEvent.RemoveAllListeners();
                    UpdatePlayedCardSelectables();
                    PlaySlimeParticles(playerWins);
                    if (playerWins)
                    {
                        TimerUtility.AddTimer(3f, () =>
                        {
                            cardGameManager.PlayOutroDialogue();
                        });

                    }
                    else
                    {
                        TimerUtility.AddTimer(3f + 0f, () =>
                        {
                            gameResultsParent.SetActive(true);
                            gameFinishedParent.SetActive(true);
                            battleResultTitle.text = LocalisationUtility.GetLocalisation("You Lost");
                            // A loss in the first island battle offers to restart the card game;
                            // any later loss sets the loss-cutscene flag and the button returns to
                            // the shop.
                            if (ManagerUtility.GetManager<CardGameTutorialManager>().IsFirstBattleOnIsland())
                            {
                                finishGameButtonText.text = LocalisationUtility.GetLocalisation("Try Again (First Game)");
                                finishGameButton.selectEvent.AddListener(() =>
                                {
                                    ManagerUtility.GetManager<CardGameManager>().StartNewCardGame();
                                });
                            }
                            else
                            {
                                SceneCommunicatorUtility.triggerIslandLossCutscene = true;
                                finishGameButtonText.text = LocalisationUtility.GetLocalisation("Return to Shop");
                                finishGameButton.selectEvent.AddListener(ManagerUtility.GetManager<IslandManager>().ReturnToShop);
                            }
                        });
                    }
                });
            });
        }

        /// <summary>
        /// The loser gets slimed 2 s after the drone routine starts, with the engine sound running
        /// in between; there is no slime when the player wins the island's final battle node. Only
        /// the opponent's NPC model also plays a slimed animation.
        /// </summary>
        private void PlaySlimeParticles(bool playerWins)
        {
            if (playerWins && ManagerUtility.GetManager<IslandMapManager>().CurrentNode.nodeType ==
                IslandNodeCollider.IslandNodeType.FinalBattle)
            {
                return;
            }
            if (playerWins)
            {
                droneManager.StartDroneRoutine(DroneManager.DroneRoutine.SlimeOpponent);
                droneManager.ToggleDroneEngineSfx(true);
                void func()
                {
                    opponentUiElements.slime.Play();
                    TimerUtility.AddTimer(0.7f, opponentUiElements.slime.Stop);
                    opponentUiElements.npcSpawnPosition.GetComponentInChildren<CustomerAnimation>().StartAnimation(CustomerAnimation.AnimationType.Slimed);
                    droneManager.ToggleDroneEngineSfx(false);
                    audioManager.PlayGlobalSound("Slime");
                }
                TimerUtility.AddTimer(2f, func);
            }
            else
            {
                droneManager.StartDroneRoutine(DroneManager.DroneRoutine.SlimePlayer);
                droneManager.ToggleDroneEngineSfx(true);
                void func()
                {
                    playerUiElements.slime.Play();
                    TimerUtility.AddTimer(0.7f, playerUiElements.slime.Stop);
                    droneManager.ToggleDroneEngineSfx(false);
                    audioManager.PlayGlobalSound("Slime");
                }
                TimerUtility.AddTimer(2f, func);
            }
        }

        /// <summary>
        /// Adds ShowRewardScreen as the finish button's action; relies on GameFinished having
        /// cleared earlier listeners, otherwise a press would run both.
        /// </summary>
        public void ShowWinningRewardsScreen()
        {
            gameResultsParent.SetActive(true);
            gameFinishedParent.SetActive(true);
            battleResultTitle.text =
                LocalisationUtility.GetLocalisation("You Win!");
            finishGameButtonText.text =
                LocalisationUtility.GetLocalisation("Claim Reward");
            finishGameButton.selectEvent.AddListener(ShowRewardScreen);
        }

        /// <summary>
        /// A null ability means a neutral area: the sign hides and both creature areas use the
        /// neutral sprite. Ability ids 0, 1 and 2 pick the brains, brawn and beauty sprites; any
        /// other id keeps the sprite already set. Positive amounts get a plus sign, so 2 shows
        /// "+2", -1 shows "-1" and 0 shows "0".
        /// </summary>
        public void SetBattleModifier(Types.CardAbility ability, int amount)
        {
            if (ability == null)
            {
                modifierParent.SetActive(false);
                playerUiElements.creatureDropArea.sprite = neutralAreaSprite;
                opponentUiElements.creatureDropArea.sprite = neutralAreaSprite;
            }
            else
            {
                modifierParent.SetActive(true);
                modifierAbilityIcon.sprite = CardLibraryManager.GetAbilitySprite(ability.id);
                if (ability.id == 0)
                {
                    playerUiElements.creatureDropArea.sprite = brainsAreaSprite;
                    opponentUiElements.creatureDropArea.sprite = brainsAreaSprite;
                } else if (ability.id == 1)
                {
                    playerUiElements.creatureDropArea.sprite = brawnAreaSprite;
                    opponentUiElements.creatureDropArea.sprite = brawnAreaSprite;
                } else if (ability.id == 2)
                {
                    playerUiElements.creatureDropArea.sprite = beautyAreaSprite;
                    opponentUiElements.creatureDropArea.sprite = beautyAreaSprite;
                }
                if (amount > 0)
                {
                    modifierText.text = "+" + amount.ToString();

                }
                else
                {
                    modifierText.text = amount.ToString();
                }
            }
        }

        public void AnimateBattleModifierSign()
        {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("DecorationSpawn");
            modifierUpdateAnimation.StartForwardAnimation();
        }

        /// <summary>
        /// With a controller, switches to the action-driven scheme and focuses the first selectable
        /// reward option.
        /// </summary>
        public void ShowRewardScreen()
        {
            gameResultsParent.SetActive(false);
            claimRewardParent.SetActive(true);
            if (controllerManager.controllerActive)
            {
                controllerManager.SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
                controllerManager.SetFocusForDirectionalEvents(claimRewardParent.GetComponentInChildren<DirectionalSelectableForController>());
            }
        }

        /// <summary>
        /// Adds exactly one warlock token or one coin, closes both result screens, then goes to the
        /// rewards screen after the island's final battle node and back to the island map
        /// otherwise.
        /// </summary>
        public void ClaimReward(bool warlockToken)
        {
            if (warlockToken)
            {
                ManagerUtility.GetManager<IslandInventoryManager>().WarlockTokens++;
            }
            else
            {
                ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins++;
            }
            claimRewardParent.SetActive(false);
            gameResultsParent.SetActive(false);
            if (ManagerUtility.GetManager<IslandMapManager>().CurrentNode.nodeType == IslandNodeCollider.IslandNodeType.FinalBattle)
            {
                ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.RewardsScreen, false);
                return;
            }
            ManagerUtility.GetManager<IslandMapManager>().ReturnToMap();

        }

        /// <summary>
        /// Central handler for a board card being picked during battle; the effect depends on
        /// CurrentBattleState. The opponent states handle the opponent's picks (its attacker, then
        /// the defending player creature) and the player states handle the player's attacker,
        /// target and support. In mango mode or outside Battle only selectability is refreshed.
        /// </summary>
        public void CardSelected(PlayingCardHandler handler)
        {
            if (!InMangoMode)
            {
                if (cardGameManager.CurrentGameState == CardGameManager.CardGameState.Battle)
                {
                    switch (CurrentBattleState)
                    {
                        // The opponent's attacker opens a new battle, then the state waits for it
                        // to choose which player creature defends.
                        case CardBattleUiState.WaitingForOpponentToPickAttackingCreature:
                        {
                            StartNewBattle();
                            handler.enemyAttackingIndicator.SetActive(true);
                            CurrentBattleState = CardBattleUiState.WaitingForOpponentToPickPlayerCreature;
                            cardBattleManager.SelectCreatureForCardBattle(handler.card, false);
                        }
                            break;
                        
                        case CardBattleUiState.WaitingForOpponentToPickPlayerCreature:
                        {
                            handler.friendlyAttackingIndicator.SetActive(true);
                            cardBattleManager.SelectCreatureForCardBattle(handler.card);
                            CardAddedToBattle(true);
                        }
                            break;
                        
                        // Creatures exhausted by EndBattle have already attacked this turn and are
                        // ignored. A valid pick enables cancelling and moves on to choosing a
                        // target; selectability and focus are updated before the battle starts.
                        case CardBattleUiState.WaitingForPlayerToPickAttackingCreature:
                            {
                                if (handler.exhausted) //Can't pick a card that is exhausted
                                {
                                    return;
                                }
                                passBattleButton.SetActive(false);
                                cancelButton.SetActive(true);
                                handler.friendlyAttackingIndicator.SetActive(true);
                                CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickOpponentCreature;
                                UpdatePlayedCardSelectables();
                                UpdateControllerFocussable();
                                cardBattleManager.SelectCreatureForCardBattle(handler.card, true);
                                StartNewBattle();
                            }
                            
                            break;
                        case CardBattleUiState.WaitingForPlayerToPickOpponentCreature:
                        {
                            handler.enemyAttackingIndicator.SetActive(true);
                            cardBattleManager.SelectCreatureForCardBattle(handler.card, false);
                            CardAddedToBattle(true);
                        }
                            break;
                        // Support picks are ignored if the card is already revealed or does not
                        // match the player's battling creature. Otherwise the power-or-ability
                        // picker opens and the card is remembered until SelectSupportAsPower,
                        // SelectSupportAsAbility or CancelCurrentAction.
                        case CardBattleUiState.WaitingForPlayerToPickSupport:
                            {
                                if (handler.revealed)
                                {
                                    return;
                                }
                                if (!cardGameManager.SupportIsLegitimateForCreature(cardBattleManager.PlayerBattleState.creature,
                                        handler.card))
                                {
                                    return;
                                }

                                nextPhaseButton.SetActive(false);
                                passBattleButton.SetActive(false);
                                cancelButton.SetActive(true);
                                selectSupportTypeParent.gameObject.SetActive(true);
                                CheckForTriggerFocusIcon();
                                selectSupportPowerText.text = LocalisationUtility.GetLocalisation("+{powerAmount} Power").Replace("{powerAmount}", cardGameManager.GetCardPower(handler.card.card).ToString());
                                supportPopupElements.GetComponentInChildren<CardImageHandler>().SetPhysicalCard(handler.card);
                                supportPopupElements.ResetElements();
                                if (cardGameManager.CardPowerModified(handler.card.card))
                                {
                                    supportPopupElements.SetPower(cardGameManager.GetCardPower(handler.card.card));
                                }
                                // When the support's ability differs from the creature's current
                                // one, the area modifier can favour one of them. If it matches the
                                // support's ability a modifier of 2 shows "(+2 Power)"; if it
                                // matches the creature's, the same 2 shows "(-2 Power)". In both
                                // cases the modifier icon and text replace the plain ability icon,
                                // and a zero modifier leaves the text unchanged.
                                bool skipAbilityMessage = false;
                                int cardId = handler.card.card.ability.id;
                                int creatureId = cardBattleManager.PlayerBattleState.GetCurrentAbility().id;
                                supportAbilityWithModIcon.sprite = CardLibraryManager.GetAbilitySprite(cardId);
                                selectSupportAbilityIcon.sprite = CardLibraryManager.GetAbilitySprite(cardId);
                                if (cardId != creatureId)
                                {
                                    int? modifierId = cardGameManager.CurrentModifierAbility?.id;
                                    if (modifierId == cardId)
                                    {
                                        skipAbilityMessage = true;
                                        if (cardGameManager.currentModifierAmount > 0)
                                        {
                                            supportAbilityWithModText.text = LocalisationUtility.GetLocalisation("(+{powerAmount} Power)").Replace("{powerAmount}", cardGameManager.currentModifierAmount.ToString());
                                        } else if (cardGameManager.currentModifierAmount != 0) //If zero, that means neutral area and no message should be shown regardless
                                        {
                                            supportAbilityWithModText.text = LocalisationUtility.GetLocalisation("(-{powerAmount} Power)").Replace("{powerAmount}", cardGameManager.currentModifierAmount.ToString());
                                        }
                                    } else if (modifierId == creatureId)
                                    {
                                        skipAbilityMessage = true;
                                        if (cardGameManager.currentModifierAmount > 0)
                                        {
                                            supportAbilityWithModText.text = LocalisationUtility.GetLocalisation("(-{powerAmount} Power)").Replace("{powerAmount}", cardGameManager.currentModifierAmount.ToString());
                                        } else if (cardGameManager.currentModifierAmount != 0) //If zero, that means neutral area and no message should be shown regardless
                                        {
                                            supportAbilityWithModText.text = LocalisationUtility.GetLocalisation("(+{powerAmount} Power)").Replace("{powerAmount}", cardGameManager.currentModifierAmount.ToString());
                                        }
                                    }
                                }

                                supportAbilityWithModIcon.gameObject.SetActive(skipAbilityMessage);
                                supportAbilityWithModText.gameObject.SetActive(skipAbilityMessage);
                                selectSupportAbilityIcon.gameObject.SetActive(!skipAbilityMessage);
                                
                                lastSelectedSupportCard = handler;
                                // Board cards cannot take focus while the picker is open; both
                                // picker handlers and CancelCurrentAction restore it.
                                ToggleFocussableOfAllPlayedCards(false);
                            }
                            break;
                    }
                    
                    
                }
            }
            // Runs on every call, including mango mode, non-battle states and the early-ignored
            // picks that break out of the switch.
            UpdatePlayedCardSelectables();
        }

        /// <summary>
        /// Sets CanBeFocussed on every board slot of both sides. Turning it off also empties the
        /// hovered-hand list and drops the current hand focus and the hover clone.
        /// </summary>
        private void ToggleFocussableOfAllPlayedCards(bool toggle)
        {
            foreach (var card in opponentUiElements.creatureCards)
            {
                card.GetComponent<PlayingCardHandler>().CanBeFocussed = toggle;
                
            }
            foreach (var card in playerUiElements.creatureCards)
            {
                card.GetComponent<PlayingCardHandler>().CanBeFocussed = toggle;
            }

            foreach (var card in opponentUiElements.supportCards)
            {
                card.GetComponent<PlayingCardHandler>().CanBeFocussed = toggle;
            }
            foreach (var card in playerUiElements.supportCards)
            {
                card.GetComponent<PlayingCardHandler>().CanBeFocussed = toggle;
            }

            if (!toggle)
            {
                currentlyFocussedCards = new List<CardInHandCollider>();
                if (currentlyFocussedCard != null)
                {
                    currentlyFocussedCard.UnfocusSelf();
                }
                hoverCloneHandler.ForceUnfocus();
            }
        }

        /// <summary>
        /// Resets both pass flags; this is the only place they are cleared, so every battle must
        /// start through here before any support is played.
        /// </summary>
        private void StartNewBattle()
        {
            ToggleHandUi(false);
            if (CurrentlyFocussedCard != null)
            {
                RemoveCardFromFocus(CurrentlyFocussedCard);
            }
            playerPassed = false;
            opponentPassed = false;
            nextPhaseButton.SetActive(false);
            UpdatePlayedCardSelectables();
        }

        /// <summary>
        /// Closes the picker, adds the remembered support to the battle as extra power, reveals it
        /// and marks it as fighting, restores board focus, then lets CardAddedToBattle decide who
        /// acts next.
        /// </summary>
        public void SelectSupportAsPower()
        {
            selectSupportTypeParent.gameObject.SetActive(false);
            cardBattleManager.AddSupportToBattle(lastSelectedSupportCard.card, CardBattleManager.CardBattleSupportType.AddPower);
            lastSelectedSupportCard.RevealSupportCard();
            lastSelectedSupportCard.friendlyAttackingIndicator.SetActive(true);
            ToggleFocussableOfAllPlayedCards(true);

            CardAddedToBattle();
        }

        /// <summary>
        /// Same flow as SelectSupportAsPower, but the support lends its ability to the battling
        /// creature instead of power.
        /// </summary>
        public void SelectSupportAsAbility()
        {
            selectSupportTypeParent.gameObject.SetActive(false);
            cardBattleManager.AddSupportToBattle(lastSelectedSupportCard.card, CardBattleManager.CardBattleSupportType.TakeAbility);
            lastSelectedSupportCard.RevealSupportCard();
            lastSelectedSupportCard.friendlyAttackingIndicator.SetActive(true);
            ToggleFocussableOfAllPlayedCards(true);
            CardAddedToBattle();
        }
        
        /// <summary>
        /// Runs after each creature or support joins the battle. It redraws the battle banner, then
        /// picks the next actor from the current result: on a draw the side that just acted keeps
        /// the turn; a player lead hands the turn to the opponent and an opponent lead to the
        /// player, so the side behind always responds.
        /// </summary>
        private void CardAddedToBattle(bool newBattleStarted = false)
        {
            cancelButton.SetActive(false);
            passBattleButton.SetActive(false);
            UpdateDirectionalButtonReferences();
            UpdateBattleInfoContainer(true, newBattleStarted);
            battleTiedPromptBox.SetActive(false);
            // 1.7 s after the opening picks, which lands after the 1.5 s indicator sequence
            // scheduled by UpdateBattleInfoContainer, otherwise 0.7 s.
            float passDelay = newBattleStarted ? 1.7f : 0.7f;
            CardBattleManager.CardBattleResult result = cardBattleManager.GetCurrentBattleResult();
            if (result == CardBattleManager.CardBattleResult.Draw)
            {
                if (CurrentBattleState == CardBattleUiState.WaitingForOpponentToPickSupport ||
                    CurrentBattleState == CardBattleUiState.WaitingForOpponentToPickPlayerCreature)
                {
                    PassTurnToOpponent(passDelay);
                    UpdatePlayedCardSelectables();
                }else if (CurrentBattleState == CardBattleUiState.WaitingForPlayerToPickOpponentCreature ||
                    CurrentBattleState == CardBattleUiState.WaitingForPlayerToPickSupport)
                {
                    CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickSupport;
                    UpdatePlayedCardSelectables();
                    passBattleButton.SetActive(true);
                    ShowBattlePromptMessage(result);
                }
                else
                {
                    ShowBattlePromptMessage(result);                
                }

            } else if (result == CardBattleManager.CardBattleResult.PlayerWin)
            {
                PassTurnToOpponent(passDelay);
            } else if (result == CardBattleManager.CardBattleResult.OpponentWin)
            {
                CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickSupport;
                UpdatePlayedCardSelectables();
                passBattleButton.SetActive(true);
                ShowBattlePromptMessage(result);
            }
            UpdatePlayedCardSelectables();
        }

        /// <summary>
        /// A null support is the opponent passing: the battle ends if the player has already passed
        /// or is winning, otherwise the player is asked for a support. A real support is recorded,
        /// its face-down card revealed, and a speech bubble shows it for 1.8 s before
        /// CardAddedToBattle continues.
        /// </summary>
        public void OpponentSupportSelected(CardBattleManager.CardBattleSupport support)
        {
            if (support == null)
            {
                opponentPassed = true;
                CardBattleManager.CardBattleResult result = cardBattleManager.GetCurrentBattleResult();
                if (playerPassed || result == CardBattleManager.CardBattleResult.PlayerWin)
                {
                    StartCoroutine(EndBattle());
                }
                else
                {
                    CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickSupport;
                    UpdatePlayedCardSelectables();
                    passBattleButton.SetActive(true);
                    ShowBattlePromptMessage(result);
                }
                return;
            }
            cardBattleManager.OpponentBattleState.supports.Add(support);

            // Matched by Equals among the opponent's occupied support slots.
            GameObject cardToReveal = opponentUiElements.supportCards.FirstOrDefault(c =>
                c.GetComponentInChildren<PlayingCardHandler>().cardInSpot && c.GetComponentInChildren<PlayingCardHandler>().card.Equals(support.cardToUse));
            if (cardToReveal == null)
            {
                Debug.LogError("Could not find card in supports: " + support.cardToUse.card.name);
            }
            
            cardToReveal.GetComponentInChildren<PlayingCardHandler>().RevealSupportCard();
            cardToReveal.GetComponentInChildren<PlayingCardHandler>().enemyAttackingIndicator.SetActive(true);
            opponentUiElements.supportSpeechBubbleParent.gameObject.SetActive(true);
            opponentUiElements.supportSpeechBubbleParent.ResetState();
            opponentUiElements.supportSpeechBubbleParent.StartAnimation();
            opponentUiElements.supportSpeechBubbleCard.SetPhysicalCard(support.cardToUse);
            opponentUiElements.supportSpeechBubbleAbility.gameObject.SetActive(support.supportType == CardBattleManager.CardBattleSupportType.TakeAbility);
            opponentUiElements.supportSpeechBubblePower.gameObject.SetActive(support.supportType == CardBattleManager.CardBattleSupportType.AddPower);
            opponentUiElements.supportSpeechBubblePower.text = "+" + cardGameManager.GetCardPower(support.cardToUse.card).ToString();
            opponentUiElements.supportSpeechBubbleAbility.sprite = CardLibraryManager.GetAbilitySprite(support.cardToUse.card.ability.id);
            audioManager.PlayGlobalSound("QuickWhistle");
            TimerUtility.AddTimer(1.8f, () =>
            {
                CardAddedToBattle();
                opponentUiElements.supportSpeechBubbleParent.gameObject.SetActive(false);
            });
            
        }

        /// <summary>
        /// Message priority: the lack of any unrevealed support that matches the player's creature
        /// comes first, then the tie message, then the opponent-winning one.
        /// </summary>
        private void ShowBattlePromptMessage(CardBattleManager.CardBattleResult currentResult)
        {
            battleTiedPromptBox.SetActive(true);
            if (!GetAllPlayedCards().Any(s => s.support && !s.revealed && cardGameManager.SupportIsLegitimateForCreature(cardBattleManager.PlayerBattleState.creature,
                s.card)))
            {
                battleTiedPromptBox.GetComponentInChildren<TextMeshProUGUI>().text =
                    LocalisationUtility.GetLocalisation(noSupportsMessage);
            }
            else if (currentResult == CardBattleManager.CardBattleResult.Draw)
            {
                battleTiedPromptBox.GetComponentInChildren<TextMeshProUGUI>().text =
                    LocalisationUtility.GetLocalisation(battleTiedMessage);
            }
            else
            {
                battleTiedPromptBox.GetComponentInChildren<TextMeshProUGUI>().text =
                    LocalisationUtility.GetLocalisation(opponentWinningMessage);
            }
        }
        
        /// <summary>
        /// These strings are localisation keys passed to GetLocalisation, so changing the wording
        /// changes the lookup as well.
        /// </summary>
        private static readonly string battleTiedMessage = "Battle is tied, activate supports!";
        private static readonly string opponentWinningMessage = "Opponent is winning, activate matching-colour supports!";
        private static readonly string noSupportsMessage = "You have no matching-colour supports to activate";
        
        /// <summary>
        /// Moves to waiting for the opponent's support, then after the delay asks CardGameAiManager
        /// to choose one; with the default of 0 the AI is asked on the next timer tick.
        /// </summary>
        private void PassTurnToOpponent(float delay = 0f)
        {
            CurrentBattleState = CardBattleUiState.WaitingForOpponentToPickSupport;
            TimerUtility.AddTimer(delay, ManagerUtility.GetManager<CardGameAiManager>().SelectSupportToReveal);
        }

        /// <summary>
        /// The player passing ends the battle if the opponent already passed or is winning;
        /// otherwise the opponent gets another chance to add a support immediately.
        /// </summary>
        public void PlayerPassBattleTurn()
        {
            playerPassed = true;
            selectSupportTypeParent.gameObject.SetActive(false);
            passBattleButton.SetActive(false);
            battleStatusText.SetActive(false);
            UpdatePlayedCardSelectables(true);
            if (opponentPassed || cardBattleManager.GetCurrentBattleResult() == CardBattleManager.CardBattleResult.OpponentWin)
            {
                StartCoroutine(EndBattle());
            }
            else
            {
                PassTurnToOpponent();
            }
        }

        /// <summary>
        /// Coroutine that settles the battle: shows both final cards, then the winner, loser or
        /// draw display, exhausts the attacker, discards the supports used and awards trophies, and
        /// unless the game ended returns to choosing an attacker.
        /// </summary>
        private IEnumerator EndBattle()
        {
            yield return new WaitForSeconds(0.2f);
            
            CardBattleManager.CardBattleResult result = cardBattleManager.GetCurrentBattleResult();

            audioManager.PlayGlobalSound("Stretch");
            battleTiedPromptBox.SetActive(false);
            opponentUiElements.battleWinningIndicator.SetActive(false);
            playerUiElements.battleWinningIndicator.SetActive(false);

            // A final power or ability equal to the creature's GetCardPower value or printed
            // ability is replaced by int.MinValue before going to SetCard. Example: base power 3
            // boosted to 5 passes 5, while an unboosted creature passes int.MinValue; the same
            // value is reused for the winner, loser and draw displays.
            int playerFinalPower = cardBattleManager.PlayerBattleState.GetCurrentPower();
            playerFinalPower = playerFinalPower == cardGameManager.GetCardPower(cardBattleManager.PlayerBattleState.creature.card) ? int.MinValue : playerFinalPower;
            int playerFinalAbility = cardBattleManager.PlayerBattleState.GetCurrentAbility().id;
            playerFinalAbility = playerFinalAbility == cardBattleManager.PlayerBattleState.creature.card.ability.id ? int.MinValue : playerFinalAbility;
            
            
            playerUiElements.battlingCardElementsFinalAnimation.SetCard(cardBattleManager.PlayerBattleState.creature, playerFinalPower, playerFinalAbility);

            int opponentFinalPower = cardBattleManager.OpponentBattleState.GetCurrentPower();
            opponentFinalPower = opponentFinalPower == cardGameManager.GetCardPower(cardBattleManager.OpponentBattleState.creature.card) ? int.MinValue : opponentFinalPower;
            int opponentFinalAbility = cardBattleManager.OpponentBattleState.GetCurrentAbility().id;
            opponentFinalAbility = opponentFinalAbility == cardBattleManager.OpponentBattleState.creature.card.ability.id ? int.MinValue : opponentFinalAbility;

            opponentUiElements.battlingCardElementsFinalAnimation.SetCard(cardBattleManager.OpponentBattleState.creature, opponentFinalPower, opponentFinalAbility);

            opponentUiElements.battlingCardElementsFinalAnimation.gameObject.SetActive(true);
            playerUiElements.battlingCardElementsFinalAnimation.gameObject.SetActive(true);
            opponentUiElements.battlingCardElements.gameObject.SetActive(false);
            playerUiElements.battlingCardElements.gameObject.SetActive(false);
            
            yield return new WaitForSeconds(1f);
            audioManager.StopGlobalSound("Stretch");
            audioManager.PlayGlobalSound("CardBattlePlay");
            yield return new WaitForSeconds(0.1f);
            audioManager.StopGlobalSound("CardBattlePlay");
            audioManager.PlayGlobalSound("BattleCardDeath");
            BattlingCardElements loserDisplay = null;
            float battleFinishedInterval = 2.5f;
            // Each side's trophies are the other side's creature plus every support that side used
            // in this battle.
            List<Types.PhysicalCard> playerTrophyCards = new List<Types.PhysicalCard>();
            playerTrophyCards.AddRange(cardBattleManager.OpponentBattleState.supports.Select(s => s.cardToUse));
            playerTrophyCards.Add(cardBattleManager.OpponentBattleState.creature);

            List<Types.PhysicalCard> opponentTrophyCards = new List<Types.PhysicalCard>();
            opponentTrophyCards.AddRange(cardBattleManager.PlayerBattleState.supports.Select(s => s.cardToUse));
            opponentTrophyCards.Add(cardBattleManager.PlayerBattleState.creature);

            if (result == CardBattleManager.CardBattleResult.OpponentWin)
            {
                battleWinnerElements.SetCard(cardBattleManager.OpponentBattleState.creature, opponentFinalPower, opponentFinalAbility);
                battleWinnerElements.transform.parent.gameObject.SetActive(true);
                opponentUiElements.winBattleIndicator.SetActive(true);
                playerUiElements.winBattleIndicator.SetActive(false);
                audioManager.PlayGlobalSound("VictoryTrumpet");
                audioManager.PlayGlobalSound("Boomerang");
                loserDisplay = battleLoserElementsPlayer;
                // The winner gains trophies equal to the losing creature's current power,
                // including any battle boosts.
                UpdateTrophyUi(false, cardBattleManager.PlayerBattleState.GetCurrentPower());

            } else if (result == CardBattleManager.CardBattleResult.PlayerWin)
            {
                battleWinnerElements.SetCard(cardBattleManager.PlayerBattleState.creature, playerFinalPower, playerFinalAbility);
                battleWinnerElements.transform.parent.gameObject.SetActive(true);
                playerUiElements.winBattleIndicator.SetActive(true);
                opponentUiElements.winBattleIndicator.SetActive(false);
                audioManager.PlayGlobalSound("VictoryTrumpet");
                audioManager.PlayGlobalSound("Boomerang");
                loserDisplay = battleLoserElementsOpponent;
                UpdateTrophyUi(true, cardBattleManager.OpponentBattleState.GetCurrentPower());
            } else if (result == CardBattleManager.CardBattleResult.Draw)
            {

                battleDrawElementsOpponent.SetCard(cardBattleManager.OpponentBattleState.creature, opponentFinalPower, opponentFinalAbility);
                battleDrawElementsOpponent.transform.parent.gameObject.SetActive(true);
                battleDrawElementsPlayer.SetCard(cardBattleManager.PlayerBattleState.creature, playerFinalPower, playerFinalAbility);
                battleDrawElementsPlayer.transform.parent.gameObject.SetActive(true);
                battleDrawCardsParent.SetActive(true);
                // Draws use a short 0.5 s pause instead of 2.5 s before the next attacker pick.
                battleFinishedInterval = 0.5f;
                battleDrawElements.SetActive(true);
            }

            if (loserDisplay != null)
            {
                if (result == CardBattleManager.CardBattleResult.OpponentWin)
                {
                    loserDisplay.SetCard(cardBattleManager.PlayerBattleState.creature, playerFinalPower, playerFinalAbility);
                    loserDisplay.transform.parent.parent.parent.gameObject.SetActive(true);
                }
                if (result == CardBattleManager.CardBattleResult.PlayerWin)
                {
                    loserDisplay.SetCard(cardBattleManager.OpponentBattleState.creature, opponentFinalPower, opponentFinalAbility);
                    loserDisplay.transform.parent.parent.parent.gameObject.SetActive(true);
                }
            }

            yield return new WaitForSeconds(2.5f);
            // The creature of the side whose turn it is, the attacker, is exhausted so it cannot
            // attack again until the end phase readies it.
            if (cardGameManager.PlayersTurn)
            {
                GetAllPlayedCards().First(c => c.cardInSpot && c.card.Equals(cardBattleManager.PlayerBattleState.creature)).ToggleCardExhausted(true);
            }
            else
            {
                GetAllPlayedCards().First(c => c.cardInSpot && c.card.Equals(cardBattleManager.OpponentBattleState.creature)).ToggleCardExhausted(true);
            }
            
            bool gameEnd = false;
            switch (result)
            {
                // A win discards only the winner's used supports and passes the loser's cards to
                // AddTrophiesAndCheckForGameEnd; a draw below discards both sides' used supports
                // and awards nothing.
                case CardBattleManager.CardBattleResult.PlayerWin:
                {
                    foreach (var card in cardGameManager.playerGameState.supports.FindAll(c => cardBattleManager.PlayerBattleState.supports.Any(d => d.cardToUse.Equals(c))))
                    {
                        cardGameManager.playerGameState.DiscardFromBoard(card);
                    }
                    gameEnd = cardGameManager.AddTrophiesAndCheckForGameEnd(true, playerTrophyCards);
                    if (!gameEnd)
                    {
                        SetBattleStatusMessage(LocalisationUtility.GetLocalisation("You Win!"));
                    }

                    break;
                }
                case CardBattleManager.CardBattleResult.OpponentWin:
                {
                    foreach (var card in cardGameManager.opponentGameState.supports.FindAll(c => cardBattleManager.OpponentBattleState.supports.Any(d => d.cardToUse.Equals(c))))
                    {
                        cardGameManager.opponentGameState.DiscardFromBoard(card, false);
                    }
                    gameEnd = cardGameManager.AddTrophiesAndCheckForGameEnd(false, opponentTrophyCards);
                    if (!gameEnd)
                    {
                        SetBattleStatusMessage(LocalisationUtility.GetLocalisation("Opponent Wins!"));
                    }
                    break;
                }
                case CardBattleManager.CardBattleResult.Draw:
                {
                    foreach (var card in cardGameManager.opponentGameState.supports.FindAll(c => cardBattleManager.OpponentBattleState.supports.Any(d => d.cardToUse.Equals(c))))
                    {
                        cardGameManager.opponentGameState.DiscardFromBoard(card, false);
                    }
                    foreach (var card in cardGameManager.playerGameState.supports.FindAll(c => cardBattleManager.PlayerBattleState.supports.Any(d => d.cardToUse.Equals(c))))
                    {
                        cardGameManager.playerGameState.DiscardFromBoard(card);
                    }
                    SetBattleStatusMessage(LocalisationUtility.GetLocalisation("Draw!"));
                    break;
                }
            }
            foreach (GameObject card in opponentUiElements.creatureCards)
            {
                card.GetComponent<PlayingCardHandler>().enemyAttackingIndicator.SetActive(false);
            }
            foreach (GameObject card in playerUiElements.creatureCards)
            {
                card.GetComponent<PlayingCardHandler>().friendlyAttackingIndicator.SetActive(false);
            }
            battleInfoDisplayParent.gameObject.SetActive(false);

            // If the game did not end, after the interval the battle returns to choosing an
            // attacker for whoever's turn it is; on the opponent's turn the AI is asked to pick
            // straight away.
            if (!gameEnd)
            {
                yield return new WaitForSeconds(battleFinishedInterval);
                battleStatusText.SetActive(false);
                if (ManagerUtility.GetManager<CardGameManager>().PlayersTurn)
                {
                    CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickAttackingCreature;
                }
                else
                {
                    CurrentBattleState = CardBattleUiState.WaitingForOpponentToPickAttackingCreature;
                    ManagerUtility.GetManager<CardGameAiManager>().SelectCreatureForBattle();
                }
                UpdateDirectionalButtonReferences();
                ControllerFocusDefaultCard();
                UpdatePlayedCardSelectables();
                nextPhaseButton.SetActive(ManagerUtility.GetManager<CardGameManager>().PlayersTurn);
                passBattleButton.SetActive(false);
            }
        }

        private void SetBattleStatusMessage(string message)
        {
            battleStatusText.GetComponentInChildren<TextMeshProUGUI>().text = message;
        }

        /// <summary>
        /// Card k of the list starts at 1 + 0.3k seconds (1.0, 1.3, 1.6 ...): death particles
        /// first, then 0.5 s later a copy flies to the trophy pile and the board slot is emptied.
        /// Each card must still be on the board when its timer fires.
        /// </summary>
        public void AnimateCardsToTrophy(bool playerTrophies, List<Types.PhysicalCard> cards)
        {
            float delayBetweenCards = 1f;
            foreach (var card in cards)
            {
                TimerUtility.AddTimer(delayBetweenCards, () =>
                {
                    PlayingCardHandler matchingCard = GetAllPlayedCards().First(c => c.cardInSpot && c.card.Equals(card));
                    matchingCard.StartDeathParticles();
                    TimerUtility.AddTimer(0.5f, () =>
                    {
                        AnimateTrophyCard(matchingCard.card, playerTrophies ? playerUiElements : opponentUiElements,
                            matchingCard.cardOnTable.transform.position);
                        matchingCard.ToggleCardInSpot(false);
                    });
                });
                delayBetweenCards += 0.3f;
            }
        }

        /// <summary>
        /// Recomputes which board cards respond to picks: the player's unexhausted creatures while
        /// choosing an attacker, the opponent's creatures while choosing a target, and the player's
        /// matching, not-yet-used supports while choosing a support with the picker closed.
        /// Everything is off outside Battle, after the game ends, or when forceUnfocus is set.
        /// </summary>
        private void UpdatePlayedCardSelectables(bool forceUnfocus = false)
        {
            bool gameFinished = cardGameManager.GameFinished;
            foreach (PlayingCardHandler card in playerUiElements.creatureCards.Select(s => s.GetComponent<PlayingCardHandler>()))
            {
                card.ToggleCardSelectable(!forceUnfocus && card.cardInSpot && cardGameManager.CurrentGameState == CardGameManager.CardGameState.Battle && CurrentBattleState == CardBattleUiState.WaitingForPlayerToPickAttackingCreature && !card.exhausted && !gameFinished);
            }

            foreach (PlayingCardHandler card in playerUiElements.supportCards.Select(s => s.GetComponent<PlayingCardHandler>()))
            {
                card.ToggleCardSelectable(!forceUnfocus && card.cardInSpot && cardGameManager.CurrentGameState == CardGameManager.CardGameState.Battle && CurrentBattleState == CardBattleUiState.WaitingForPlayerToPickSupport && !selectSupportTypeParent.gameObject.activeInHierarchy && (cardGameManager.SupportIsLegitimateForCreature(cardBattleManager.PlayerBattleState.creature, card.card)) && !cardBattleManager.PlayerBattleState.supports.Any(s => s.cardToUse.Equals(card.card)) && !gameFinished);
            }

            foreach (PlayingCardHandler card in opponentUiElements.creatureCards.Select(s => s.GetComponent<PlayingCardHandler>()))
            {
                card.ToggleCardSelectable(!forceUnfocus && card.cardInSpot && cardGameManager.CurrentGameState == CardGameManager.CardGameState.Battle && CurrentBattleState == CardBattleUiState.WaitingForPlayerToPickOpponentCreature && !gameFinished);

            }
        }

        /// <summary>
        /// Sub-state of the Battle phase; the first three values wait on the player, the last three
        /// on the opponent.
        /// </summary>
        public enum CardBattleUiState
        {
            WaitingForPlayerToPickAttackingCreature,
            WaitingForPlayerToPickOpponentCreature,
            WaitingForPlayerToPickSupport,
            WaitingForOpponentToPickSupport,
            WaitingForOpponentToPickAttackingCreature,
            WaitingForOpponentToPickPlayerCreature,
        }

        CardBattleUiState currentBattleState;
        /// <summary>
        /// Each assignment resets the next-phase and pass buttons, applies the state's own button
        /// texts, visibility and controller focus, then recomputes interaction. The rules check
        /// runs after the field is stored because it reads currentBattleState.
        /// </summary>
        public CardBattleUiState CurrentBattleState
        {
            get => currentBattleState;
            set
            {
                currentBattleState = value;
                nextPhaseButton.SetActive(false);
                passBattleButton.SetActive(cardGameManager.PlayersTurn);
                UpdateRulesButtonVisibility(cardGameManager.PlayersTurn, true, cardGameManager.CurrentTurn == 1 && ManagerUtility.GetManager<CardGameTutorialManager>().IsFirstBattleOnIsland(), false);
                switch (currentBattleState)
                {
                    case CardBattleUiState.WaitingForPlayerToPickAttackingCreature:
                    {
                        passBattleButton.SetActive(false);
                        nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("End Turn");
                        nextPhaseButton.SetActive(true);
                        SetGameStateNotificationMessage(LocalisationUtility.GetLocalisation("Select Attacking Creature"));
                        UpdateControllerFocussable();
                    } break;
                    case CardBattleUiState.WaitingForPlayerToPickOpponentCreature:
                    {
                        passBattleButton.SetActive(false);
                        nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("Next");
                        SetGameStateNotificationMessage(LocalisationUtility.GetLocalisation("Select Creature to Attack"));
                        UpdateControllerFocussable();
                    } break;
                    case CardBattleUiState.WaitingForPlayerToPickSupport:
                    {
                        passBattleButton.SetActive(true);
                        nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("Next");
                        SetGameStateNotificationMessage(LocalisationUtility.GetLocalisation("Select Support"));
                        UpdateControllerFocussable();
                    } break;
                    case CardBattleUiState.WaitingForOpponentToPickSupport:
                    {
                        nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("Next");
                        ToggleHandUi(false);
                        nextPhaseButton.SetActive(false);
                        passBattleButton.SetActive(false);
                    } break;
                    case CardBattleUiState.WaitingForOpponentToPickAttackingCreature:
                    {
                        nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("Next");
                        nextPhaseButton.SetActive(false);
                        passBattleButton.SetActive(false);
                    } break;
                    case CardBattleUiState.WaitingForOpponentToPickPlayerCreature:
                    {
                        nextPhaseButtonText.text = LocalisationUtility.GetLocalisation("Next");
                        nextPhaseButton.SetActive(false);
                        passBattleButton.SetActive(false);
                    } break;
                }
                CheckForPlayerInteraction();
                TimerUtility.AddTimer(0.1f, () =>
                {
                    ManagerUtility.GetManager<CardGameTutorialManager>().CheckForMessageUpdate();
                });
            }
        }

        private void SetGameStateNotificationMessage(string message)
        {
        }

        /// <summary>
        /// Moves controller focus to the first occupied card in the row the current battle state
        /// asks for; focus is left alone in the opponent states or when that row is empty.
        /// </summary>
        private void UpdateControllerFocussable()
        {
            DirectionalSelectableForController toFocus = null;
            switch (currentBattleState)
            {
                case CardBattleUiState.WaitingForPlayerToPickAttackingCreature:
                    toFocus = GetAllPlayedCards().Where(c => c.playerCard && !c.support).FirstOrDefault(c => c.cardInSpot);
                    break;
                case CardBattleUiState.WaitingForPlayerToPickOpponentCreature:
                    toFocus = GetAllPlayedCards().Where(c => !c.playerCard && !c.support).FirstOrDefault(c => c.cardInSpot);
                    break;
                case CardBattleUiState.WaitingForPlayerToPickSupport:
                    toFocus = GetAllPlayedCards().Where(c => c.playerCard && c.support).FirstOrDefault(c => c.cardInSpot);
                    break;
            }
            if (toFocus != null)
            {
                controllerManager.SetFocusForDirectionalEvents(toFocus);
            }
        }

        /// <summary>
        /// Set when the support picker opens and read by both picker handlers; cleared by
        /// CancelCurrentAction.
        /// </summary>
        private PlayingCardHandler lastSelectedSupportCard;

        /// <summary>
        /// Shows the battle banner with both battling creatures. Ability and power overrides appear
        /// only when they differ from the card's printed values, and every result display from the
        /// previous battle is reset first.
        /// </summary>
        private void UpdateBattleInfoContainer(bool toggle, bool newBattleStarted = false)
        {
            battleInfoDisplayParent.gameObject.SetActive(toggle);
            var playerState = cardBattleManager.PlayerBattleState;
            var opponentState = cardBattleManager.OpponentBattleState;
            
            if (toggle)
            {
                opponentUiElements.battlingCardElements.gameObject.SetActive(true);
                playerUiElements.battlingCardElements.gameObject.SetActive(true);
                battleDrawElements.SetActive(false);
                battleDrawCardsParent.SetActive(false);
                
                playerUiElements.battlingCardElements.ResetElements();
                playerUiElements.battlingCardElementsFinalAnimation.ResetElements();
                opponentUiElements.battlingCardElements.ResetElements();
                opponentUiElements.battlingCardElementsFinalAnimation.ResetElements();
                battleWinnerElements.ResetElements();
                playerUiElements.battlingCardElements.gameObject.SetActive(true);
                opponentUiElements.battlingCardElements.gameObject.SetActive(true);
                battleWinnerElements.transform.parent.gameObject.SetActive(false);
                battleLoserElementsPlayer.transform.parent.parent.parent.gameObject.SetActive(false);
                battleLoserElementsOpponent.transform.parent.parent.parent.gameObject.SetActive(false);
                playerUiElements.battlingCardElementsFinalAnimation.gameObject.SetActive(false);
                opponentUiElements.battlingCardElementsFinalAnimation.gameObject.SetActive(false);

                playerUiElements.battleCard.SetPhysicalCard(playerState.creature);
                opponentUiElements.battleCard.SetPhysicalCard(opponentState.creature);

                if (playerState.GetCurrentAbility().id != playerState.creature.card.ability.id)
                {
                    playerUiElements.battlingCardElements.SetAbility(playerState.GetCurrentAbility().id);
                }
                if (opponentState.GetCurrentAbility().id != opponentState.creature.card.ability.id)
                {
                    opponentUiElements.battlingCardElements.SetAbility(opponentState.GetCurrentAbility().id);
                }

                if (opponentState.GetCurrentPower() != opponentState.creature.card.power)
                {
                    opponentUiElements.battlingCardElements.SetPower(opponentState.GetCurrentPower());
                }
                if (playerState.GetCurrentPower() != playerState.creature.card.power)
                {
                    playerUiElements.battlingCardElements.SetPower(playerState.GetCurrentPower());
                }

                playerUiElements.battleBannerAbilityIcon.sprite =
                    CardLibraryManager.GetAbilitySprite(playerState.GetCurrentAbility().id);
                playerUiElements.battleBannerPowerAmount.text = playerState.GetCurrentPower().ToString();

                opponentUiElements.battleBannerAbilityIcon.sprite =
                    CardLibraryManager.GetAbilitySprite(opponentState.GetCurrentAbility().id);
                opponentUiElements.battleBannerPowerAmount.text = opponentState.GetCurrentPower().ToString();

                // Overall lead comes from GetCurrentAdvantage, an ability lead means one ability
                // counters the other's, and a power lead needs a strictly higher number. Ties
                // leave both sides' indicators off.
                bool playerWinning = playerState.GetCurrentAdvantage(opponentState) >
                                     opponentState.GetCurrentAdvantage(playerState);
                bool opponentWinning = playerState.GetCurrentAdvantage(opponentState) <
                                       opponentState.GetCurrentAdvantage(playerState);
                bool playerAbilityWinning = playerState.GetCurrentAbility().counterableId == opponentState.GetCurrentAbility().id;
                bool opponentAbilityWinning = opponentState.GetCurrentAbility().counterableId == playerState.GetCurrentAbility().id;
                bool playerPowerWinning = playerState.GetCurrentPower() > opponentState.GetCurrentPower();
                bool opponentPowerWinning = opponentState.GetCurrentPower() > playerState.GetCurrentPower();
                float sequenceTime = 0.5f;
                
                // Opening picks clear all indicators and reveal ability at 0.5 s, power at 1.0 s
                // and overall at 1.5 s. Later updates replay only indicators whose side changed,
                // each 0.5 s after the previous one; if only power and overall change, power shows
                // at 0.5 s and overall at 1.0 s.
                if (newBattleStarted)
                {
                    playerUiElements.battleWinningIndicator.SetActive(false);
                    playerUiElements.battleBannerAbilityWinningIndicator.SetActive(false);
                    playerUiElements.battleBannerPowerWinningIndicator.SetActive(false);
                    opponentUiElements.battleWinningIndicator.SetActive(false);
                    opponentUiElements.battleBannerAbilityWinningIndicator.SetActive(false);
                    opponentUiElements.battleBannerPowerWinningIndicator.SetActive(false);
                    TimerUtility.AddTimer(sequenceTime, () =>
                    {
                        ToggleWinningIndicator(playerUiElements.battleBannerAbilityWinningIndicator, playerAbilityWinning);
                        ToggleWinningIndicator(opponentUiElements.battleBannerAbilityWinningIndicator, opponentAbilityWinning);
                    });
                    sequenceTime += 0.5f;
                    TimerUtility.AddTimer(sequenceTime, () =>
                    {
                        ToggleWinningIndicator(playerUiElements.battleBannerPowerWinningIndicator, playerPowerWinning);
                        ToggleWinningIndicator(opponentUiElements.battleBannerPowerWinningIndicator, opponentPowerWinning);
                    });
                    sequenceTime += 0.5f;
                    TimerUtility.AddTimer(sequenceTime, () =>
                    {
                        ToggleWinningIndicator(playerUiElements.battleWinningIndicator, playerWinning);
                        ToggleWinningIndicator(opponentUiElements.battleWinningIndicator, opponentWinning);
                    });
                }
                else
                {
                    // Compares the newly computed lead with what is active on screen now, so
                    // unchanged indicators keep their state and do not replay.
                    bool overallWinChanged = playerWinning != playerUiElements.battleWinningIndicator.activeInHierarchy ||
                                      !(opponentWinning == opponentUiElements.battleWinningIndicator.activeInHierarchy);
                    bool abilityWinChanged = playerAbilityWinning !=
                                             playerUiElements.battleBannerAbilityWinningIndicator.activeInHierarchy || !(opponentAbilityWinning == opponentUiElements.battleBannerAbilityWinningIndicator.activeInHierarchy);

                    bool powerWinChanged = playerPowerWinning !=
                                           playerUiElements.battleBannerPowerWinningIndicator.activeInHierarchy || !(opponentPowerWinning == opponentUiElements.battleBannerPowerWinningIndicator.activeInHierarchy);
                    if (abilityWinChanged)
                    {
                        playerUiElements.battleBannerAbilityWinningIndicator.SetActive(false);
                        opponentUiElements.battleBannerAbilityWinningIndicator.SetActive(false);
                        TimerUtility.AddTimer(sequenceTime, () =>
                        {
                                playerUiElements.battleBannerAbilityWinningIndicator.SetActive(playerAbilityWinning);
                                opponentUiElements.battleBannerAbilityWinningIndicator.SetActive(opponentAbilityWinning);
                        });
                        sequenceTime += 0.5f;
                    }
                    
                    if (powerWinChanged)
                    {
                        playerUiElements.battleBannerPowerWinningIndicator.SetActive(false);
                        opponentUiElements.battleBannerPowerWinningIndicator.SetActive(false);
                        TimerUtility.AddTimer(sequenceTime, () =>
                        {
                            
                            playerUiElements.battleBannerPowerWinningIndicator.SetActive(playerPowerWinning);
                            opponentUiElements.battleBannerPowerWinningIndicator.SetActive(opponentPowerWinning);
                        });
                        sequenceTime += 0.5f;
                    }

                    if (overallWinChanged)
                    {
                        playerUiElements.battleWinningIndicator.SetActive(false);
                        opponentUiElements.battleWinningIndicator.SetActive(false);
                        TimerUtility.AddTimer(sequenceTime, () =>
                        {
                            playerUiElements.battleWinningIndicator.SetActive(playerWinning);
                            opponentUiElements.battleWinningIndicator.SetActive(opponentWinning);
                        });
                    }
                }

            }
        }

        /// <summary>
        /// When turned on, the indicator's animation is reset and started 0.01 s after the object
        /// is activated.
        /// </summary>
        private void ToggleWinningIndicator(GameObject indicator, bool winning)
        {
            if (winning)
            {
                indicator.SetActive(true);
                TimerUtility.AddTimer(0.01f,
                    () =>
                    {
                        indicator.GetComponentInChildren<UIElementAnimate>().ResetState();
                        indicator.GetComponentInChildren<UIElementAnimate>().StartAnimation();
                    });
            }
            else
            {
                indicator.SetActive(false);
            }
        }

        /// <summary>
        /// Ignored on the opponent's turn. In mango mode a pick moves the card out of the hand into
        /// the next free mango slot and, at the second pick, shows the confirm button; outside
        /// mango mode a controller pick starts carrying the card and enables cancelling.
        /// </summary>
        public void CardInHandSelected(CardInHandCollider handler)
        {
            if (!cardGameManager.PlayersTurn)
            {
                return;
            }
            if (InMangoMode)
            {
                if (cardsSelectedForMangoMode.Count < nCardsNeededForMango)
                {
                    if (!cardsSelectedForMangoMode.Contains(handler.imageHandler.GetPhysicalCard()))
                    {
                        cardsSelectedForMangoMode.Add(handler.imageHandler.GetPhysicalCard());
                        RemoveCardFromFocus(handler);
                        cardGameManager.RemoveCardFromHand(true, handler.imageHandler.GetPhysicalCard());
                        GameObject nextUnselectedCard = mangoCards.FirstOrDefault(c => !c.activeInHierarchy);
                        nextUnselectedCard.SetActive(true);
                        nextUnselectedCard.GetComponentInChildren<CardImageHandler>().SetPhysicalCard(handler.imageHandler.GetPhysicalCard());
                        
                        if (cardsSelectedForMangoMode.Count >= nCardsNeededForMango)
                        {
                            mangoConfirmButton.SetActive(true);
                        } else if (controllerManager.controllerActive)
                        {
                            ControllerFocusDefaultCard();
                        }
                    }
                    else
                    {
                        cardsSelectedForMangoMode.Remove(handler.imageHandler.GetPhysicalCard());
                        handler.mangoIndicator.SetActive(false);
                    }
                }
            } else if (controllerManager.controllerActive)
            {
                handler.StartDragging();
                cancelButton.SetActive(true);
            }
        }

        /// <summary>
        /// Undoes the latest pending choice: in the main phase it closes a legendary confirmation
        /// and returns a held card; in battle it steps back from choosing a target to choosing an
        /// attacker, or closes the support picker. Any other situation is logged as an error.
        /// </summary>
        public void CancelCurrentAction()
        {
            switch (cardGameManager.CurrentGameState)
            {
                case CardGameManager.CardGameState.MainPhase:
                {
                    ToggleFocussableOfAllPlayedCards(true);
                    if (confirmLegendaryButtonParent.activeInHierarchy)
                    {
                        ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().ToggleConfirmUseLegendary(false);
                    }

                    if (currentlyDraggingCard != null)
                    {
                        // Both drop areas are told they lost controller focus before the hold
                        // ends.
                        supportDropAreaCollider.GetComponent<WorldCollider>().ControllerUnfocussed();
                        creatureDropAreaCollider.GetComponent<WorldCollider>().ControllerUnfocussed();
                        StopDraggingCard();
                        cancelButton.SetActive(false);
                    }
                }
                    break;
                case CardGameManager.CardGameState.Battle:
                {
                    switch (CurrentBattleState)
                    {
                        case CardBattleUiState.WaitingForPlayerToPickOpponentCreature:
                        {
                            foreach (PlayingCardHandler card in GetAllPlayedCards())
                            {
                                card.friendlyAttackingIndicator.SetActive(false);
                            }

                            CurrentBattleState = CardBattleUiState.WaitingForPlayerToPickAttackingCreature;
                            UpdatePlayedCardSelectables();
                            cancelButton.SetActive(false);
                            ControllerFocusDefaultCard();
                            nextPhaseButton.SetActive(true);
                        } break;
                        case CardBattleUiState.WaitingForPlayerToPickSupport:
                        {
                            selectSupportTypeParent.gameObject.SetActive(false);
                            CheckForTriggerFocusIcon();
                            ToggleFocussableOfAllPlayedCards(true);
                            lastSelectedSupportCard = null;
                            UpdatePlayedCardSelectables();
                            cancelButton.SetActive(false);
                            ControllerFocusDefaultCard(0.1f, true);
                            passBattleButton.SetActive(true);
                        } break;
                        default:
                        {
                            LogErrorForCancelButton();
                        } break;
                    }
                }
                    break;
                case CardGameManager.CardGameState.EndPhase:
                {
                    ToggleFocussableOfAllPlayedCards(false);
                    LogErrorForCancelButton();
                }
                    break;
            }
        }

        private void LogErrorForCancelButton()
        {
            Debug.LogError("Cancel button action unhandled");
        }

        public void PerformMango()
        {
            ToggleMangoMode();
        }

        /// <summary>
        /// Finds the board slot holding the card on either side, animates a copy to the given
        /// side's discard pile and empties the slot; it logs and returns when the card is not on
        /// the board.
        /// </summary>
        public void DiscardCardFromBoard(PhysicalCard card, bool player)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            PlayingCardHandler matchingCard = GetAllPlayedCards().FirstOrDefault(c => c.cardInSpot && c.card.Equals(card));
            if (matchingCard == null)
            {
                Debug.LogError("Could not find matching card to discard " + card?.card?.name);
                return;
            }
            AnimateDiscardedCard(matchingCard.card, uiElements, matchingCard.transform.position);
            matchingCard.ToggleCardInSpot(false);
            matchingCard.ToggleHoverCard(false);
        }
        
        public void DiscardCardFromHand(PhysicalCard card, bool player)
        {
            // The discard copy starts from the side's offscreen hand position, since hand cards
            // have no place on the table.
            AnimateCardFromHandToDiscard(card, player);
            RemoveCardFromHand(player, card);
        }

        public void AnimateCardFromHandToDiscard(PhysicalCard card, bool player)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            AnimateDiscardedCard(card, uiElements, uiElements.offscreenHandPosition.position);
        }

        /// <summary>
        /// Builds a fresh list of occupied slots in a fixed order: player creatures, player
        /// supports, opponent creatures, opponent supports. Callers that take the first match rely
        /// on this order.
        /// </summary>
        public List<PlayingCardHandler> GetAllPlayedCards()
        {
            List<PlayingCardHandler> allCards = new List<PlayingCardHandler>(playerUiElements.creatureCards.FindAll(c => c.GetComponent<PlayingCardHandler>().cardInSpot).Select(c => c.GetComponent<PlayingCardHandler>()));
            allCards.AddRange(playerUiElements.supportCards.FindAll(c => c.GetComponent<PlayingCardHandler>().cardInSpot).Select(c => c.GetComponent<PlayingCardHandler>()));
            allCards.AddRange(opponentUiElements.creatureCards.FindAll(c => c.GetComponent<PlayingCardHandler>().cardInSpot).Select(c => c.GetComponent<PlayingCardHandler>()));
            allCards.AddRange(opponentUiElements.supportCards.FindAll(c => c.GetComponent<PlayingCardHandler>().cardInSpot).Select(c => c.GetComponent<PlayingCardHandler>()));

            return allCards;
        }
        
        /// <summary>
        /// Clones the pile's first child as a template, places the clone at the start position and
        /// animates it by the offset to the pile, raised 0.03 per existing child and tilted up to 5
        /// degrees either way. Example: a pile of 4 children (template plus 3 cards) lands the new
        /// card 0.12 higher. The first child must stay in place as the template.
        /// </summary>
        private static void AnimateDiscardedCard(PhysicalCard card, CardGamePlayerUiElements uiElements, Vector3 cardStartingPosition)
        {
            int currentCardsInPile = uiElements.discardParent.childCount;
            GameObject discardTarget = uiElements.discardParent.GetChild(0).gameObject;
            GameObject spawnedCard = Instantiate(discardTarget, uiElements.discardParent);
            spawnedCard.SetActive(true);
            spawnedCard.GetComponentInChildren<WorldCardHandler>().SetCard(card);
            spawnedCard.transform.position = discardTarget.transform.position;
            WorldObjectAnimate animator = spawnedCard.GetComponent<WorldObjectAnimate>();
            animator.positionDelta = uiElements.discardParent.position - cardStartingPosition;
            animator.positionDelta.y += currentCardsInPile * 0.03f;
            animator.rotationDelta = new Vector3(0,0,RandomUtility.Range(-5f, 5f));
            spawnedCard.transform.position = cardStartingPosition;
            animator.Initialize(true);
            animator.StartForwardAnimation();
        }
        
        /// <summary>
        /// Same animation as AnimateDiscardedCard, aimed at the trophy pile and using its first
        /// child as the template.
        /// </summary>
        private static void AnimateTrophyCard(PhysicalCard card, CardGamePlayerUiElements uiElements, Vector3 cardStartingPosition)
        {
            int currentCardsInPile = uiElements.trophyParent.childCount;
            GameObject discardTarget = uiElements.trophyParent.GetChild(0).gameObject;
            GameObject spawnedCard = Instantiate(discardTarget, uiElements.trophyParent);
            spawnedCard.SetActive(true);
            spawnedCard.GetComponentInChildren<WorldCardHandler>().SetCard(card);
            spawnedCard.transform.position = discardTarget.transform.position;
            WorldObjectAnimate animator = spawnedCard.GetComponent<WorldObjectAnimate>();
            animator.positionDelta = uiElements.trophyParent.position - cardStartingPosition;
            animator.positionDelta.y += currentCardsInPile * 0.03f;
            animator.rotationDelta = new Vector3(0,0,RandomUtility.Range(-5f, 5f));
            spawnedCard.transform.position = cardStartingPosition;
            animator.Initialize(true);
            animator.StartForwardAnimation();
        }
          
        /// <summary>
        /// Duplicates are ignored, so a card entering the cursor area twice is listed once.
        /// </summary>
        public void AddCardToFocus(CardInHandCollider toFocus)
        {
            if (!currentlyFocussedCards.Contains(toFocus))
            {
                currentlyFocussedCards.Add(toFocus);
            }
        }

        /// <summary>
        /// Swaps the hand-image toggle from the old focus to the new one, then fills the hover card
        /// from toFocus. Its power is overridden only when the area modifier's ability matches the
        /// card's ability, then the hover card is positioned and its show animation restarts.
        /// </summary>
        public void FocusHandCard(CardInHandCollider toFocus)
        {
            audioManager.PlayGlobalSound("NPCVoice13");
            CurrentlyFocussedCard?.ToggleHandCardImage(true);
            CurrentlyFocussedCard = toFocus;
            CurrentlyFocussedCard?.ToggleHandCardImage(false);
            Types.PhysicalCard hoverCardObject = toFocus.imageHandler.GetPhysicalCard();
            hoverCard.GetComponent<BattlingCardElements>().ResetElements();
            hoverCard.GetComponentInChildren<CardImageHandler>().SetPhysicalCard(hoverCardObject);
            int? modifierId = cardGameManager.CurrentModifierAbility?.id;
            int cardId = hoverCardObject.card.ability.id;
            if (modifierId == cardId)
            {
                hoverCard.GetComponent<BattlingCardElements>().SetPower(cardGameManager.GetCardPower(hoverCardObject.card));
            }
            UpdateHoverHandCardPosition();
            
            hoverCard.GetComponentInChildren<UIElementAnimate>().Initialize();
            hoverCard.GetComponentInChildren<UIElementAnimate>().StartAnimation();
            hoverCard.SetActive(true);
        }

        /// <summary>
        /// Follows the focused hand card every frame; the y coordinate is clamped so the hover card
        /// never goes below zero.
        /// </summary>
        private void UpdateHoverHandCardPosition()
        {
            if (CurrentlyFocussedCard == null)
            {
                return;
            }
            Vector3 offsetPosition = CurrentlyFocussedCard.transform.position + hoverCardOffsetProportion * screenSizeUtility.GetScreenSize().x;
            offsetPosition.y = Mathf.Clamp(offsetPosition.y, 0f, float.MaxValue);
            hoverCard.transform.position = offsetPosition;
        }

        /// <summary>
        /// When the removed card had focus, the hover card hides and focus passes to the first card
        /// still under the cursor, or is cleared. draggingCardOut wipes all hover state regardless
        /// of which card was removed.
        /// </summary>
        public void RemoveCardFromFocus(CardInHandCollider toUnfocus, bool draggingCardOut = false)
        {
            currentlyFocussedCards.Remove(toUnfocus);
            if (CurrentlyFocussedCard != null)
            {
                if (CurrentlyFocussedCard == toUnfocus)
                {
                    hoverCard.SetActive(false);
                    if (currentlyFocussedCards.Count > 0)
                    {
                        currentlyFocussedCards.First().FocusSelf();

                    }
                    else
                    {
                        CurrentlyFocussedCard = null;
                    }
                }
            }

            if (draggingCardOut)
            {
                CurrentlyFocussedCard = null;
                hoverCard.SetActive(false);
                currentlyFocussedCards = new List<CardInHandCollider>();
            }
        }

        /// <summary>
        /// Moves every hand card from its starting pose towards its goal pose by the curve's value,
        /// using LerpAngle so rotations take the short way round.
        /// </summary>
        void AlignCardsInHand()
        {
            if (currentHandAnimationTimer < handAnimationCurve.keys.Last().time)
            {
                currentHandAnimationTimer += Time.deltaTime;
                float handLerp =
                    handAnimationCurve.Evaluate(currentHandAnimationTimer);
                foreach (GoalCardTransform card in currentCardHandGoals)
                {
                    if (card != null && card.cardTransform != null)
                    {
                        card.cardTransform.anchoredPosition = Vector3.Lerp(card.startingAnchoredPosition, card.goalAnchoredPosition, handLerp);
                        Vector3 rotation = new Vector3(0, 0,
                            Mathf.LerpAngle(card.startingRotation, card.goalRotation, handLerp));
                        card.cardTransform.localEulerAngles = rotation;
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every discard copy but keeps child 0, the template AnimateDiscardedCard clones.
        /// </summary>
        public void ClearDiscard(bool player)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            int index = 0;
            foreach (Transform card in uiElements.discardParent)
            {
                if (index != 0)
                {
                    Destroy(card.gameObject);
                }

                index++;
            }
        }
        
        /// <summary>
        /// Keeps child 0, the template AnimateTrophyCard clones, and destroys the rest.
        /// </summary>
        public void ClearTrophies(bool player)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            int index = 0;
            foreach (Transform card in uiElements.trophyParent)
            {
                if (index != 0)
                {
                    Destroy(card.gameObject);
                }

                index++;
            }
        }

        /// <summary>
        /// Child 0 is kept hidden as the template and all other children are destroyed. Cards are
        /// stacked from the last to the first, each 0.012 higher, so the first card ends on top:
        /// with 3 cards, card 2 sits at +0, card 1 at +0.012 and card 0 at +0.024.
        /// </summary>
        public void CreateDeck(bool player, List<Types.PhysicalCard> cards)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            int childIndex = 0;
            foreach (Transform card in uiElements.deckParent)
            {
                if (childIndex != 0)
                {
                    Destroy(card.gameObject);
                }
                else
                {
                    card.gameObject.SetActive(false);
                }

                childIndex++;
            }
            GameObject root = uiElements.deckParent.GetChild(0).gameObject;
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                Types.PhysicalCard card = cards[i];
                GameObject newCard = Instantiate(root);
                newCard.gameObject.SetActive(true);
                newCard.GetComponentInChildren<WorldCardHandler>().SetCard(card);
                newCard.transform.SetParent(uiElements.deckParent);
                Vector3 position = root.transform.localPosition;
                position.y += 0.012f * (cards.Count - i - 1);
                newCard.transform.localPosition = position;
                newCard.transform.localScale = root.transform.localScale;
                newCard.transform.localEulerAngles = root.transform.localEulerAngles;
                newCard.GetComponentInChildren<WorldObjectAnimate>().Initialize(true);
                uiElements.deckShadow.SetActive(true);
            }
            UpdateDeckCounts();
        }

        /// <summary>
        /// Card i leaves the deck 0.2i s after the call and reaches the hand 0.5 s later: with 3
        /// cards they leave at 0, 0.2 and 0.4 s and arrive at 0.5, 0.7 and 0.9 s. The opponent's
        /// draws play the sound at a lower pitch.
        /// </summary>
        public void DrawCards(bool player, List<Types.PhysicalCard> cards)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            float sfxPitch = player ? 1f : 0.8f;
            for (int i = 0; i < cards.Count; i++)
            {
                float time = 0.2f * i;
                Types.PhysicalCard cardToAnimate = cards[i];
                
                TimerUtility.AddTimer(time, () =>
                {
                    WorldObjectAnimate relevantCard = null;
                    foreach (Transform card in uiElements.deckParent)
                    {
                        if (card.GetComponentInChildren<WorldCardHandler>()?.GetPhysicalCard()?.Equals(cardToAnimate) ?? false)
                        {
                            relevantCard = card.GetComponentInChildren<WorldObjectAnimate>();
                            break;
                        }
                    }
                    audioManager.PlayGlobalSound("CardAppear2", sfxPitch);
                    relevantCard.StartForwardAnimation();
                    // A child count of 1 means only the hidden template is left, so the deck
                    // shadow goes with the last card.
                    if (uiElements.deckParent.childCount == 1)
                    {
                        uiElements.deckShadow.SetActive(false);
                    }
                    UpdateDeckCounts();
                });

                TimerUtility.AddTimer(time + 0.5f, () =>
                {
                    AddCardToHand(player, cardToAnimate);
                });
            }


        }

        private void UpdateDeckCounts()
        {
            // Both sides refresh together, shown for example as "x12".
            playerUiElements.deckCount.text = $"x{cardGameManager.playerGameState.deck.Count}";
            opponentUiElements.deckCount.text = $"x{cardGameManager.opponentGameState.deck.Count}";
        }

        /// <summary>
        /// Triggered either when a new card is created before being added to hand OR a card is drawn from deck 
        /// </summary>
        public void AddCardToHand(bool player, Types.PhysicalCard cardToAdd)
        {
            // Player cards are new instances of the prefab, laid out by HandCardsChanged; opponent
            // cards reuse the first inactive pooled object and are skipped when every pooled
            // object is already in use.
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;

            if (player)
            {
                GameObject spawnedCard = Instantiate(cardInHandPrefab, uiElements.handUiParent);
                spawnedCard.GetComponentInChildren<CardImageHandler>().SetPhysicalCard(cardToAdd);
                spawnedCard.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                spawnedCard.transform.localEulerAngles = Vector3.zero;
                HandCardsChanged();
            }
            else
            {
                GameObject spawnedCard = uiElements.opponentHandCards.FirstOrDefault(c => !c.activeInHierarchy);
                if (spawnedCard != null)
                {
                    spawnedCard.SetActive(true);
                    spawnedCard.GetComponentInChildren<WorldCardHandler>().SetCard(cardToAdd);
                    spawnedCard.GetComponentInChildren<WorldObjectAnimate>().StartForwardAnimation();
                }
            }
        }

        /// <summary>
        /// Rebuilds the fan layout and controller links after any hand change, refreshes the mango
        /// button, and restores controller focus when the hand is visible and nothing has focus.
        /// </summary>
        private void HandCardsChanged()
        {
            RecalculateCardsInHandGoalPositions();
            SetDirectionalSelectorsForCardsInHand();
            UpdateMangoButtonVisibility();
            if (playerUiElements.handUiParent.gameObject.activeInHierarchy && currentlyFocussedCard == null)
            {
                ControllerFocusDefaultCard();
            }
        }

        /// <summary>
        /// Computes each hand card's goal pose and restarts the alignment timer; an empty hand
        /// returns early and keeps the previous goals.
        /// </summary>
        void RecalculateCardsInHandGoalPositions()
        {
            int cardsInHand = playerUiElements.handUiParent.childCount;
            if (cardsInHand == 0)
            {
                return;
            }
            currentCardHandGoals = new List<GoalCardTransform>();
            float handWidth = 100f;
            // Cards share 900 units of width, capped at 100 per card: up to 9 cards use 100 each,
            // 12 cards use 75.
            float minHandWidth = (Mathf.Abs(-450f) + Mathf.Abs(450f)) / cardsInHand;
            if ((minHandWidth < handWidth))
            {
                handWidth = minHandWidth;
            }
            int currentCardIndex = 0;
            int nCards = playerUiElements.handUiParent.childCount;
            foreach (Transform handCard in playerUiElements.handUiParent)
            {
                // Integer division centres the fan and even counts shift by half a step. Four
                // cards give indices -1.5, -0.5, 0.5, 1.5, so x -150, -50, 50, 150, y -11.25,
                // -3.75, -3.75, -11.25 and rotations 3.75, 1.25, -1.25, -3.75 degrees.
                float relativeCardIndex = currentCardIndex - cardsInHand / 2;
                if (nCards % 2 == 0)
                {
                    relativeCardIndex += 0.5f;
                }
                currentCardHandGoals.Add(new GoalCardTransform()
                {
                    cardTransform = handCard.GetComponent<RectTransform>(),
                    goalAnchoredPosition = new Vector3(0 + relativeCardIndex * handWidth, Mathf.Abs(relativeCardIndex) / cardsInHand * -30, 0),
                    startingAnchoredPosition = handCard.GetComponent<RectTransform>().anchoredPosition,
                    startingRotation = handCard.GetComponent<RectTransform>().localRotation.eulerAngles.z,
                    goalRotation = ((float) relativeCardIndex / cardsInHand * -10),
                });
                currentCardIndex++;
            }

            currentHandAnimationTimer = 0;
        }

        /// <summary>
        /// Chains hand cards left to right in child order; the first card's left link and the last
        /// card's right link are not assigned here.
        /// </summary>
        void SetDirectionalSelectorsForCardsInHand()
        {
            List<DirectionalSelectableForController> selectedCards = playerUiElements.handUiParent.GetComponentsInChildren<DirectionalSelectableForController>().ToList();
            for (int i = 0; i < selectedCards.Count; i++)
            {
                DirectionalSelectableForController handCard = selectedCards[i];
                if (i > 0)
                {
                    handCard.leftSelectionObject = selectedCards[i - 1];
                }

                if (i < selectedCards.Count - 1)
                {
                    handCard.rightSelectionObject = selectedCards[i + 1];
                }
            }

            UpdateDirectionalButtonReferences();
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the layout refresh waits 0.01 s for the
        /// hand's child count to drop. Opponent hand cards are pooled and only hidden.
        /// </summary>
        public void RemoveCardFromHand(bool player, Types.PhysicalCard card)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;
            if (player)
            {
                GameObject matchingCard = null;
                foreach (Transform handCard in playerUiElements.handUiParent)
                {
                    CardInHandCollider cardHandler = handCard.GetComponentInChildren<CardInHandCollider>();
                    if (cardHandler != null && cardHandler.imageHandler.GetPhysicalCard().Equals(card))
                    {
                        matchingCard = handCard.gameObject;
                        break;
                    }
                }

                if (matchingCard != null)
                {
                    Destroy(matchingCard);
                }
                TimerUtility.AddTimer(0.01f, () =>
                {
                    HandCardsChanged();
                });
            }
            else
            {
                GameObject cardToHide = uiElements.opponentHandCards.FirstOrDefault(c => c.GetComponentInChildren<WorldCardHandler>().GetPhysicalCard()?.Equals(card) ?? false);
                if (cardToHide != null)
                {
                    cardToHide.SetActive(false);
                }
            }


        }

        /// <summary>
        /// Fills the first empty creature slot of that side and clears the drop area's hover; a new
        /// creature can make the next phase available.
        /// </summary>
        public void PlayCardToCreatures(bool player, Types.PhysicalCard card)
        {

            GameObject freeCard = GetNextCardObjectToPlayInArea(player, true);
            freeCard.GetComponent<PlayingCardHandler>().ToggleHoverCard(false);
            freeCard.GetComponent<PlayingCardHandler>().ToggleCardInSpot(true, card);

            if (CanProgressToNextPhase())
            {
                nextPhaseButton.SetActive(true);
            }
            UpdateDirectionalButtonReferences();
            creatureDropAreaCollider.GetComponent<CardGameDropArea>().areaHoverIndicator.SetActive(false);
        }

        /// <summary>
        /// Fills the first empty support slot of that side and rebuilds controller links; unlike
        /// creatures, supports never re-check the next-phase button here.
        /// </summary>
        public void PlayCardToSupports(bool player, Types.PhysicalCard card)
        {
            GameObject freeCard = GetNextCardObjectToPlayInArea(player, false);
            freeCard.GetComponent<PlayingCardHandler>().ToggleHoverCard(false);
            freeCard.GetComponent<PlayingCardHandler>().ToggleCardInSpot(true, card);
            UpdateDirectionalButtonReferences();
            supportDropAreaCollider.GetComponent<CardGameDropArea>().areaHoverIndicator.SetActive(false);
        }

        /// <summary>
        /// Rebuilds controller navigation between the four board rows. Each link goes to the
        /// nearest occupied card in the adjacent row, and for player supports and opponent
        /// creatures jumps one row further when the adjacent row is empty. Empty slots are skipped,
        /// opponent creatures link up only to revealed supports, and an opponent support is skipped
        /// only when it is neither placed nor revealed.
        /// </summary>
        private void UpdateDirectionalButtonReferences()
        {
            List<PlayingCardHandler> playerSupports =
                playerUiElements.supportCards.Select(s => s.GetComponent<PlayingCardHandler>()).ToList();
            List<PlayingCardHandler> playerCreatures =
                playerUiElements.creatureCards.Select(s => s.GetComponent<PlayingCardHandler>()).ToList();
            List<PlayingCardHandler> opponentCreatures =
                opponentUiElements.creatureCards.Select(s => s.GetComponent<PlayingCardHandler>()).ToList();
            List<PlayingCardHandler> opponentSupports =
                opponentUiElements.supportCards.Select(s => s.GetComponent<PlayingCardHandler>()).ToList();
            List<PlayingCardHandler> opponentReveledSupports =
                opponentUiElements.supportCards.Where(s => s.GetComponent<PlayingCardHandler>().revealed).Select(s => s.GetComponent<PlayingCardHandler>()).ToList();

            for (int i = 0; i < playerSupports.Count; i++)
            {
                PlayingCardHandler playerSupport = playerSupports[i];
                playerSupport.skipOver = !playerSupport.cardInSpot;
                playerSupport.leftUpSelectionObject = GetClosestCardInAdjacentRow(playerCreatures ,i);
                if (playerSupport.leftUpSelectionObject == null)
                {
                    playerSupport.leftUpSelectionObject = GetClosestCardInAdjacentRow(opponentCreatures,i);
                }
            }
            
            for (int i = 0; i < playerCreatures.Count; i++)
            {
                PlayingCardHandler playerCreature = playerCreatures[i];
                playerCreature.skipOver = !playerCreature.cardInSpot;
                playerCreature.leftUpSelectionObject = GetClosestCardInAdjacentRow(opponentCreatures,i);
                playerCreature.rightDownSelectionObject = GetClosestCardInAdjacentRow(playerSupports, i);
            }
            
            for (int i = 0; i < opponentCreatures.Count; i++)
            {
                PlayingCardHandler opponentCreature = opponentCreatures[i];
                opponentCreature.skipOver = !opponentCreature.cardInSpot;
                opponentCreature.leftUpSelectionObject = GetClosestCardInAdjacentRow(opponentReveledSupports,i);
                opponentCreature.rightDownSelectionObject = GetClosestCardInAdjacentRow(playerCreatures, i);
                if (opponentCreature.rightDownSelectionObject == null)
                {
                    opponentCreature.rightDownSelectionObject = GetClosestCardInAdjacentRow(playerSupports, i);
                }
            }

            for (int i = 0; i < opponentSupports.Count; i++)
            {
                PlayingCardHandler opponentSupport = opponentSupports[i];
                opponentSupport.skipOver = !opponentSupport.cardInSpot && !opponentSupport.revealed;
                opponentSupport.rightDownSelectionObject = GetClosestCardInAdjacentRow(opponentCreatures, i);
            }
        }

        /// <summary>
        /// Uses the same index if that slot is occupied; otherwise scans for the nearest occupied
        /// index, ties going to the lower one because the comparison is strict. Example: original
        /// index 2 with slots 0 and 4 occupied gives 0. Returns null when the row has no occupied
        /// slot.
        /// </summary>
        private DirectionalSelectableForController GetClosestCardInAdjacentRow(List<PlayingCardHandler> adjacentRow, int originalIndex)
        {
            DirectionalSelectableForController adjacentCard = adjacentRow.ElementAtOrDefault(originalIndex);
            if (adjacentCard == null || !adjacentCard.GetComponent<PlayingCardHandler>().cardInSpot)
            {
                int smallestDifference = int.MaxValue;
                int closestRowIndex = -1;
                for (int i = 0; i < adjacentRow.Count; i++)
                {
                    if (adjacentRow.ElementAtOrDefault(i) != null && adjacentRow[i].cardInSpot)
                    {
                        if (Mathf.Abs(originalIndex - i) < smallestDifference)
                        {
                            smallestDifference = Mathf.Abs(originalIndex - i);
                            closestRowIndex = i;
                        }
                    }
                }

                if (closestRowIndex == -1)
                {
                    return null;
                }

                adjacentCard = adjacentRow[closestRowIndex];
            }
            return adjacentCard;
        }

        /// <summary>
        /// Sets both portrait sets with their offsets, replaces any previous opponent model under
        /// the spawn point with a fresh instance, and disables its collider.
        /// </summary>
        public void SetOpponent(NPC opponent)
        {
            foreach (Image portraitImage in opponentUiElements.portraitImages)
            {
                portraitImage.sprite = opponent.GetPortrait(true);
                portraitImage.GetComponent<RectTransform>().anchoredPosition = opponent.cgiPortraitOffset;
            }
            foreach (Image portraitImage in opponentUiElements.finalBlowImages)
            {
                portraitImage.sprite = opponent.GetPortrait(true);
                portraitImage.transform.parent.GetComponent<RectTransform>().anchoredPosition = opponent.cgiPortraitOffsetFinalBlow;
            }
            foreach (Transform child in opponentUiElements.npcSpawnPosition)
            {
                Destroy(child.gameObject);
            }
            GameObject npcSprite = Instantiate(opponent.prefab);
            npcSprite.GetComponentInChildren<BoxCollider>().enabled = false;
            npcSprite.transform.SetParent(opponentUiElements.npcSpawnPosition);
            npcSprite.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Returns the first empty slot in the requested area, or null when every slot is occupied.
        /// </summary>
        private GameObject GetNextCardObjectToPlayInArea(bool player, bool creatures)
        {
            CardGamePlayerUiElements uiElements = player ? playerUiElements : opponentUiElements;

            if (creatures)
            {
                return uiElements.creatureCards.FirstOrDefault(g => !g.GetComponent<PlayingCardHandler>().cardInSpot);
            }
            return uiElements.supportCards.FirstOrDefault(g => !g.GetComponent<PlayingCardHandler>().cardInSpot);
        }

        /// <summary>
        /// Reopening a hidden hand schedules a default controller focus about 0.11 s later; hiding
        /// it drops the current hand focus and hover card.
        /// </summary>
        public void ToggleHandUi(bool toggle)
        {
            if (!playerUiElements.handUiParent.gameObject.activeInHierarchy && toggle)
            {
                TimerUtility.AddTimer(0.1f, () =>
                {
                    ControllerFocusDefaultCard(0.01f);
                });
            }
            playerUiElements.handUiParent.gameObject.SetActive(toggle);
            CheckForTriggerFocusIcon();
            if (!toggle && CurrentlyFocussedCard != null)
            {
                RemoveCardFromFocus(CurrentlyFocussedCard);
            }
        }

        /// <summary>
        /// Inspector-filled bundle of one side's board slots, piles and banners, together with that
        /// side's trophy-bar animation state.
        /// </summary>
        [System.Serializable]
        public class CardGamePlayerUiElements
        {
            [Header("Card Containers")]
            public Transform deckParent;
            public Transform discardParent;
            public Transform trophyParent;
            public List<GameObject> creatureCards;
            public List<GameObject> supportCards;
            public Transform handUiParent;
            public Transform offscreenHandPosition;
            public List<GameObject> opponentHandCards;
            public GameObject deckShadow;
            public TextMeshPro trophyCount;
            [Header("Battle UI")]
            public GameObject battleWinningIndicator;
            public CardImageHandler battleCard;
            public BattlingCardElements battlingCardElements;
            public GameObject battleBannerAbilityWinningIndicator;
            public Image battleBannerAbilityIcon;
            public GameObject battleBannerPowerWinningIndicator;
            public TextMeshProUGUI battleBannerPowerAmount;
            public BattlingCardElements battlingCardElementsFinalAnimation;
            public TextMeshPro deckCount;
            [Header("Outro/Endgame")]
            public GameObject finalBlowPortrait;
            public List<Image> portraitImages;
            public List<Image> finalBlowImages;
            public Transform npcSpawnPosition;
            public SpriteRenderer creatureDropArea;
            public SpriteRenderer supportDropArea;
            [Header("Misc")]
            public ParticleSystem slime;
            public UIElementAnimate supportSpeechBubbleParent;
            public CardImageHandler supportSpeechBubbleCard;
            public Image supportSpeechBubbleAbility;
            public TextMeshProUGUI supportSpeechBubblePower;

            public GameObject winBattleIndicator;
            public GameObject turnIndicatorParticlesParent;
            public RectTransform trophyBar;
            public RectTransform trophyTextPosition;
            public RectTransform trophyTextMinPosition;
            public GameObject trophyDelta;

            private Vector3 trophyTextMin;
            private Vector3 trophyTextMax;
            
            /// <summary>
            /// Bar width at zero trophies; the full width is read from the bar's own size the first
            /// time Intialize runs.
            /// </summary>
            private const float trophyBarMinWidth = 440f;
            private float trophyBarMaxWidth;

            private bool initialized = false;
            private float trophyAnimationTimer = 0f;
            private const float trophyAnimationTimerInterval = 0.2f;
            private int currentTrophies;
            private int trophiesAnimatingTowards;
            private int trophiesAnimatedSoFar = 0;
            /// <summary>
            /// Captures the bar's full width and the text's end positions once; later calls return
            /// at once. UpdateTrophyBar needs these values, and SetTrophies guarantees this has
            /// run.
            /// </summary>
            public void Intialize()
            {
                if (initialized)
                {
                    return;
                }

                trophyBarMaxWidth = trophyBar.sizeDelta.x;
                trophyTextMax = trophyTextPosition.localPosition;
                trophyTextMin = trophyTextMinPosition.localPosition;
                initialized = true;
            }

            /// <summary>
            /// Steps the displayed count up by one every 0.2 s until it reaches the target, with
            /// each step's sound pitch rising by 0.1 (1.1, 1.2, ...).
            /// </summary>
            public void Update()
            {
                if (trophiesAnimatingTowards != currentTrophies)
                {
                    trophyAnimationTimer += Time.deltaTime;
                    if (trophyAnimationTimer >= trophyAnimationTimerInterval)
                    {
                        trophyAnimationTimer = 0;
                        currentTrophies++;
                        trophiesAnimatedSoFar++;
                        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CoinsShort", 1f + trophiesAnimatedSoFar / 10f);
                        UpdateTrophyBar(currentTrophies);
                    }
                }
            }
            
            /// <summary>
            /// Shows the delta label at once; after 1 s sets the counter target to totalTrophies +
            /// deltaAmount and restarts the step count, and hides the label at 3 s.
            /// </summary>
            public void AnimateDeltaTrophies(int deltaAmount, int totalTrophies)
            {
                trophyDelta.SetActive(true);
                trophyDelta.GetComponentInChildren<TextMeshProUGUI>().text = $"+{deltaAmount}";
                TimerUtility.AddTimer(1f, () =>
                {
                    trophiesAnimatingTowards = totalTrophies + deltaAmount;
                    trophiesAnimatedSoFar = 0;
                });
                TimerUtility.AddTimer(3f, () =>
                {
                    trophyDelta.SetActive(false);
                });
            }
            
            /// <summary>
            /// Jumps straight to the value with no stepping, after making sure the bar's limits
            /// have been captured.
            /// </summary>
            public void SetTrophies(int trophyValue)
            {
                Intialize();
                UpdateTrophyBar(trophyValue);
                trophiesAnimatingTowards = trophyValue;
                currentTrophies = trophyValue;
            }

            /// <summary>
            /// Scales the bar and slides the text by trophies divided by
            /// CardGameManager.scoreToWin: half of scoreToWin puts both midway. Mathf.Lerp clamps
            /// its factor, so values above scoreToWin stay at full width.
            /// </summary>
            private void UpdateTrophyBar(int trophyValue)
            {
                trophyTextPosition.GetComponent<TextMeshProUGUI>().text = trophyValue.ToString();
                float width = Mathf.Lerp(trophyBarMinWidth, trophyBarMaxWidth,
                    trophyValue / (float)CardGameManager.scoreToWin);
                Vector2 currentSizeDelta = trophyBar.sizeDelta;
                currentSizeDelta.x = width;
                trophyBar.sizeDelta = currentSizeDelta;
                
                float barWidth = Mathf.Lerp(trophyTextMin.x, trophyTextMax.x, trophyValue / (float)CardGameManager.scoreToWin);
                Vector3 newPosition = trophyTextPosition.localPosition;
                newPosition.x = barWidth;
                trophyTextPosition.localPosition = newPosition;
            }
        }

        /// <summary>
        /// Start and goal pose of one hand card for the alignment lerp; rotations are z angles in
        /// degrees.
        /// </summary>
        public class GoalCardTransform
        {
            public RectTransform cardTransform;
            public Vector3 goalAnchoredPosition;
            public Vector3 startingAnchoredPosition;
            public float goalRotation;
            public float startingRotation;
        }

        #endregion Custom methods
    }
}
