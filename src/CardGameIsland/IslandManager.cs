/*
 * Runs the card game island scene. Awake prepares localisation, the card library and card prices,
 * and releases card sets from the current save slot. Start then either restores a saved island run
 * or begins a new one. Every screen change goes through SwitchState, which starts a blackout
 * animation and waits until its midpoint. It then turns every screen off, turns the chosen one on
 * and picks a controller scheme. A call to SwitchState made while one is still pending is dropped.
 * SaveCgiState writes the map, inventory, encountered characters and chosen legendary into the
 * save slot.
 */
using System.Collections.Generic;
using System.Linq;
using KkUtilities;
using static Types;
using UnityEngine;

namespace CardGameIsland
{
    public class IslandManager : MonoBehaviour
    {
        public TextAccessor textAccessor;
        public CardGameIslandState currentState;
        
        /// <summary>
        /// Root objects for each screen; DisableAllStates turns all of them off and SwitchState
        /// turns on the one for the new state.
        /// </summary>
        public GameObject islandMapManagers;
        public GameObject viewDeckManagers;
        public GameObject vendingMachineManagers;
        public GameObject campfireManagers;
        public GameObject cardGameManagers;
        public GameObject rulesManagers;
        
        public GameObject blackoutParent;
        public UIElementAnimate blackoutAnimation;
        
        /// <summary>
        /// Start replaces this list with the saved one, EncounteredOpponent appends to it, and
        /// SaveCgiState writes it back as an array.
        /// </summary>
        public List<string> CharactersEncountered
        {
            get => charactersEncountered;
            set => charactersEncountered = value;
        }
        
        /// <summary>
        /// Set by StoreCurrentState (called from ViewDeckState) and read by ReturnToStoredState; if
        /// nothing was stored it keeps its initial or inspector value.
        /// </summary>
        public CardGameIslandState stateToReturnTo;
        public GameObject introScenery;
        
        /// <summary>
        /// Each member is handled by its own case in SwitchState; ViewDeck and RemoveCardFromDeck
        /// both open the view deck manager with a different view.
        /// </summary>
        [System.Serializable]
        public enum CardGameIslandState
        {
            Map,
            Campfire,
            VendingMachine,
            Battle,
            ViewDeck,
            RewardsScreen,
            IntroCutscene,
            ViewRules,
            RemoveCardFromDeck,
        }

        public bool paused;
        private InputManager inputManager;
        
        /// <summary>
        /// Makes ReturnToShop act once; it is not reset in this class, so later calls do nothing.
        /// </summary>
        private bool transitioningBackToShop;
        /// <summary>
        /// True from the moment SwitchState is called until its delayed callback finishes.
        /// </summary>
        private bool transitioningStates;
        /// <summary>
        /// Set by ViewRulesState after it calls SwitchState, so it only works because the switch
        /// callback runs later, after half the blackout length; DisableAllStates then leaves
        /// cardGameManagers active, and the flag is cleared at the end of every switch.
        /// </summary>
        private bool keepCardGameManagersActive;

        private List<string> charactersEncountered = new List<string>();
        /// <summary>
        /// Stays true when there is no save slot, so a fresh save starts a new run with the
        /// tutorial.
        /// </summary>
        public bool firstIslandVisit = true;

        private void Awake()
        {
            blackoutParent.SetActive(true);
            inputManager = ManagerUtility.GetManager<InputManager>();
            LocalisationUtility.Initialize(textAccessor.localisation);
            CardLibraryManager.GenerateLibraryFromFile(textAccessor);
            CardPriceManager.InitializeVariables();

            // ElementAtOrDefault gives null when the save index is past the end of saveSlots, and
            // ?. covers missing save data, so saveData may be null.
            var saveData = SaveUtility.GetSavedData()?.saveSlots.ElementAtOrDefault(SceneCommunicatorUtility.currentSaveIndex);
            // With a saved list, exactly those set ids are released; with no slot or no list, the
            // first sets are released instead.
            if (saveData != null && saveData.releasedSetIds != null)
            {
                foreach (var setIdReleased in saveData.releasedSetIds)
                {
                    CardLibraryManager.ReleaseSet(setIdReleased);
                }
            }
            else
            {
                // The loop releases set ids 0, 1 and 2.
                const int totalOriginalNumberOfSets = 3;
                for (var i = 0; i < totalOriginalNumberOfSets; i++)
                {
                    CardLibraryManager.ReleaseSet(i);
                }
            }

            SceneUtility.SetCurrentScene();
        }

        private void Start()
        {
            var saveData = SaveUtility.GetSavedData()?.saveSlots.ElementAtOrDefault(SceneCommunicatorUtility.currentSaveIndex);

            if (saveData?.charactersEncounteredOnIsland != null)
            {
                // ToList copies the saved array into a list, so EncounteredOpponent can add to it.
                charactersEncountered = saveData.charactersEncounteredOnIsland.ToList();
            }

            if (saveData != null) firstIslandVisit = !saveData.cgiTutorialSeen;

            // A run is restored only when the scene was entered to continue a game and the slot
            // says the player was on the island; otherwise a new run starts.
            if (IsLoadingCgiState(saveData))
            {
                LoadCgiState(saveData);
                return;
            }
            
            StartNewIslandGame(firstIslandVisit);
        }

        private void Update()
        {
            if (inputManager.GetPauseButtonDown())
            {
                if (paused) TogglePause(false);
                else TogglePause(true);
            }
        }

        private void TogglePause(bool toggle)
        {
            paused = toggle;
            if (toggle)
            {
                ManagerUtility.GetManager<PauseManager>().StartPauseMenu();
            }
            else
            {
                ManagerUtility.GetManager<PauseManager>().ClosePauseMenu();
            }
        }

        public void ReturnToShop()
        {
            // Guard against repeated calls, for example several loss triggers in the same run.
            if (transitioningBackToShop) return;
            transitioningBackToShop = true;
            // Both flags are set before the scene switch so the CafeBaba scene can read them when
            // it loads.
            SceneCommunicatorUtility.continueGame = true;
            SceneCommunicatorUtility.triggerIslandLossCutscene = true;
            SceneUtility.SwitchScene(SceneUtility.Scene.CafeBaba, true);
        }

        public void StartNewIslandGame(bool playTutorial)
        {
            ManagerUtility.GetManager<IslandMapManager>().SetPlayerAtStartingNode();
            // The full game plays the intro cutscene and waits 4 seconds before showing the map;
            // the demo skips the cutscene and waits 0.1 seconds.
            var usingFullGame = EnvironmentUtility.environment != EnvironmentUtility.Environment.BlockbenchDemo;
            var delay = usingFullGame ? 4 : 0.1f;
            
            ManagerUtility.GetManager<IslandInventoryManager>().FillStartingInventory();
            
            if (usingFullGame)
            {
                // Starting from the blackout midpoint makes the wait zero, so the intro switch is
                // not left pending when the Map switch is requested after the delay.
                SwitchState(CardGameIslandState.IntroCutscene, true);
            }

            TimerUtility.AddTimer(delay, delegate
            {
                if (playTutorial)
                {
                    // The tutorial opens the map in dialogue, which UpdateControllerState maps to
                    // the action driven scheme; otherwise the player goes straight to picking a
                    // node.
                    ManagerUtility.GetManager<IslandMapManager>().SwitchMapState(IslandMapManager.MapState.MapDialogue);
                }
                else
                {
                    ManagerUtility.GetManager<IslandMapManager>().SwitchMapState(IslandMapManager.MapState.WaitingForNodeSelection);
                }
                SwitchState(CardGameIslandState.Map, true);
                // Saves right after the Map switch is requested; the save reads the map and
                // inventory managers, not currentState, so it does not wait for the switch to
                // finish.
                SaveCgiState();
            });
        }

        public void StoreCurrentState()
        {
            stateToReturnTo = currentState;
        }

        public void ReturnToStoredState()
        {
            SwitchState(stateToReturnTo);
        }
       
        public void ViewDeckState()
        {
            StoreCurrentState();
            SwitchState(CardGameIslandState.ViewDeck);
        }

        /// <summary>
        /// fromCardGame keeps the card game objects alive behind the rules screen.
        /// </summary>
        public void ViewRulesState(bool fromCardGame)
        {
            SwitchState(CardGameIslandState.ViewRules);
            if (fromCardGame)
            {
                keepCardGameManagersActive = true;
            }
        }

        public void ReturnToMap()
        {
            SwitchState(CardGameIslandState.Map);
        }

        public void SwitchState(CardGameIslandState toSwitch, bool blackoutAnimationFromMidpoint = false)
        {
            // A request made during a transition is ignored, not queued.
            if (transitioningStates) return;
            transitioningStates = true;
            
            blackoutParent.gameObject.SetActive(true);
            blackoutAnimation.StartAnimation();

            // The state change is timed for the point where the screen is fully dark, for example
            // a curve ending at 1.2 seconds waits 0.6 seconds.
            var animationWaitTime = GetBlackoutAnimationLength() / 2;
            
            if (blackoutAnimationFromMidpoint)
            {
                // Jumps the blackout to half way and changes state with no wait and no close
                // sound.
                blackoutAnimation.SkipToPointInAnimation(0.5f);
                animationWaitTime = 0;
            }
            else
            {
                TimerUtility.AddTimer(0.3f, delegate { ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("SideBarClose"); });
            }
            
            TimerUtility.AddTimer(animationWaitTime, delegate
            {
                // Everything is turned off first so only the new state's objects stay active;
                // previousState is kept for the rules screen.
                DisableAllStates();
                var previousState = currentState;
                currentState = toSwitch;
                // Music is turned down for every state, and only VendingMachine and Battle turn it
                // back up.
                ManagerUtility.GetManager<IslandMusicManager>().ToggleMusicVolume(false);
                switch (currentState)
                {
                    case CardGameIslandState.Map:
                        ManagerUtility.GetManager<IslandMapManager>().EnableMapState();
                        islandMapManagers.SetActive(true);
                        break;
                    case CardGameIslandState.Campfire:
                        ManagerUtility.GetManager<CampfireManager>().ToggleState(true);
                        campfireManagers.SetActive(true);
                        break;
                    case CardGameIslandState.VendingMachine:
                        ManagerUtility.GetManager<IslandVendingMachineManager>().ToggleState(true);
                        vendingMachineManagers.SetActive(true);
                        ManagerUtility.GetManager<IslandMusicManager>().ToggleMusicVolume(true);
                        break;
                    case CardGameIslandState.Battle:
                        ManagerUtility.GetManager<CardGameManager>().ToggleScenery(true);
                        ManagerUtility.GetManager<CardGameManager>().ToggleUi(true);
                        cardGameManagers.SetActive(true);
                        ManagerUtility.GetManager<IslandMusicManager>().PlayNextSong();
                        ManagerUtility.GetManager<IslandMusicManager>().ToggleMusicVolume(true);
                        break;
                    case CardGameIslandState.ViewDeck:
                        ManagerUtility.GetManager<IslandViewDeckManager>().ToggleState(true);
                        ManagerUtility.GetManager<IslandViewDeckManager>().ViewPlayerDeck();
                        break;
                    case CardGameIslandState.RemoveCardFromDeck:
                        ManagerUtility.GetManager<IslandViewDeckManager>().ToggleState(true);
                        ManagerUtility.GetManager<IslandViewDeckManager>().ViewRemoveCardFromDeck();
                        break;
                    case CardGameIslandState.RewardsScreen:
                        ManagerUtility.GetManager<IslandRewardsManagers>().PopulateRewardsForIsland();
                        ManagerUtility.GetManager<IslandRewardsManagers>().ToggleRewardsState(true);
                        ManagerUtility.GetManager<IslandDialogueManager>().StartVictoryDialogue();
                        break;
                    case CardGameIslandState.IntroCutscene:
                        introScenery.SetActive(true);
                        break;
                    case CardGameIslandState.ViewRules:
                        rulesManagers.SetActive(true);
                        // The rules manager is given the state being left.
                        ManagerUtility.GetManager<IslandRulesManager>().lastIslandState = previousState;
                        ManagerUtility.GetManager<IslandRulesManager>().ToggleState(true);
                        break;
                }
                // Runs after currentState is updated, since the scheme depends on it.
                UpdateControllerState();
                TimerUtility.AddTimer(0.3f, delegate { ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("SideBarOpen"); });
                // Both flags are cleared last, which reopens SwitchState for the next request.
                keepCardGameManagersActive = false;
                transitioningStates = false;
            });
        }

        public float GetBlackoutAnimationLength()
        {
            // The end time of the last curve key is the animation length; the curve needs at least
            // one key, since Last throws on an empty sequence.
            return blackoutAnimation.curve.keys.Last().time;
        }

        public void UpdateControllerState()
        {
            // Map with dialogue open uses the action driven scheme, Map otherwise uses the cursor,
            // and every other state uses the action driven scheme.
            if (currentState == CardGameIslandState.Map)
            {
                if (ManagerUtility.GetManager<IslandMapManager>().CurrentState == IslandMapManager.MapState.MapDialogue)
                {
                    ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
                }
                else
                {
                    ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.Cursor);
                }
            }
            else
            {
                ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
            }
        }

        public void EncounteredOpponent(string opponentName)
        {
            // Keeps each name once, in the order of first encounter.
            if (!CharactersEncountered.Contains(opponentName)) CharactersEncountered.Add(opponentName);
        }

        #region SaveState

        /// <summary>
        /// Requires both the continue flag from the previous scene and an onCardGameIsland flag in
        /// the slot; null save data or null saved state counts as false.
        /// </summary>
        private bool IsLoadingCgiState(SaveUtility.SaveData saveData) =>
            SceneCommunicatorUtility.continueGame && saveData?.cardGameIslandSavedState?.onCardGameIsland == true;

        private void LoadCgiState(SaveUtility.SaveData saveData)
        {
            // Only reached after IsLoadingCgiState confirmed the saved state exists, so saveState
            // is not null here.
            var saveState = saveData?.cardGameIslandSavedState;
            SceneCommunicatorUtility.legendaryCardForCgi = saveState.legendary;
            ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().CurrentLegendary = SceneCommunicatorUtility.legendaryCardForCgi;
            // Nodes are built before the player is placed, since the player is positioned by a
            // node id from the same save.
            ManagerUtility.GetManager<IslandMapManager>().SetupLoadedNodes(saveState.islandNodes.ToList());
            ManagerUtility.GetManager<IslandMapManager>().SetPlayerAtLoadedNode(saveState.playerAtNodeId);
            ManagerUtility.GetManager<IslandInventoryManager>().LoadInventory(saveState);
            SwitchState(CardGameIslandState.Map, true);
            // The map sub-state is set right after the switch is requested, not inside the switch
            // callback.
            ManagerUtility.GetManager<IslandMapManager>().SwitchMapState(IslandMapManager.MapState.WaitingForNodeSelection);
        }
        public void SaveCgiState()
        {
            var saveData = SaveUtility.GetSavedData()?.saveSlots.ElementAtOrDefault(SceneCommunicatorUtility.currentSaveIndex);
            
            // Snapshot of the run taken from the live managers; the player's node id is read from
            // the map's current node.
            var saveState = new SaveUtility.CardGameIslandSavedState
            {
                onCardGameIsland = true,
                playerAtNodeId = ManagerUtility.GetManager<IslandMapManager>().CurrentNode.Id,
                playerDeck = ManagerUtility.GetManager<IslandInventoryManager>().GetPlayerDeckForSave().ToArray(),
                coins = ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins,
                warlockTokens = ManagerUtility.GetManager<IslandInventoryManager>().WarlockTokens,
                legendary = SceneCommunicatorUtility.legendaryCardForCgi
            };
            saveState.islandNodes = ManagerUtility.GetManager<IslandMapManager>().GetNodesForSaveData();

            if (saveData != null)
            {
                saveData.cardGameIslandSavedState = saveState;
            }
            else
            {
                // With no slot at the save index, a new SaveData holding only this island state is
                // passed to SaveGame.
                saveData = new SaveUtility.SaveData
                {
                    cardGameIslandSavedState = saveState
                };
            } 
            saveData.charactersEncounteredOnIsland = charactersEncountered.ToArray();
            // Once true it stays true; otherwise it becomes true as soon as a save happens away
            // from the starting node, so a save on the starting node during the first visit
            // replays the tutorial on reload.
            saveData.cgiTutorialSeen = saveData.cgiTutorialSeen || !ManagerUtility.GetManager<IslandMapManager>().CurrentNode.startingNode;
            
            // Keeps a list of every distinct legendary brought to the island across runs, adding
            // the current one if it is new.
            var pastLegendaries = new List<LegendaryCardUnlock>();
            if (saveData.legendariesBroughtToIsland != null)
                pastLegendaries = saveData.legendariesBroughtToIsland.ToList();
            
            if (!pastLegendaries.Contains(SceneCommunicatorUtility.legendaryCardForCgi))
                pastLegendaries.Add(SceneCommunicatorUtility.legendaryCardForCgi);

            saveData.legendariesBroughtToIsland = pastLegendaries.ToArray();
            
            SaveUtility.SaveGame(saveData);
        }

        #endregion

        /// <summary>
        /// Turns every screen off through its manager and its root object; cardGameManagers is left
        /// active while keepCardGameManagersActive is set.
        /// </summary>
        private void DisableAllStates()
        {
            ManagerUtility.GetManager<IslandMapManager>().DisableState();
            ManagerUtility.GetManager<IslandViewDeckManager>().ToggleState(false);
            ManagerUtility.GetManager<IslandVendingMachineManager>().ToggleState(false);
            ManagerUtility.GetManager<CampfireManager>().ToggleState(false);
            ManagerUtility.GetManager<CardGameManager>().ToggleScenery(false);
            
            ManagerUtility.GetManager<IslandRewardsManagers>().ToggleRewardsState(false);
            ManagerUtility.GetManager<IslandRulesManager>().ToggleState(false);

            islandMapManagers.SetActive(false);
            viewDeckManagers.SetActive(false);
            vendingMachineManagers.SetActive(false);
            if (!keepCardGameManagersActive) cardGameManagers.SetActive(false);
            introScenery.SetActive(false);
            rulesManagers.SetActive(false);
        }
    }
}
