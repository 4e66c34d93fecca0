/*
 * Runs one customer conversation, from choosing an event to applying its results. A template is
 * picked at random from a pool, taken from the ordered flavour list, or found among fixed lists.
 * LoadEvent then turns it into a DialogueEvent with concrete variables, picks one Yarn program,
 * flags options the player can't afford and hands the program to the DialogueRunner. StartDialogue
 * reads SelectedDialogueEvent and Customer, so LoadEvent and SetUpCharacterForDialogue must come
 * first. While the conversation runs, CheckIfOptionImpossible and CheckForHeartChange consult the
 * loaded event. At the end, ResolveDialogueOutcomes moves cards, money and reputation, and
 * FinishDialogue runs the end action and, unless that action takes over, marks the customer as
 * served.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Yarn.Unity;

public class CustomerDialogue : MonoBehaviour
{
    /// <summary>
    /// Ties a Yarn node name to what changes hands there. Gain and loss entries are variable names,
    /// looked up by name among the event's solidified variables. A non-zero hearts value is applied
    /// by CheckForHeartChange.
    /// </summary>
    [Serializable]
    public class DialogueOutcome
    {
        public string nodeName;
        public List<string> playerGainVariables;
        public List<string> playerLossVariables;
        public int hearts;
    }

    /// <summary>
    /// Selects the action FinishDialogue runs after the conversation. Values without a case there
    /// reach the default branch, which logs an error and still lets the customer be marked served.
    /// </summary>
    [Serializable]
    public enum DialogueEndSpecialEvent
    {
        None,
        Mail,
        DeckComparison,
        Bounty,
        GuiseppeTutorialWaitForLaptop,
        GoToSeasonReward,
        GoToWeeklyGoalSelection,
        GiuseppeSellingCardTutorial,
        TournamentScript,
        EnableNewspaper,
        UnlockMagazine,
        TriggerGiuseppeNotification,
        UnlockBorracSo,
        GiuseppeLeaveStore,
        HarryBrainConvo,
        StartFinalTournament,
        MarloweFinalBattleStart,
        MarloweFinalBattleEnd,
        MarloweWhiteLight,
        GiuseppePostTransformation,
        TagTutorialEnd,
        BinderTutorial,
        GoToTagSelection,
        UnlockRequests,
        UnlockSetReleases,
        UnlockBoosterDraft,
        UnlockClearanceSale,
        UnlockTournaments,
        BoosterDraftDialogue,
        TrendingTutorial,
        PostieLegendaryCard,
        RecieveFailStateCarePackage,
        UnlockBargainBin
    }

    // Indexes into specificEvents (Declan's visits)
    public enum SpecificEvent
    {
        CounterInspection,
        GoalFail,
        GoalPass,
        BargainBin
    }

    /// <summary>
    /// One AddOption instruction found in the loaded Yarn program. optionName is its first operand
    /// and outcomeNodeFriendly its second, the node it leads to. impossible marks an option whose
    /// target node's outcome costs more money than the player holds.
    /// </summary>
    private class DialogueOption
    {
        public string optionName;
        public string outcomeNodeFriendly;
        public string outcomeNodeName;
        public string originalNodeName;
        public bool impossible;
    }

    [Serializable]
    public enum DialogueVariableType
    {
        Card,
        MoneyFixed,
        MoneyRangeOfMarketPrice,
        ReputationFixed
    }

    /// <summary>
    /// Authored description of one event variable, passed with its event to
    /// YarnUtility.SolidifyEventVariables in LoadEvent. legendaryCard is also read when forcing the
    /// legendary trade event, and cardFromPlayersInventory when excluding events for a player with
    /// no cards.
    /// </summary>
    [Serializable]
    public class DialogueVariableTemplates
    {
        public DialogueVariableType variableType;
        public string variableName;
        public int cardId = -1;
        public string relativeVariable;
        public bool randomReleasedCard;
        public bool cardFromPlayersInventory;
        public bool mostExpensiveCardFromPlayersInventory;
        public bool legendaryCard;
        public LegendaryCardUnlock legendaryUnlockCondition;
        public bool tornCardName;
        public bool shinyCard;
        public List<CardRarity> potentialCardRarities;
        public float fixedAmount;
        public float rangeMin;
        public float rangeMax;
    }

    /// <summary>
    /// Concrete value for one run of an event, found by variableName when outcomes resolve. card is
    /// used for the Card type and amount for money, with amount cast to int for reputation. A
    /// non-null legendaryCard sends a gain through the legendary unlock screen instead of the
    /// inventory.
    /// </summary>
    public class DialogueVariable
    {
        public string variableName;
        public DialogueVariableType type;
        public PhysicalCard card;
        public bool tornCardName;
        public decimal amount;
        public string variableText;
        public LegendaryCard legendaryCard;
    }

    /// <summary>
    /// Pool for random customer events; the indexes kept in a caller's previouslyChosenIndexes list
    /// are positions in this list.
    /// </summary>
    public List<DialogueEventTemplate> potentialEvents;
    /// <summary>
    /// Read in order, by the NPC's LastFlavourTextIndex, in GetNextFlavourEvent.
    /// </summary>
    public List<DialogueEventTemplate> flavourEvents;
    
    [FormerlySerializedAs("boosterDraftEvents")] public List<DialogueEventTemplate> boosterDraftStartEvents;
    public List<DialogueEventTemplate> boosterDraftEndEvents;
    
    /// <summary>
    /// Position 0 is the pre-battle dialogue and position 1 the victory dialogue, so the two
    /// getters need at least two entries.
    /// </summary>
    public List<DialogueEventTemplate> cgiBattleDialogues;
    public List<DialogueEventTemplate> specificEvents;
    /// <summary>
    /// Its first BasicScaleAnimate is handed to the runner on start and stopped when outcomes
    /// resolve.
    /// </summary>
    public GameObject spritePivot;
    /// <summary>
    /// Rebuilt by CheckForImpossibleOptions on each LoadEvent; while it is null,
    /// CheckIfOptionImpossible answers false.
    /// </summary>
    private List<DialogueOption> options;

    public DialogueEventTemplate GetCgiPreBattleDialogue()
    {
        return cgiBattleDialogues[0];
    }

    public DialogueEventTemplate GetCgiBattleVictoryDialogue()
    {
        return cgiBattleDialogues[1];
    }
    
    /// <summary>
    /// Finds the event by startingNode rather than by position and throws if none matches; the
    /// PostieLegendaryCard end action uses this to chain a follow-up conversation.
    /// </summary>
    public void StartSpecificEvent(string startingNode)
    {
        var eventTemplate = specificEvents.Find(e => e.startingNode == startingNode);
        if (eventTemplate == null)
        {
            throw new Exception($"No specific event found with starting node {startingNode}");
        }
        LoadEvent(eventTemplate);
        StartDialogue();
    }

    /// <summary>
    /// Each LoadEvent picks one of potentialYarnScripts at random; a null list makes LoadEvent
    /// throw. script travels with the program to the runner.
    /// </summary>
    [Serializable]
    public class DialogueEventTemplate
    {
        public List<YarnProgram> potentialYarnScripts;
        public string startingNode;
        public DialogueEndSpecialEvent dialogueEndSpecialEvent;
        public List<DialogueOutcome> outcomes;
        public List<DialogueVariableTemplates> dialogueVariables;
        
        public NpcScript script;
    }

    /// <summary>
    /// Runtime copy built by LoadEvent; outcomes is a new list, but it holds the template's own
    /// outcome objects.
    /// </summary>
    public class DialogueEvent
    {
        public DialogueEndSpecialEvent dialogueEndSpecialEvent;
        public string startingNode;
        public List<DialogueOutcome> outcomes;
        public List<DialogueVariable> dialogueVariables;
    }

    public DialogueEvent SelectedDialogueEvent { get; set; }
    private DialogueUI dialogueUi;
    private CustomerInStore customer;

    public CustomerInStore Customer
    {
        get => customer;
        set => customer = value;
    }

    /// <summary>
    /// Must run before StartDialogue, which reads Customer.npc.name.
    /// </summary>
    public void SetUpCharacterForDialogue(CustomerInStore _customer, DialogueUI ui)
    {
        dialogueUi = ui;
        Customer = _customer;
    }

    /// <summary>
    /// Returns null when there are no flavour events, and the last entry once the NPC's index
    /// reaches the end, so the final line repeats from then on. For an NPC whose name contains the
    /// checked text, when the bird is not in the store, index 3 or 5 is bumped before lookup. This
    /// writes to the NPC itself, so index 3 returns entry 4 and the entry at 3 is skipped.
    /// </summary>
    public DialogueEventTemplate GetNextFlavourEvent(NPCUtility.NPC npc)
    {
        if (flavourEvents == null || flavourEvents.Count == 0)
        {
            return null;
        }

        if (npc.LastFlavourTextIndex >= flavourEvents.Count)
        {
            return flavourEvents.Last();
        }

        if (npc.name.Contains("Gustaf") && !ManagerUtility.GetManager<GuiseppeManager>().BirdInStore)
        {
            if (npc.LastFlavourTextIndex == 3 || npc.LastFlavourTextIndex == 5)
            {
                npc.LastFlavourTextIndex++;
            }
        }

        return flavourEvents[npc.LastFlavourTextIndex];
    }

    public DialogueEventTemplate GetCustomerEventTemplate(int index)
    {
        return potentialEvents[index];
    }

    public DialogueEventTemplate GetSpecificEvent(int index)
    {
        return specificEvents[index];
    }

    /// <summary>
    /// Always uses the first draft-start template.
    /// </summary>
    public void StartBoosterStartDraftEvent()
    {
        var eventTemplate = boosterDraftStartEvents[0];
        LoadEvent(eventTemplate);
        StartDialogue();
    }
    
    /// <summary>
    /// Always uses the first draft-end template.
    /// </summary>
    public void StartBoosterStartEndEvent()
    {
        var eventTemplate = boosterDraftEndEvents[0];
        LoadEvent(eventTemplate);
        StartDialogue();
    }

    /// <summary>
    /// Picks a random event the caller has not seen. The caller's previouslyChosenIndexes list is
    /// updated in place: exclusions are added to it, it may be cleared, and the chosen index is
    /// appended. Example: five events, seen [1,3], no cards in inventory, and event 0 needs an
    /// inventory card. The list becomes [1,3,0]; 3 is below 5, so no reset. Removing indexes 3, 1
    /// and 0 leaves events 2 and 4, one is chosen at random, and its index is appended.
    /// </summary>
    public DialogueEventTemplate GetCustomerEventTemplate(List<int> previouslyChosenIndexes, NPCUtility.NPC npc)
    {
        if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Dev && debugDialogue)
        {
            // Debug override that skips exclusions and does not record the returned index.
            return potentialEvents[forceEventIndex];
        }

        if (ForcingLegendaryTradeEvent(npc))
        {
            // Returns the first fixed event with a legendary card variable, or null if none
            // exists.
            return specificEvents.FirstOrDefault(e => e.dialogueVariables.Any(l => l.legendaryCard));
        }

        // Copied in order so positions match potentialEvents and removals leave the serialized
        // list untouched.
        var possiblePotential = new List<DialogueEventTemplate>(potentialEvents);

        // The exclusion indexes land in the caller's list, so they count as seen in later calls
        // too.
        RemoveUnfavourableAndImpossibleEvents(previouslyChosenIndexes, possiblePotential);

        // Reset the event selection in case the player has seen all events
        if (previouslyChosenIndexes.Count >= possiblePotential.Count)
        {
            previouslyChosenIndexes.Clear();
            // After the history is cleared, exclusions are added again so unaffordable or
            // impossible events stay out.
            RemoveUnfavourableAndImpossibleEvents(previouslyChosenIndexes, possiblePotential);
        }

        // Removal runs from the highest index down, so each RemoveAt leaves the lower, still
        // pending indexes pointing at the same events.
        previouslyChosenIndexes.Sort();
        previouslyChosenIndexes.Reverse();

        // Distinct collapses an index that is both seen and excluded, which would otherwise remove
        // a second, unrelated event.
        foreach (var index in previouslyChosenIndexes.Distinct())
        {
            if (possiblePotential.Count > index)
            {
                possiblePotential.RemoveAt(index);
            }
        }

        var e = RandomUtility.PopRandomElementFromList(possiblePotential);
        // Records the position in the full list, matching the index space used above.
        previouslyChosenIndexes.Add(potentialEvents.IndexOf(e));
        return e;
    }

    /// <summary>
    /// False unless the NPC's name contains the checked text and at least 5 trades are complete;
    /// with 4 trades it is always false. After that it is true only when the player owns a card
    /// priced at 50 or more and the legendary card with that unlock condition is still locked.
    /// </summary>
    private bool ForcingLegendaryTradeEvent(NPCUtility.NPC npc)
    {
        var orinn = ManagerUtility.GetManager<LegendaryCardManager>();

        if (!npc.name.Contains("Kei") || orinn.TradesCompleted < 5) return false;

        //if the player doesnt have anything over £50, avoid kei's check as well
        return ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Any(c => CardPriceManager.GetCardPrice(c) >= 50) &&
               !orinn.legendaryCards.FirstOrDefault(l => l.unlockCondition == LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard)
                   .unlocked;
    }

    /// <summary>
    /// Does not remove anything itself; it appends positions in the passed pool for the caller to
    /// drop. An event matching both rules is appended twice.
    /// </summary>
    private static void RemoveUnfavourableAndImpossibleEvents(List<int> previouslyChosenIndexes,
        List<DialogueEventTemplate> possiblePotentialEvents)
    {
        // A player with no cards can't take part in events that need a card from their inventory.
        if (ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count == 0)
        {
            var i = 0;
            foreach (var e in possiblePotentialEvents)
            {
                if (e.dialogueVariables.Any(v => v.cardFromPlayersInventory))
                {
                    previouslyChosenIndexes.Add(i);
                }

                i++;
            }
        }

        // Threshold for excluding events whose starting node contains "Buy": a balance of 2.50
        // excludes them, while 3.00 keeps them.
        var lowestPotentialSale = 3m;
        // Find any buy events and remove them
        if (ManagerUtility.GetManager<InventoryManager>().GetBalance() < lowestPotentialSale)
        {
            var k = 0;
            foreach (var e in possiblePotentialEvents)
            {
                if (e.startingNode.Contains("Buy"))
                {
                    previouslyChosenIndexes.Add(k);
                }

                k++;
            }
        }
    }

    /// <summary>
    /// Replaces SelectedDialogueEvent before anything can fail, so if the script list is null the
    /// exception is thrown after the old event is already gone. Outcomes stay empty when the
    /// template has none.
    /// </summary>
    public void LoadEvent(DialogueEventTemplate selectedEventTemplate)
    {
        SelectedDialogueEvent = new DialogueEvent
        {
            dialogueEndSpecialEvent = selectedEventTemplate.dialogueEndSpecialEvent,
            startingNode = selectedEventTemplate.startingNode,
            dialogueVariables = new List<DialogueVariable>(),
            outcomes = new List<DialogueOutcome>()
        };

        if (selectedEventTemplate.outcomes != null)
        {
            SelectedDialogueEvent.outcomes = new List<DialogueOutcome>(selectedEventTemplate.outcomes);
        }

        // Solidify the variables for the event
        var yarnVariables = YarnUtility.SolidifyEventVariables(selectedEventTemplate, SelectedDialogueEvent,
            ManagerUtility.GetManager<InventoryManager>());

        if (selectedEventTemplate.potentialYarnScripts != null)
        {
            // Chosen afresh on every load, so a repeated event can run a different script.
            var programToUse = RandomUtility.SelectRandomElementFromList(selectedEventTemplate.potentialYarnScripts);
            CheckForImpossibleOptions(programToUse, SelectedDialogueEvent);
            ManagerUtility.GetManager<DialogueUI>().AnalyseNodes(programToUse);

            // Load the Yarn script
            ManagerUtility.GetManager<DialogueRunner>().Add(programToUse, selectedEventTemplate.startingNode,
                yarnVariables, selectedEventTemplate.script);
        }
        else
        {
            throw new Exception("No Yarn scripts found for event with starting node " +
                                selectedEventTemplate.startingNode);
        }
    }


    /// <summary>
    /// The first pass records every option in every node together with its target node. The second
    /// pass looks at each node that has an outcome, and for each money loss above the balance read
    /// at the start, marks the first option leading to that node. Example: with a balance of 10 and
    /// an outcome that costs a variable of 12, the option leading to that node becomes impossible.
    /// </summary>
    private void CheckForImpossibleOptions(YarnProgram programToUse, DialogueEvent dialogueEvent)
    {
        options = new List<DialogueOption>();
        var program = programToUse.GetProgram();
        var nodes = new List<string>();
        var playerBalance = ManagerUtility.GetManager<InventoryManager>().GetBalance();

        // Find any node with options
        foreach (var node in program.Nodes.Keys)
        {
            nodes.Add(node);
            var n = program.Nodes[node];
            foreach (var instruction in n.Instructions)
            {
                if (instruction.Opcode == Yarn.Instruction.Types.OpCode.AddOption)
                {
                    var optionName = instruction.Operands[0].StringValue;
                    options.Add(new DialogueOption
                    {
                        impossible = false,
                        optionName = optionName, originalNodeName = n.Name, outcomeNodeName = "",
                        outcomeNodeFriendly = instruction.Operands[1].StringValue
                    });
                }
            }

        }

        foreach (var node in nodes)
        {
            var temp = SelectedDialogueEvent.outcomes.Find(o => o.nodeName == node);
            if (temp != null)
            {
                foreach (var lossName in temp.playerLossVariables)
                {
                    var variable = SelectedDialogueEvent.dialogueVariables.Find(v => v.variableName == lossName);
                    if (variable.type is DialogueVariableType.MoneyFixed or DialogueVariableType.MoneyRangeOfMarketPrice)
                    {
                        if (playerBalance < variable.amount)
                        {
                            options.Find(o => o.outcomeNodeFriendly == node).impossible = true;
                        }
                    }
                }
            }
        }
    }

    public CustomerInStore GetCustomer()
    {
        return Customer;
    }

    /// <summary>
    /// The typed null selects the runner overload that takes a GuiseppeManager and passes no
    /// manager.
    /// </summary>
    public void StartDialogue()
    {
        ManagerUtility.GetManager<DialogueRunner>().StartDialogue(SelectedDialogueEvent.startingNode, this,
            Customer.npc.name, UIStateManager.UIStateType.DialogueState, (GuiseppeManager)null,
            spritePivot.GetComponents<BasicScaleAnimate>()[0]);
    }

    /// <summary>
    /// Matches on the option's first operand, the same value stored as optionName; an unknown
    /// option counts as possible.
    /// </summary>
    public bool CheckIfOptionImpossible(string option)
    {
        if (options == null) return false;
        var correctOption = options.Find(o => o.optionName == option);
        if (correctOption != null) return correctOption.impossible;
        return false;
    }

    /// <summary>
    /// Set by ResolveDialogueOutcomes before it registers the callback, and read later by
    /// RecieveLegendaryCard.
    /// </summary>
    private LegendaryCard legendaryToRecieveFromDialogue;

    /// <summary>
    /// finalNode is only logged; the work depends on the event's end action. Cases that hand this
    /// component to another screen, or that start a longer sequence, clear shouldFinishForCustomer
    /// so the customer is not served yet. Cases such as Bounty and UnlockBargainBin leave it set.
    /// </summary>
    public void FinishDialogue(string finalNode)
    {
        LoggingUtility.WriteToLog("Dialogue finished at node " + finalNode);
        var shouldFinishForCustomer = true;
        switch (SelectedDialogueEvent.dialogueEndSpecialEvent)
        {
            case DialogueEndSpecialEvent.None:
                break;
            case DialogueEndSpecialEvent.Mail:
                break;
            case DialogueEndSpecialEvent.DeckComparison:
            {
                shouldFinishForCustomer = false;
                ManagerUtility.GetManager<DeckComparisonManager>().CreateRandomDecks();
                var deckCompManRef = ManagerUtility.GetManager<UIStateManager>()
                    .GetUIStateObjectFromState(UIStateManager.UIStateType.DeckComparisonState).ManagerObject
                    .GetComponent<DeckComparisonManager>();
                deckCompManRef.SetCustomer(this);
                break;
            }
            case DialogueEndSpecialEvent.GoToSeasonReward:
            {
                shouldFinishForCustomer = false;
                var decorationManager = ManagerUtility.GetManager<DecorationManager>();
                decorationManager.claimDecorationButton.SetCustomer(this);
                // When GetDecorationsUnlocked is false, the first decoration still to unlock is
                // offered. Otherwise the weekly goal's decoration is offered, falling back to its
                // booster reward.
                if (!decorationManager.GetDecorationsUnlocked())
                {
                    // Weekly reward, unlock new decoration
                    var decorationToCollect = decorationManager.GetDecorationsToUnlock(true).First();
                    ManagerUtility.GetManager<GoalManager>().SetDecorationUIForCollection(decorationToCollect);
                }
                else
                {
                    var goalManager = ManagerUtility.GetManager<GoalManager>();
                    if (goalManager.GetWeeklyGoal().decorationReward != null)
                    {
                        // Weekly reward, unlock new decoration
                        goalManager.SetDecorationUIForCollection(goalManager.GetWeeklyGoal().decorationReward);
                    }
                    else
                    {
                        goalManager.SetBoosterUIForCollection(goalManager.GetWeeklyGoal().boosterReward);
                    }
                }

                break;
            }
            case DialogueEndSpecialEvent.GoToWeeklyGoalSelection:
            {
                shouldFinishForCustomer = false;
                var weeklyCreatorRef = ManagerUtility.GetManager<WeeklyGoalCreator>();
                weeklyCreatorRef.SetCustomer(this);
                weeklyCreatorRef.CreateSeasonGoals();
                break;
            }
            case DialogueEndSpecialEvent.GoToTagSelection:
            {
                shouldFinishForCustomer = false;
                var selectTagsRef = ManagerUtility.GetManager<SelectTagUi>();
                selectTagsRef.CustomerToReturnTo = this;
                selectTagsRef.PopulateTagsForSelection();
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.SelectTagsState);
                break;
            }
            case DialogueEndSpecialEvent.Bounty:
            {
                ManagerUtility.GetManager<BountyBoard>().GenerateAttributeBounties(1, 3, 3, 2m);
                ManagerUtility.GetManager<PhoneManager>().GetBountyFromPhone(transform);
                break;
            }
            case DialogueEndSpecialEvent.TriggerGiuseppeNotification:
                ManagerUtility.GetManager<GuiseppeManager>().QueueNextDialogue();
                break;
            case DialogueEndSpecialEvent.UnlockBorracSo:
                break;
            case DialogueEndSpecialEvent.HarryBrainConvo:
                GetComponent<CustomerElements>().DisableCollider();
                ManagerUtility.GetManager<RoomStateManager>().ToggleAllPartyDialogueColliders(true);
                shouldFinishForCustomer = false;
                break;
            case DialogueEndSpecialEvent.MarloweFinalBattleStart:
                ManagerUtility.GetManager<RoomStateManager>().FinalBattleStart();
                shouldFinishForCustomer = false;
                break;
            case DialogueEndSpecialEvent.MarloweFinalBattleEnd:
                ManagerUtility.GetManager<GiuseppeTransformationManager>().StartGiuseppeTransformation();
                shouldFinishForCustomer = false;
                break;
            case DialogueEndSpecialEvent.MarloweWhiteLight:
                shouldFinishForCustomer = false;
                ManagerUtility.GetManager<ScreenBlackoutManager>().ResumeBlackout();
                ManagerUtility.GetManager<GuiseppeManager>().BirdInStore = false;
                ManagerUtility.GetManager<GuiseppeManager>().ToggleBirdForDay();
                ManagerUtility.GetManager<GiuseppeHumanManager>().HumanGiuseppeActive = true;
                break;
            case DialogueEndSpecialEvent.GiuseppePostTransformation:
                // Loops until the week manager names today "Saturday", so each
                // FudgeIncrementTurnForTimeSkip call must move the day on.
                while (ManagerUtility.GetManager<WeekManager>().GetToday().name != "Saturday")
                {
                    ManagerUtility.GetManager<GameTurnManager>().FudgeIncrementTurnForTimeSkip();
                }

                ManagerUtility.GetManager<GameTurnManager>().UpdateTurnUI();
                ManagerUtility.GetManager<GameTurnManager>().TogglePauseTimeForTutorial(false);

                ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackout();
                ManagerUtility.GetManager<ScreenBlackoutManager>()
                    .SetPrimaryText(LocalisationUtility.GetLocalisation("Later that week...", false, false));
                ManagerUtility.GetManager<ScreenBlackoutManager>().trafficIcon.gameObject.SetActive(false);
                    
                // The two halfway callbacks are queued in this order on the blackout started
                // above.
                ManagerUtility.GetManager<ScreenBlackoutManager>()
                    .AddHalfwayEvent(EndTournamentHalfwayEvents);
                
                ManagerUtility.GetManager<ScreenBlackoutManager>().AddHalfwayEvent(ManagerUtility.GetManager<TurnSummaryManager>().ResetRoomAfterNightEvent);
                
                shouldFinishForCustomer = false;
                break;
            case DialogueEndSpecialEvent.BoosterDraftDialogue:
                shouldFinishForCustomer = false;
                break;
            case DialogueEndSpecialEvent.PostieLegendaryCard:
                shouldFinishForCustomer = false;
                UnityEvent temp = new UnityEvent();
                // Runs after the legendary unlock screen and starts the follow-up event by its
                // starting node.
                temp.AddListener(() => {
                    StartSpecificEvent("GustafChatHEnd1");
                });
                ManagerUtility.GetManager<LegendaryCardManager>().SetupCardUnlockScreen(LegendaryCardUnlock.TalkToPostie,
                    temp);
                break;
            case DialogueEndSpecialEvent.UnlockBargainBin:
                ManagerUtility.GetManager<BargainBinManager>().BargainBinUnlocked = true;
                break;
            default:
                Debug.LogError("Dialogue end special event type not supported: " +
                               SelectedDialogueEvent.dialogueEndSpecialEvent);
                break;
        }

        if (shouldFinishForCustomer)
        {
            ManagerUtility.GetManager<CustomerManager>().CustomerHasBeenServed(Customer);
        }
    }
    
    /// <summary>
    /// Matches the outcome by exact node name, then applies all gains before all losses. A node
    /// name containing both "trade" and "accept" in any case, such as "TradeAccepted", counts one
    /// completed trade first.
    /// </summary>
    public void ResolveDialogueOutcomes(string finalNode)
    {
        DialogueOutcome outcome = null;
        spritePivot.GetComponents<BasicScaleAnimate>()[0].StopAnimation();
        
        if (finalNode.ToLower().Contains("trade") && finalNode.ToLower().Contains("accept"))
        {
            ManagerUtility.GetManager<LegendaryCardManager>().TradesCompleted++;
        }

        if (SelectedDialogueEvent.outcomes != null && SelectedDialogueEvent.outcomes.Count > 0)
        {
            outcome = SelectedDialogueEvent.outcomes.Find(o => o.nodeName == finalNode);
        }

        if (outcome != null)
        {
            foreach (var gainName in outcome.playerGainVariables)
            {
                var variable = SelectedDialogueEvent.dialogueVariables.Find(v => v.variableName == gainName);

                if (variable.type == DialogueVariableType.Card)
                {
                    if (variable.legendaryCard != null)
                    {
                        // A legendary gain is deferred: the callback fires on the next switch to
                        // room state and opens the unlock screen.
                        legendaryToRecieveFromDialogue = variable.legendaryCard;
                        
                        var temp = new List<UnityEvent>();
                        var tempEvent = new UnityEvent();
                        tempEvent.AddListener(() =>
                        {
                            RecieveLegendaryCard();
                        });
                        temp.Add(tempEvent);
                        
                        ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(temp, UIStateManager.UIStateType.RoomState);
                    }
                    else
                    {
                        // For these nodes the bought card's purchasedAt becomes the money paid.
                        // For example, a price of 40 gives purchasedAt 40, and if there are
                        // several money losses, the last one wins.
                        if (outcome.nodeName.Contains("RareCardKid"))
                        {
                            foreach (var lossName in outcome.playerLossVariables)
                            {
                                var lossVariable =
                                    SelectedDialogueEvent.dialogueVariables.Find(v => v.variableName == lossName);
                                if (lossVariable.type is DialogueVariableType.MoneyRangeOfMarketPrice or DialogueVariableType.MoneyFixed)
                                {
                                    variable.card.purchasedAt = lossVariable.amount;
                                }
                            }
                        }                        
                        
                        ManagerUtility.GetManager<InventoryManager>().AddCardToInventory(variable.card, true, false);
                    }
                }
                else if (variable.type is DialogueVariableType.MoneyRangeOfMarketPrice or DialogueVariableType.MoneyFixed)
                {
                    ManagerUtility.GetManager<InventoryManager>().AddBalance(variable.amount);
                }
                else if (variable.type == DialogueVariableType.ReputationFixed)
                {
                    // The decimal amount is truncated to an int, so 2.9 adds 2 reputation.
                    ManagerUtility.GetManager<ReputationManager>().AddReputation((int)variable.amount);
                }
            }

            foreach (var lossName in outcome.playerLossVariables)
            {
                var variable = SelectedDialogueEvent.dialogueVariables.Find(v => v.variableName == lossName);

                if (variable.type == DialogueVariableType.Card)
                {
                    ManagerUtility.GetManager<InventoryManager>().RemoveCardFromInventory(variable.card, true);
                }
                else if (variable.type is DialogueVariableType.MoneyRangeOfMarketPrice or DialogueVariableType.MoneyFixed)
                {
                    ManagerUtility.GetManager<InventoryManager>()
                        .SubtractBalance(variable.amount, false, true, true);
                }
                else if (variable.type == DialogueVariableType.ReputationFixed)
                {
                    ManagerUtility.GetManager<ReputationManager>().SubtractReputation((int)variable.amount, true);
                }
            }
        }
    }
    
    /// <summary>
    /// Requires legendaryToRecieveFromDialogue to be set; the unlock screen's callback returns the
    /// UI to room state.
    /// </summary>
    public void RecieveLegendaryCard()
    {
        var temp = new UnityEvent();
        temp.AddListener(() =>
        {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        });
        ManagerUtility.GetManager<LegendaryCardManager>().SetupCardUnlockScreen(legendaryToRecieveFromDialogue.unlockCondition,
            temp);
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.ClaimLegendaryState);
    }

    /// <summary>
    /// Unlike ResolveDialogueOutcomes, this matches by case-insensitive substring of the runner's
    /// current node name. An outcome named "accept" matches a node named "TradeAccept", and the
    /// first match in list order wins. Zero hearts changes nothing.
    /// </summary>
    public void CheckForHeartChange()
    {
        DialogueOutcome outcome = null;
        if (SelectedDialogueEvent.outcomes != null && SelectedDialogueEvent.outcomes.Count > 0)
        {
            outcome = SelectedDialogueEvent.outcomes.Find(o =>
                ManagerUtility.GetManager<DialogueRunner>().currentNodeName.ToLower().Contains(o.nodeName.ToLower()));
        }

        if (outcome is { hearts: not 0 })
        {
            ManagerUtility.GetManager<DialogueRunner>().ModifyHeartsForCurrentNpc(outcome.hearts);
        }
    }

    /// <summary>
    /// Queued as a blackout halfway event by the post-transformation end action. It resets the
    /// room, refreshes serving state and UI anchors, and clears the set-release flag.
    /// </summary>
    public void EndTournamentHalfwayEvents()
    {
        ManagerUtility.GetManager<RoomStateManager>().ResetRoomForDay();
        ManagerUtility.GetManager<GiuseppeHumanManager>().CheckIfGiuseppeServing();
        ManagerUtility.GetManager<UIStateManager>().ToggleUiAnchors(true);
        ManagerUtility.GetManager<SetReleaseManagers>().setReleaseOcurring = false;
    }

    /// <summary>
    /// Only takes effect in the Dev environment, where it forces potentialEvents[forceEventIndex].
    /// </summary>
    public bool debugDialogue;
    public int forceEventIndex;
}
