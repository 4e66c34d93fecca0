/*
 * Drives the island's node map. At startup it collects the IslandNodeCollider components that
 * GetComponentsInChildren finds under nodesParent and numbers them. It turns generic Battle and
 * Mystery nodes into concrete types drawn from shuffle-bag pools, then sets their icons and texts.
 * Play then loops through SwitchMapState: the player picks one of the current node's nextNodes,
 * Update walks the indicator there on a timer, and the node resolves into a shop, campfire or
 * battle state on IslandManager, or straight back to the map. Node ids double as save keys.
 */
using System.Collections.Generic;
using System.Linq;
using KkUtilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CardGameIsland
{
    public class IslandMapManager : MonoBehaviour
    {
        /// <summary>
        /// Objects switched on by EnableMapState and off by DisableState.
        /// </summary>
        public List<Transform> toEnableForState;
        public Transform nodesParent;
        public GameObject playerIndicator;
        public List<MapIconMapping> iconMapping;
        /// <summary>
        /// Pool of concrete types a Battle node can become. Types are drawn without repeats until
        /// the pool is exhausted, then it is refilled.
        /// </summary>
        public List<IslandNodeCollider.IslandNodeType> battleNodeTypes;
        /// <summary>
        /// Pool of types a Mystery node can turn into, drawn the same way. A drawn Battle is then
        /// drawn again from battleNodeTypes.
        /// </summary>
        public List<IslandNodeCollider.IslandNodeType> mysteryNodeTypes;
        public GameObject playerInventory;
        public GameObject backButton;
        public GameObject viewDeckButton;
        public GameObject viewRulesButton;
        public Image playerSprite;
        public Sprite playerStanding;
        public Sprite playerStep1;
        public Sprite playerStep2;
        public TextMeshProUGUI saveGameNotification;
        public Sprite beautyModifierSprite;
        public Sprite brawnModifierSprite;
        public Sprite brainsModifierSprite;
        public Transform mapMovementParent;
        /// <summary>
        /// Per-axis scale from cursor position to the map's target offset. Only x and y are scaled,
        /// and the target z is always 0.
        /// </summary>
        public Vector3 mapPositionFactor;
        /// <summary>
        /// Fraction of the remaining gap the map closes each frame, so the smoothing speed depends
        /// on frame rate. With 0.1, an x gap of 100 shrinks to 90, then 81.
        /// </summary>
        public float mapMovementLerp;
        /// <summary>
        /// Count of walk-sprite swaps. Only its parity is read, to alternate sprites and the
        /// sound's second argument. It is never reset between walks.
        /// </summary>
        private int nSteps;

        /// <summary>
        /// Time since the last sprite swap. It is reset to 0 rather than reduced once it passes
        /// frameTimerMax, so a 1.5 s walk gets about seven swaps.
        /// </summary>
        private float frameTimer = 0f;
        private const float frameTimerMax = 0.2f;
        /// <summary>
        /// Starts at float.MaxValue but is only read while animatingMovement is true.
        /// StartMovementAnimation sets that flag together with resetting this timer to 0.
        /// </summary>
        private float movementTimer = float.MaxValue;
        private const float movementTimerMax = 1.5f;
        private Vector3 movementStartingPosition;
        private Vector3 movementDestination;
        private IslandNodeCollider currentNode;
        private MapState currentState;

        /// <summary>
        /// Guards Initialize, which both Awake and SwitchMapState call, so nodes are numbered and
        /// randomised only once.
        /// </summary>
        private bool initialized = false;
        private InputManager inputManager;
        private AudioManager audioManager;
        private CursorManager cursorManager;
        /// <summary>
        /// Shuffle-bag remainders of battleNodeTypes and mysteryNodeTypes. An empty list means the
        /// next draw refills it from the inspector list.
        /// </summary>
        private List<IslandNodeCollider.IslandNodeType> availableBattleNodeTypes = new List<IslandNodeCollider.IslandNodeType>();
        private List<IslandNodeCollider.IslandNodeType> availableMysteryNodeTypes = new List<IslandNodeCollider.IslandNodeType>();
        private bool animatingMovement;
        /// <summary>
        /// Nodes in hierarchy order. Each node's Id equals its index here, which save and load rely
        /// on.
        /// </summary>
        private List<IslandNodeCollider> islandNodeColliders = new List<IslandNodeCollider>();

        /// <summary>
        /// Assigned by NodeSelected, SetPlayerAtStartingNode and SetPlayerAtLoadedNode, and read by
        /// nearly every step of the map loop.
        /// </summary>
        public IslandNodeCollider CurrentNode
        {
            get => currentNode;
            set => currentNode = value;
        }

        /// <summary>
        /// Defaults to WaitingForNodeSelection, the enum's first value. EnableMapState replays
        /// whatever state is stored here.
        /// </summary>
        public MapState CurrentState
        {
            get => currentState;
            set => currentState = value;
        }

        #region Lifecycle

        /// <summary>
        /// Initialize runs before the managers are fetched. SwitchMapState also calls it, so a call
        /// arriving before Awake still finds the nodes set up.
        /// </summary>
        private void Awake()
        {
            Initialize();

            inputManager = ManagerUtility.GetManager<InputManager>();
            audioManager = ManagerUtility.GetManager<AudioManager>();
            cursorManager = ManagerUtility.GetManager<CursorManager>();
        }

        private void Update()
        {
            // While walking, Lerp's t is movementTimer / 1.5, which Vector3.Lerp clamps to 1. At
            // 0.75 s the indicator is halfway.
            if (animatingMovement)
            {
                movementTimer += Time.deltaTime;
                playerIndicator.transform.localPosition = Vector3.Lerp(movementStartingPosition, movementDestination, movementTimer / movementTimerMax);
                
                frameTimer += Time.deltaTime;
                // Each time 0.2 s passes, the step count advances. Even counts show playerStep1
                // and play the sound with 0.9f; odd counts show playerStep2 with 1f.
                if (frameTimer > frameTimerMax)
                {
                    frameTimer = 0f;
                    nSteps++;
                    playerSprite.sprite = nSteps % 2 == 0 ? playerStep1 : playerStep2;
                    audioManager.PlayGlobalSound("CardFlick3", nSteps % 2 == 0 ? 0.9f : 1f);
                }

                // After 1.5 s the walk stops and ArriveAtNextNode takes over.
                if (movementTimer > movementTimerMax)
                {
                    animatingMovement = false;
                    ArriveAtNextNode();
                }
            }
            else if (inputManager.GetRightTriggerDown() && viewRulesButton.activeInHierarchy && !ManagerUtility.GetManager<IslandManager>().paused)
            {
                // Only when not walking: a right-trigger press selects the rules button, provided
                // it is visible and IslandManager is not paused.
                viewRulesButton.GetComponent<ZenneTix.GenericUIButton>().Select();
            }

            // Runs in every state except MapDialogue, even mid-walk. The map parent eases toward
            // the cursor position scaled by mapPositionFactor. For example, cursor x 200 with a
            // factor of 0.05 gives a target x of 10.
            if (CurrentState != MapState.MapDialogue)
            {
                var position = cursorManager.GetCursorPosition();
                var currentPosition = mapMovementParent.transform.localPosition;
                var normalizedPosition = new Vector3();
                normalizedPosition.x = position.x * mapPositionFactor.x;
                normalizedPosition.y = position.y * mapPositionFactor.y;
                normalizedPosition = Vector3.Lerp(currentPosition, normalizedPosition, mapMovementLerp);

                mapMovementParent.transform.localPosition = normalizedPosition;
            }
        }

        #endregion

        /// <summary>
        /// Called from IslandNodeCollider.HandleSelection. CurrentNode must be assigned before the
        /// state switch, because StartMovementAnimation reads its position as the destination.
        /// Afterwards every node is made unselectable and unfocused for the walk.
        /// </summary>
        public void NodeSelected(IslandNodeCollider selected)
        {
            CurrentNode = selected;

            // The chosen node's arena is enabled now, before the walk and before
            // ResolveCurrentNode.
            ManagerUtility.GetManager<CardGameArenaManagers>().EnableArena(selected.arenaType);

            SwitchMapState(MapState.TravellingToNextNode);
            DisableAllNodeSelectables();
        }

        /// <summary>
        /// Reached from ResolveCurrentNode's default case. It puts IslandManager back in its Map
        /// state, reopens node selection and saves.
        /// </summary>
        public void ReturnToMap()
        {
            ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Map,false);
            SwitchMapState(MapState.WaitingForNodeSelection);
            
            ManagerUtility.GetManager<IslandManager>().SaveCgiState();

            // The save notice is shown only after the blackout animation length has elapsed, and
            // nothing here hides it again.
            TimerUtility.AddTimer(ManagerUtility.GetManager<IslandManager>().GetBlackoutAnimationLength(), () =>
            {
                saveGameNotification.text = LocalisationUtility.GetLocalisation("Game saved...");
                saveGameNotification.gameObject.SetActive(true);
            });


        }

        /// <summary>
        /// Initialize runs first so the node list exists even if this runs before Awake. Every
        /// state re-enables nodesParent and playerInventory and clears the tip, so only
        /// MapDialogue, which turns them off again, leaves them hidden. IslandManager's controller
        /// state is updated after the case runs.
        /// </summary>
        public void SwitchMapState(MapState toSwitch)
        {
            Initialize();

            CurrentState = toSwitch;

            nodesParent.gameObject.SetActive(true);
            playerInventory.SetActive(true);
            ManagerUtility.GetManager<CgiTipsManager>().DisableTip();

            switch (CurrentState)
            {
                case MapState.WaitingForNodeSelection:
                    SetupNodeSelection();
                    viewDeckButton.SetActive(true);
                    // The rules button and tip are hidden only when the environment is platform
                    // and the current node is the starting node. In any other environment they
                    // show.
                    var toggle = EnvironmentUtility.environment != KkUtilities.EnvironmentUtility.Environment.platform || ManagerUtility.GetManager<IslandMapManager>().CurrentNode.nodeType != IslandNodeCollider.IslandNodeType.StartingNode;
                    viewRulesButton.SetActive(toggle);
                    if (toggle) ManagerUtility.GetManager<CgiTipsManager>().SetTipToDisplay();
                    break;
                case MapState.TravellingToNextNode:
                    StartMovementAnimation();
                    viewDeckButton.SetActive(false);
                    viewRulesButton.SetActive(false);
                    break;
                case MapState.ResolvingNode:
                    ResolveCurrentNode();
                    break;
                // Preview reuses SetupNodeSelection for its dimming and lighting, then removes all
                // selectability and shows the back button.
                case MapState.PreviewMap:
                    SetupNodeSelection();
                    DisableAllNodeSelectables();
                    backButton.SetActive(true);
                    viewDeckButton.SetActive(false);
                    viewRulesButton.SetActive(false);
                    break;
                case MapState.MapDialogue:
                    DisableAllNodeSelectables();
                    viewDeckButton.SetActive(false);
                    viewRulesButton.SetActive(false);
                    backButton.SetActive(false);
                    nodesParent.gameObject.SetActive(false);
                    playerInventory.SetActive(false);
                    // After 2 s the map tutorial is attempted. If StartMapTutorial returns false,
                    // the map goes straight to node selection.
                    TimerUtility.AddTimer(2f, () =>
                    {
                        if(!ManagerUtility.GetManager<IslandDialogueManager>().StartMapTutorial())
                        {
                            SwitchMapState(MapState.WaitingForNodeSelection);
                        }
                    });
                    break;
            }

            ManagerUtility.GetManager<IslandManager>().UpdateControllerState();
        }

        /// <summary>
        /// Two passes: every node is made unselectable before any node is unfocused.
        /// </summary>
        private void DisableAllNodeSelectables()
        {
            foreach (var node in islandNodeColliders)
            {
                node.ToggleSelectable(false);
            }

            foreach (var node in islandNodeColliders)
            {
                node.UnfocusSelf();
            }
        }

        /// <summary>
        /// Records the indicator's spot and the node's spot in local space; Update then drives the
        /// walk. frameTimer and nSteps carry over from the previous walk.
        /// </summary>
        private void StartMovementAnimation()
        {
            animatingMovement = true;
            movementTimer = 0f;
            movementStartingPosition = playerIndicator.transform.localPosition;
            movementDestination = CurrentNode.transform.localPosition;
        }

        /// <summary>
        /// Dispatches on the node's resolved type. FreeCard, Mystery and StartingNode fall to the
        /// default and go straight back to the map. Battle cases copy the node's opponent and
        /// scoreToWin, which is a static on CardGameManager, before switching IslandManager to
        /// Battle.
        /// </summary>
        private void ResolveCurrentNode()
        {
            switch (CurrentNode.nodeType)
            {
                case IslandNodeCollider.IslandNodeType.Shop:
                    // The machine is restocked before the state switch. The campfire case below
                    // runs the other way round.
                    ManagerUtility.GetManager<IslandVendingMachineManager>().RestockMachine();
                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.VendingMachine);
                    break;
                case IslandNodeCollider.IslandNodeType.Campfire:
                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Campfire);
                    ManagerUtility.GetManager<CampfireManager>().RestockCampfireOptions();
                    break;
                // Battle and BattleNoModifier run identical steps, clearing the modifier with a
                // null ability and 0.
                case IslandNodeCollider.IslandNodeType.Battle:
                    var currentOpponent = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(CurrentNode.opponentName);
                    ManagerUtility.GetManager<CardGameManager>().CurrentOpponent = currentOpponent;
                    CardGameManager.scoreToWin = CurrentNode.scoreToWin;
                    
                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Battle);
                    StartNewCardGameAfterDelay();
                    ManagerUtility.GetManager<CardGameManager>().SetGameModifier(null,0,movementTimerMax);
                    break;
                case IslandNodeCollider.IslandNodeType.BattleNoModifier:
                    currentOpponent = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(CurrentNode.opponentName);
                    ManagerUtility.GetManager<CardGameManager>().CurrentOpponent = currentOpponent;
                    CardGameManager.scoreToWin = CurrentNode.scoreToWin;
                    
                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Battle);
                    StartNewCardGameAfterDelay();
                    ManagerUtility.GetManager<CardGameManager>().SetGameModifier(null,0,movementTimerMax);
                    break;
                case IslandNodeCollider.IslandNodeType.BattleBeauty:
                    // The ability is looked up by lower-cased name with First, which throws if no
                    // ability matches. All three boosted battles use a modifier value of 3.
                    ManagerUtility.GetManager<CardGameManager>().SetGameModifier(CardLibraryManager.abilities.First(a => a.name.ToLower() == "beauty"), 3,movementTimerMax);
                    CardGameManager.scoreToWin = CurrentNode.scoreToWin;
                    ManagerUtility.GetManager<CardGameManager>().CurrentOpponent = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(CurrentNode.opponentName);
                    
                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Battle);
                    StartNewCardGameAfterDelay();
                    break;
                case IslandNodeCollider.IslandNodeType.BattleBrain:
                    ManagerUtility.GetManager<CardGameManager>().SetGameModifier(CardLibraryManager.abilities.First(a => a.name.ToLower() == "brain"), 3,movementTimerMax);
                    CardGameManager.scoreToWin = CurrentNode.scoreToWin;
                    ManagerUtility.GetManager<CardGameManager>().CurrentOpponent = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(CurrentNode.opponentName);

                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Battle);
                    StartNewCardGameAfterDelay();
                    break;
                case IslandNodeCollider.IslandNodeType.BattleBraun:
                    ManagerUtility.GetManager<CardGameManager>().SetGameModifier(CardLibraryManager.abilities.First(a => a.name.ToLower() == "braun"), 3,movementTimerMax);
                    CardGameManager.scoreToWin = CurrentNode.scoreToWin;
                    ManagerUtility.GetManager<CardGameManager>().CurrentOpponent = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(CurrentNode.opponentName);

                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Battle);
                    StartNewCardGameAfterDelay();
                    break;
                case IslandNodeCollider.IslandNodeType.FinalBattle:
                    ManagerUtility.GetManager<CardGameManager>().SetGameModifier(null,0,movementTimerMax);
                    CardGameManager.scoreToWin = CurrentNode.scoreToWin;
                    ManagerUtility.GetManager<CardGameManager>().CurrentOpponent = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(CurrentNode.opponentName);

                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Battle);
                    StartNewCardGameAfterDelay();
                    break;
                default:
                    ReturnToMap();
                    break;
            }
        }

        /// <summary>
        /// Starts the game at 60 % of the blackout length; a 1 s blackout starts it at 0.6 s.
        /// </summary>
        private void StartNewCardGameAfterDelay()
        {
            TimerUtility.AddTimer(ManagerUtility.GetManager<IslandManager>().GetBlackoutAnimationLength()*.6f, () =>
            {
                ManagerUtility.GetManager<CardGameManager>().StartNewCardGame();
            });
        }

        /// <summary>
        /// Called from Update when the walk timer expires. After a 0.5 s pause for the arrival
        /// animation and sound, the node is resolved.
        /// </summary>
        private void ArriveAtNextNode()
        {
            PlacePlayerOnCurrentNode();
            CurrentNode.arrivalAnimation.SetActive(true);

            audioManager.PlayGlobalSound("PlaceCardForSale");
            TimerUtility.AddTimer(.5f,()=> SwitchMapState(MapState.ResolvingNode));
        }

        private void PlacePlayerOnCurrentNode()
        {
            playerSprite.sprite = playerStanding;

            playerIndicator.transform.localPosition = CurrentNode.transform.localPosition;
        }

        /// <summary>
        /// IslandManager's current state is stored first, then the map opens in PreviewMap mode.
        /// </summary>
        public void PreviewMap()
        {
            ManagerUtility.GetManager<IslandManager>().StoreCurrentState();
            ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.Map,false);

            SwitchMapState(MapState.PreviewMap);
        }

        /// <summary>
        /// Dims and locks every node, then lights the current node and its nextNodes, making only
        /// the nextNodes selectable.
        /// </summary>
        private void SetupNodeSelection()
        {
            foreach (var node in islandNodeColliders)
            {
                node.ToggleActive(false);
                node.ToggleSelectable(false);
            }

            CurrentNode.ToggleActive(true);

            // An empty nextNodes list leaves only the current node lit.
            if (CurrentNode.nextNodes?.Count == 0) return;
            
            var count = CurrentNode.nextNodes.Count;
            for (var i = 0; i < count; i++)
            {
                var node = CurrentNode.nextNodes[i];
                node.ToggleActive(true);
                node.ToggleSelectable(true);

                // Up and down navigation follows list order and wraps around. For [A, B, C], A
                // goes up to C and down to B, and C goes down to A. ElementAtOrDefault yields null
                // past the ends before the wrap fixes them, so a single node links up to itself
                // and down to null.
                node.downSelectionObject = CurrentNode.nextNodes.ElementAtOrDefault(i + 1);
                node.upSelectionObject = CurrentNode.nextNodes.ElementAtOrDefault(i - 1);
                if (i == 0)
                {
                    node.upSelectionObject = CurrentNode.nextNodes.Last();
                }
                else if (i == CurrentNode.nextNodes.Count - 1)
                {
                    node.downSelectionObject = CurrentNode.nextNodes.First();
                }
            }
        }

        /// <summary>
        /// Serialises each node in list order with its resolved type and flags. Its nextNodes are
        /// stored as arrays of Id, so links survive as integers.
        /// </summary>
        public SaveUtility.SavedCardGameIslandNode[] GetNodesForSaveData()
        {
            var toReturn = new List<SaveUtility.SavedCardGameIslandNode>();
            foreach (var islandNode in islandNodeColliders)
            {
                var savedNode = new SaveUtility.SavedCardGameIslandNode()
                {
                    nextNodes = new int [islandNode.nextNodes.Count],
                    startingNode = islandNode.startingNode,
                    nodeType = islandNode.nodeType,
                    firstBattle = islandNode.FirstBattle,
                    id = islandNode.Id,
                    mysteryNode = islandNode.MysteryNode
                };

                for (int i = 0; i < islandNode.nextNodes.Count; i++)
                {
                    savedNode.nextNodes[i] = islandNode.nextNodes[i].Id;
                }
                toReturn.Add(savedNode);
            }

            return toReturn.ToArray();
        }

        /// <summary>
        /// Matches each saved entry to a scene node by Id, overwrites the randomised type and flags
        /// from Initialize, and refreshes the icon. The nextNodes links still come from the scene,
        /// not the save.
        /// </summary>
        public void SetupLoadedNodes(List<SaveUtility.SavedCardGameIslandNode> loadedNodes)
        {
            foreach (var loadedNode in loadedNodes)
            {
                var node = islandNodeColliders.FirstOrDefault(n => n.Id == loadedNode.id);
                node.nodeType = loadedNode.nodeType;
                node.FirstBattle = loadedNode.firstBattle;
                node.MysteryNode = loadedNode.mysteryNode;
                SetNodeIcon(node);
            }
        }

        /// <summary>
        /// Uses First, so an Id with no matching node throws. The selection setup afterwards lights
        /// the loaded node's next nodes.
        /// </summary>
        public void SetPlayerAtLoadedNode(int loadedNodeId)
        {
            currentNode = islandNodeColliders.First(n => n.Id == loadedNodeId);
            PlacePlayerOnCurrentNode();
            SetupNodeSelection();
        }

        #region Node Setup/Configuration

        /// <summary>
        /// Ids follow GetComponentsInChildren order starting at 0. FirstBattle is set true only on
        /// the first node whose scene type is Battle or BattleNoModifier. That check runs before
        /// any randomisation, so a Mystery that later becomes a battle never gets the flag.
        /// </summary>
        private void Initialize()
        {
            if (initialized) return;
            
            islandNodeColliders = new List<IslandNodeCollider>();
            var id = 0;
            var firstBattle = true;
            var nodes = nodesParent.GetComponentsInChildren<IslandNodeCollider>();
            foreach (var node in nodes)
            {
                islandNodeColliders.Add(node);

                node.Id = id++;
                if (node.nodeType == IslandNodeCollider.IslandNodeType.Battle || node.nodeType == IslandNodeCollider.IslandNodeType.BattleNoModifier)
                {
                    node.FirstBattle = firstBattle;
                    firstBattle = false;
                }

                if (node.nodeType == IslandNodeCollider.IslandNodeType.Battle)
                {
                    AssignBattleNodeType(node);
                }

                if (node.nodeType == IslandNodeCollider.IslandNodeType.Mystery)
                {
                    node.MysteryNode = true;
                    if (availableMysteryNodeTypes.Count == 0)
                    {
                        availableMysteryNodeTypes = new List<IslandNodeCollider.IslandNodeType>(mysteryNodeTypes);
                    }
                    // The drawn type replaces Mystery, but MysteryNode stays true, so SetNodeIcon
                    // keeps showing the mystery icon.
                    node.nodeType = RandomUtility.PopRandomElementFromList(availableMysteryNodeTypes);
                    
                    //If a mystery node unpacked into a battle card, assign it a type too
                    if (node.nodeType == IslandNodeCollider.IslandNodeType.Battle)
                    {
                        AssignBattleNodeType(node);
                    }
                }

                SetNodeIcon(node);
            }

            initialized = true;
        }

        /// <summary>
        /// Mystery nodes keep the Mystery icon whatever they became. Other nodes take the first
        /// iconMapping entry for their type, and First throws if there is none. The modifier badge
        /// is hidden first and shown only for the three boosted battle types.
        /// </summary>
        private void SetNodeIcon(IslandNodeCollider node)
        {
            node.modifierIcon.transform.parent.gameObject.SetActive(false);

            if (node.MysteryNode)
            {
                node.icon.sprite = iconMapping.First(m => m.nodeType == IslandNodeCollider.IslandNodeType.Mystery).icon;
            }
            else
            {
                node.icon.sprite = iconMapping.First(m => m.nodeType == node.nodeType).icon;


                if (node.nodeType == IslandNodeCollider.IslandNodeType.BattleBrain
                    || node.nodeType == IslandNodeCollider.IslandNodeType.BattleBraun
                    || node.nodeType == IslandNodeCollider.IslandNodeType.BattleBeauty)
                {
                    node.modifierIcon.transform.parent.gameObject.SetActive(true);
                    if (node.nodeType == IslandNodeCollider.IslandNodeType.BattleBrain) node.modifierIcon.sprite = brainsModifierSprite;
                    else if (node.nodeType == IslandNodeCollider.IslandNodeType.BattleBraun) node.modifierIcon.sprite = brawnModifierSprite;
                    else node.modifierIcon.sprite = beautyModifierSprite;
                }
            }

            // The text follows nodeType, which for a mystery node is already its drawn type.
            // StartingNode gets empty text and cannot be focused.
            switch (node.nodeType)
            {
                case IslandNodeCollider.IslandNodeType.Battle:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Battle!</b>");
                    break;
                case IslandNodeCollider.IslandNodeType.Shop:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Shop!</b><br>Spend your Island Bucks");
                    break;
                case IslandNodeCollider.IslandNodeType.Mystery:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Mystery!</b>");
                    break;
                case IslandNodeCollider.IslandNodeType.FinalBattle:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Final Battle!</b>");
                    break;
                case IslandNodeCollider.IslandNodeType.BattleBrain:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Battle!</b><br>Brain cards are boosted!");
                    break;
                case IslandNodeCollider.IslandNodeType.BattleBraun:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Battle!</b><br>Brawn cards are boosted!");
                    break;
                case IslandNodeCollider.IslandNodeType.BattleBeauty:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Battle!</b><br>Beauty cards are boosted!");
                    break;
                case IslandNodeCollider.IslandNodeType.Campfire:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Campfire!</b><br>Regain supplies or cards");
                    break;
                case IslandNodeCollider.IslandNodeType.FreeCard:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Free Card!</b>");
                    break;
                case IslandNodeCollider.IslandNodeType.StartingNode:
                    node.descriptionText.text = "";
                    node.canBeFocussed = false;
                    break;
                case IslandNodeCollider.IslandNodeType.BattleNoModifier:
                    node.descriptionText.text = LocalisationUtility.GetLocalisation("<b>Battle!</b>");
                    break;
            }
        }

        /// <summary>
        /// Shuffle-bag draw. For example, if battleNodeTypes holds BattleBrain, BattleBraun and
        /// BattleBeauty, three nodes get all three in random order before the pool refills for a
        /// fourth.
        /// </summary>
        private void AssignBattleNodeType(IslandNodeCollider node)
        {
            if (availableBattleNodeTypes.Count == 0)
            {
                availableBattleNodeTypes = new List<IslandNodeCollider.IslandNodeType>(battleNodeTypes);
            }

            node.nodeType = RandomUtility.PopRandomElementFromList(availableBattleNodeTypes);
        }

        /// <summary>
        /// Unlike SetPlayerAtLoadedNode, this does not call SetupNodeSelection. First throws if no
        /// node has startingNode set.
        /// </summary>
        public void SetPlayerAtStartingNode()
        {
            CurrentNode = islandNodeColliders.First(c => c.startingNode);
            playerSprite.sprite = playerStanding;

            playerIndicator.transform.localPosition = CurrentNode.transform.localPosition;
        }

        #endregion

        /// <summary>
        /// Replays SwitchMapState with the stored state so buttons and nodes match it again.
        /// </summary>
        public void EnableMapState()
        {
            toEnableForState.ForEach(t => t.gameObject.SetActive(true));
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Waves");
            
            SwitchMapState(CurrentState);
        }

        public void DisableState()
        {
            toEnableForState.ForEach(t => t.gameObject.SetActive(false));
            backButton.SetActive(false);
            ManagerUtility.GetManager<AudioManager>().StopGlobalSound("Waves");
            viewRulesButton.SetActive(false);
            playerInventory.SetActive(false);
        }

        /// <summary>
        /// Inspector pairing of a node type with its icon. SetNodeIcon uses the first entry for
        /// each type.
        /// </summary>
        [System.Serializable]
        public class MapIconMapping
        {
            public IslandNodeCollider.IslandNodeType nodeType;
            public Sprite icon;
        }

        /// <summary>
        /// The main loop runs WaitingForNodeSelection, then TravellingToNextNode, then
        /// ResolvingNode. PreviewMap and MapDialogue are side states.
        /// </summary>
        public enum MapState
        {
            WaitingForNodeSelection,
            TravellingToNextNode,
            ResolvingNode,
            PreviewMap,
            MapDialogue
        }
    }
}
