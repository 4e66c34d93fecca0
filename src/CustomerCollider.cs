/*
 * Makes a customer clickable and turns a selection into either a finished checkout or a dialogue,
 * depending on the waypoint goal given in SetUpCollider. SetUpCollider must run first, because it
 * stores the manager, customer and goal that HandleSelection reads, and it shows the matching
 * icon. For talking customers, dynamic NPCs get a primary and a secondary event assigned before
 * the dialogue starts. A highlight ring shows on focus only when a controller is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomerCollider : WorldCollider {
    public GameObject spritePivot;
    public GameObject highlightRing;

    CustomerManager customerManager;

    Types.CustomerInStore customer;
    Types.WaypointGoalType waypointGoalType;

    /// <summary>
    /// Event template indices drawn at random during the early-day window in non-live environments.
    /// </summary>
    List<int> chillEvents = new List<int>() { 0, 1, 2 };
    const int lastDayToChillOutEvents = 3;

    /// <summary>
    /// Object holding the CustomerElements and CustomerDialogue components that this collider
    /// drives.
    /// </summary>
    public GameObject parent;

    public void SetUpCollider(CustomerManager _customerManager, Types.CustomerInStore _customer, Types.WaypointGoalType _waypointGoalType) {
        waypointGoalType = _waypointGoalType;
        customerManager = _customerManager;
        customer = _customer;

        switch (_waypointGoalType) {
            case Types.WaypointGoalType.TakingCardToCheckout:
                // we've handed off the menu, make the '$' show
                parent.GetComponent<CustomerElements>().ToggleDollarSign(true);
                break;
            case Types.WaypointGoalType.TalkToPlayer:
                parent.GetComponent<CustomerElements>().ToggleSpeechBubble(true);
                break;
        }
    }

    public override void HandleSelection() {
        base.HandleSelection();
        // Selection is ignored unless the UI is in the room state. The base handler still runs
        // first.
        if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() != UIStateManager.UIStateType.RoomState) {
            return;
        }

        switch (waypointGoalType) {
            case Types.WaypointGoalType.TakingCardToCheckout:
                // Selection is reported before the customer is marked as served. Then the card,
                // tag and dollar icons shown during checkout are hidden.
                customerManager.CustomerSelected(customer);
                customerManager.CustomerHasBeenServed(customer);

                // let the customer element know we've done our collection so that it can adjust the visuals
                parent.GetComponent<CustomerElements>().ToggleFloatingCard(false);
                parent.GetComponent<CustomerElements>().ToggleFloatingTag(false);
                parent.GetComponent<CustomerElements>().ToggleDollarSign(false);
                break;
            case Types.WaypointGoalType.TalkToPlayer:
                if (customer?.npc?.CustomerType == NPCUtility.CustomerType.DynamicCustomer) {
                    CustomerDialogue customerDialogue = customer.npc.prefab.GetComponent<CustomerDialogue>();

                    // On a first encounter the flavour event is the main dialogue and the dynamic
                    // event is secondary. Afterwards the roles swap.
                    if (customer.npc.FirstEncounter()) {
                        customer.dialogueEvent = customerDialogue.GetNextFlavourEvent(customer.npc);

                        customer.flavourEvent = GetDynamicCustomerEvent(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn, customer.npc, customerDialogue);
                    } else {
                        customer.dialogueEvent = GetDynamicCustomerEvent(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn, customer.npc, customerDialogue);

                        customer.flavourEvent = customerDialogue.GetNextFlavourEvent(customer.npc);
                    }
                }

                parent.GetComponent<CustomerDialogue>().LoadEvent(customer.dialogueEvent);

                // The secondary event is handed to the dialogue runner only when one exists.
                // Otherwise the runner's previous value is left in place.
                if (customer.flavourEvent != null) {
                    ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().SecondaryEvent = customer.flavourEvent;
                }

                // For the named NPC, once decorations are unlocked, the loaded event is replaced
                // by a goal-complete or goal-failed event based on the weekly goal. This does not
                // happen when the event unlocks the bargain bin.
                if (customer?.npc?.name?.Contains("Declan") == true 
                        && ManagerUtility.GetManager<DecorationManager>().GetDecorationsUnlocked() 
                        && customer.dialogueEvent.dialogueEndSpecialEvent != CustomerDialogue.DialogueEndSpecialEvent.UnlockBargainBin) {
                    if (ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal != null && ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal.complete) {
                        parent.GetComponent<CustomerDialogue>().LoadEvent(ManagerUtility.GetManager<CustomerManager>().GetDeclanGoalCompleteEvent(customer.npc));
                    } else {
                        parent.GetComponent<CustomerDialogue>().LoadEvent(ManagerUtility.GetManager<CustomerManager>().GetDeclanGoalFailedEvent(customer.npc));
                    }
                }

                // The speech bubble is hidden only after the dialogue has been started.
                parent.GetComponent<CustomerDialogue>().StartDialogue();
                parent.GetComponent<CustomerElements>().ToggleSpeechBubble(false);
                break;
        }
    }

    CustomerDialogue.DialogueEventTemplate GetDynamicCustomerEvent(int currentTurn, NPCUtility.NPC npc, CustomerDialogue customerDialogue) {
        CustomerDialogue.DialogueEventTemplate customerEvent = null;

        // Outside the live environment, on turns 0 through 3, one of templates 0, 1 or 2 is chosen
        // at random. Later turns, and every turn in live, use the tracked selection.
        if (KkUtilities.EnvironmentUtility.environment != KkUtilities.EnvironmentUtility.Environment.Live && currentTurn <= lastDayToChillOutEvents) {
            int random = RandomUtility.SelectRandomElementFromList(chillEvents);

            customerEvent = customerDialogue.GetCustomerEventTemplate(random);
        } else {
            // Once as many indices have been chosen as there are potential events, the tracking
            // list is reset. For example, with five events and five used, selection starts over
            // from an empty list.
            if (customerManager.ChosenDialogueIndexes.Count >= customerDialogue.potentialEvents.Count) {
                customerManager.ChosenDialogueIndexes = new List<int>();
            }

            customerEvent = customerDialogue.GetCustomerEventTemplate(customerManager.ChosenDialogueIndexes, npc);
        }

        return customerEvent;
    }

    public override void HandleFocusStart() {
        // The ring is only toggled while a controller is active. Other input leaves it as it is.
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive) {
            highlightRing.SetActive(true);
        }
    }

    public override void HandleFocusEnd() {
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive) {
            highlightRing.SetActive(false);
        }
    }
}
