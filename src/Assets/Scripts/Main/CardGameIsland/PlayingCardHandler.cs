/*
 * Drives one card spot on the card game table. ToggleCardInSpot places or clears a PhysicalCard:
 * it animates the table card and shadow, turns support cards 180 degrees about y, and shows a
 * power sticker when the game's current modifier ability matches the card's ability. The focus and
 * selection overrides from WorldCollider switch the hover and selectable indicators and hand the
 * card to the shared hover clone handler. ToggleCardSelectable and ToggleCardExhausted both write
 * worldColliderSelection. RevealSupportCard, PlaySwordAnimation and the particle methods are
 * called from outside to play reveal, attack and death effects.
 */
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CardGameIsland
{
    public class PlayingCardHandler : WorldCollider
    {

        /// <summary>
        /// Child objects shown and hidden as the spot changes; cardOnTable, shadow, sword and
        /// hoverIndicatorWithSelection each carry a WorldObjectAnimate that is reset and started
        /// whenever they appear.
        /// </summary>
        public GameObject cardOnTable, shadow, hoverCard, hoverIndicatorWithoutSelection, hoverIndicatorWithSelection, mangoIndicator, friendlyAttackingIndicator, enemyAttackingIndicator, exhaustedIndicator, canBeSelectedIndicator;
        
        /// <summary>
        /// The card currently in the spot, taken from the ToggleCardInSpot argument, so it is null
        /// after clearing with the default argument.
        /// </summary>
        public Types.PhysicalCard card;
        /// <summary>
        /// cardInSpot is written last in ToggleCardInSpot; focus only shows the hover clone while
        /// it is true, and for support cards only when the card is the player's or has been
        /// revealed.
        /// </summary>
        public bool playerCard, cardInSpot, support, revealed, exhausted;

        public ParticleSystem deathParticles;
        public ParticleSystem upgradeParticles;
        
        public GameObject sword;

        /// <summary>
        /// Its anchoredPosition is passed to the hover clone handler when focus starts.
        /// </summary>
        public RectTransform canvasPoint;

        public TextMeshPro powerStickerText;

        private Camera camera;

        private CardHoverCloneHandler hoverCloneHandler;
        private CardGameUiManager uiManager;
        private CardGameManager cardGameManager;

        /// <summary>
        /// Caches the camera and the managers that focus handling uses, and hides the table card
        /// and shadow so an empty spot shows nothing until ToggleCardInSpot(true).
        /// </summary>
        public override void HandleAwake()
        {
            base.HandleAwake();
            camera = Camera.main;
            
            cardGameManager = ManagerUtility.GetManager<CardGameManager>();
            
            hoverCloneHandler = ManagerUtility.GetManager<CursorManager>().cardHoverClone;
            uiManager = ManagerUtility.GetManager<CardGameUiManager>();
            
            cardOnTable.SetActive(false);
            shadow.SetActive(false);
        }

        /// <summary>
        /// Plays the upgrade sound globally and starts the upgrade particles; no fields change.
        /// </summary>
        public void StartUpgradeParticles()
        {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("UpgradeCard");
            upgradeParticles.Play();
        }

        public void StartDeathParticles()
        {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BattleCardDeath");
            deathParticles.Play();
        }

        /// <summary>
        /// Sets the table card's y rotation back to 0, undoing the 180 degrees that
        /// ToggleCardInSpot gives support cards. It marks the card revealed so focus will show its
        /// hover clone, and turns selection off.
        /// </summary>
        public void RevealSupportCard()
        {
            var euler = cardOnTable.transform.localEulerAngles;
            euler.y = 0;
            cardOnTable.transform.localEulerAngles = euler;
            worldColliderSelection = false;
            revealed = true;
        }

        /// <summary>
        /// card is only read when toggle is true; hiding does not clear what the hover card last
        /// showed.
        /// </summary>
        public void ToggleHoverCard(bool toggle, Types.PhysicalCard card = null)
        {
            hoverCard.SetActive(toggle);
            if (toggle)
            {
                hoverCard.GetComponent<WorldCardHandler>()?.SetCard(card);
            }
        }

        /// <summary>
        /// Re-runs HandleFocusStart while focused so the hover indicator switches between its
        /// with-selection and without-selection forms to match the new flag.
        /// </summary>
        public void ToggleCardSelectable(bool toggle)
        {
            worldColliderSelection = toggle;
            canBeSelectedIndicator.SetActive(toggle);
            if (worldFocussed)
            {
                HandleFocusStart();
            }
        }

        /// <summary>
        /// With toggle true this places card, which must then be non-null because its ability id is
        /// read; with toggle false the spot is cleared and card defaults to null. Every call resets
        /// revealed, hides the sword and ends with ToggleCardExhausted(false), which also turns
        /// selection off.
        /// </summary>
        public void ToggleCardInSpot(bool toggle, Types.PhysicalCard card = null)
        {
            shadow.SetActive(toggle);
            cardOnTable.SetActive(toggle);
            
            revealed = false;
            sword.SetActive(false);

            if (support)
            {
                var euler = cardOnTable.transform.localEulerAngles;
                // Support cards are turned 180 degrees about y unless debugCardGame is set, which
                // leaves them at 0.
                if(CardGameManager.debugCardGame == false){
                    euler.y = 180;
                }
                else{
                    euler.y = 0;
                }
                cardOnTable.transform.localEulerAngles = euler;
            }

            // Focus ends while this.card still holds the outgoing card, because the field is
            // replaced just below.
            if (!toggle && worldFocussed)
            {
                EndFocus();
            }

            this.card = card;
            
            if (toggle)
            {
                cardOnTable.GetComponent<WorldCardHandler>()?.SetCard(card);
                var currentModifierId = ManagerUtility.GetManager<CardGameManager>().CurrentModifierAbility?.id;
                var cardAbilityId = card.card.ability.id;
                if (currentModifierId == cardAbilityId)
                {
                    var modifiedCardPower = ManagerUtility.GetManager<CardGameManager>().currentModifierAmount + card.card.power;
                    // Power is clamped to at least 1: a modifier of -3 on power 2 gives -1, which
                    // is shown as 1.
                    if (modifiedCardPower <= 1)
                    {
                        modifiedCardPower = 1;
                    }
                    powerStickerText.text = modifiedCardPower.ToString();
                    powerStickerText.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    powerStickerText.transform.parent.gameObject.SetActive(false);
                }
                
                
                // Each animation is reset and then started, so it plays from its start on every
                // placement.
                cardOnTable.GetComponent<WorldObjectAnimate>().ResetAnimation();
                cardOnTable.GetComponent<WorldObjectAnimate>().StartForwardAnimation();

                shadow.GetComponent<WorldObjectAnimate>().ResetAnimation();
                shadow.GetComponent<WorldObjectAnimate>().StartForwardAnimation();

                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardPlace");
            }

            else
            {
                // Clearing the spot hides every indicator tied to the old card, including the
                // power sticker.
                friendlyAttackingIndicator.SetActive(false);
                enemyAttackingIndicator.SetActive(false);
                hoverIndicatorWithoutSelection.SetActive(false);
                hoverIndicatorWithSelection.SetActive(false);
                powerStickerText.transform.parent.gameObject.SetActive(false);
            }
            
            ToggleCardExhausted(false);

            cardInSpot = toggle;
        }

        public void ToggleCardExhausted(bool toggle)
        {
            exhaustedIndicator.SetActive(toggle);
            exhausted = toggle;

            enemyAttackingIndicator.SetActive(false);
            friendlyAttackingIndicator.SetActive(false);

            if (!toggle)
            {
                worldColliderSelection = false;
                friendlyAttackingIndicator.SetActive(false);
                enemyAttackingIndicator.SetActive(false);
            }
        }
        
        /// <summary>
        /// Passes this spot to the UI manager and hides the hover and selectable indicators;
        /// worldColliderSelection itself is not changed here.
        /// </summary>
        public override void HandleSelection()
        {
            base.HandleSelection();

            uiManager.CardSelected(this);

            hoverIndicatorWithoutSelection.SetActive(false);
            hoverIndicatorWithSelection.SetActive(false);
            
            canBeSelectedIndicator.SetActive(false);
            
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();
            
            if (cardInSpot)
            {
                // A support card that belongs to the opponent and is not revealed shows no hover
                // clone; any other card in the spot does, unless a card is being dragged or mango
                // mode is on.
                if (playerCard || revealed || !support)
                {
                    // Sudo Check for showing card
                    if (!uiManager.IsCurrentlyDraggingCard && !uiManager.InMangoMode)
                    {
                        // int.MinValue stays as the marker that no modified power applies, and
                        // only a real value is clamped. For example, a matched modifier of -5 on
                        // power 3 gives 1, while an unmatched card passes int.MinValue on to the
                        // hover clone.
                        var modifiedCardPower = int.MinValue;

                        var currentModifierId = cardGameManager.CurrentModifierAbility?.id;
                        var cardAbilityId = card.card.ability.id;
            
                        if (currentModifierId == cardAbilityId)
                        {
                            modifiedCardPower = cardGameManager.currentModifierAmount + card.card.power;
                        }

                        if (modifiedCardPower != int.MinValue && modifiedCardPower <= 1)
                        {
                            modifiedCardPower = 1;
                        }
                        
                        hoverCloneHandler.StartFocusForCardGameIsland(card, canvasPoint.anchoredPosition, modifiedCardPower);
                        
                        if (worldColliderSelection)
                        {
                            /*
                             * Small delay for selection indicators to allow the hover clone to properly bump the sorting layer 
                             */
                            TimerUtility.AddTimer(0.01f, () =>
                            {
                                if(worldFocussed) //make sure still focussed
                                {
                                    canBeSelectedIndicator.SetActive(false);
                                }
                                
                            }, false);
                            // Selectable cards get the animated with-selection indicator, and the
                            // timer above hides canBeSelectedIndicator.
                            hoverIndicatorWithSelection.SetActive(true);
                            
                            hoverIndicatorWithSelection.GetComponent<WorldObjectAnimate>().ResetAnimation();
                            hoverIndicatorWithSelection.GetComponent<WorldObjectAnimate>().StartForwardAnimation();
                        }
                        else
                        {
                            hoverIndicatorWithoutSelection.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides both hover indicators and ends the hover clone for the current card if there is
        /// one. For a selectable card it calls ToggleCardSelectable(true) to show
        /// canBeSelectedIndicator again after focus hid it.
        /// </summary>
        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            hoverIndicatorWithSelection.SetActive(false);
            hoverIndicatorWithoutSelection.SetActive(false);

            if (card != null)
            {
                hoverCloneHandler.EndFocus(card);
            }

            if (worldColliderSelection)
            {
                ToggleCardSelectable(true);
            }
            
        }

        /// <summary>
        /// Shows the sword and replays its animation, then 0.2 seconds later plays the death sound
        /// and particles. The sword stays active until the next ToggleCardInSpot.
        /// </summary>
        public void PlaySwordAnimation()
        {
            sword.SetActive(true);
            sword.GetComponent<WorldObjectAnimate>().ResetAnimation();
            sword.GetComponent<WorldObjectAnimate>().StartForwardAnimation();

            TimerUtility.AddTimer(0.2f, () =>
            {
                StartDeathParticles();
            }, false);
        }

    }
}
