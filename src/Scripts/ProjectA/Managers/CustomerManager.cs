/*
 * Runs the shop's customers. It builds a path table over the store waypoints and spawns customers
 * from per-day visit lists. On each unpaused gameplay frame it moves every customer along
 * according to its routine. A customer walks toward its goal waypoint, and on arrival the goal
 * type picks the next routine: looking at a card on a stand, queuing at the checkout, waiting at a
 * table, or being destroyed at the exit. Every spawn path goes through SetUpNpcInStore, which adds
 * to the customersInStore list that the frame loop, the queue logic and the stand selection all
 * scan. ResetCustomers must run before the visit lists are filled or spawned from, because it
 * creates them.
 */
using UnityEngine;
using System.Collections.Generic;
using static Types;
using System.Linq;
using Yarn.Unity;
using System;

public class CustomerManager : MonoBehaviour
{
    /// <summary>
    /// Holder of the CardsForSaleManager component; its listings, keyed by stand object, decide
    /// where buying customers go and what they can buy.
    /// </summary>
    public GameObject cardsForSaleManager;
    public DialogueUI dialogueUi;

    /// <summary>
    /// List containing all of the waypoints where  customers walk around
    /// </summary>
    public List<Waypoint> storeWaypoints;
    //customers that are currently in the store
    private List<CustomerInStore> customersInStore = new List<CustomerInStore>();
    /// <summary>
    /// Only exposed through the ChosenDialogueIndexes property; nothing in this class reads or
    /// writes it directly.
    /// </summary>
    private List<int> chosenDialogueIndexes = new List<int>();

    /// <summary>
    /// Stays active from Awake on, but its sprite and shadow are only shown while a matching
    /// talking NPC waits at the checkout, and are hidden again whenever a customer is served.
    /// </summary>
    public CustomerElements dogAtCounter;

    /// <summary>
    /// Maps the ratio of asking price to market value onto a buy probability. CheckIfCardSold
    /// compares the result against a random number in [0,1], so values at or above 1 mean a certain
    /// sale.
    /// </summary>
    public AnimationCurve chanceOfBuyingCardRelativeToPrice;

    /// <summary>
    /// Stays null until ResetCustomers or the property setter assigns a list. The SetUp methods
    /// below append to it and CreateNextScriptedNpcInStore reads it in visit-time order.
    /// </summary>
    private List<ScriptedNpcToVisit> scriptedNpcsToVisit;

    /// <summary>
    /// Write-only switch. When false, CreateNextCustomerInStore only spawns if it is called with
    /// forceCustomer set.
    /// </summary>
    public bool SpawnCustomers
    {
        set { canSpawnCustomers = value; }
    }
    private bool canSpawnCustomers = true;

    /// <summary>
    /// Ordered queue of generic buying and talking customers for the day. It is only created in
    /// ResetCustomers, so AddNpcToVisit and CreateNextCustomerInStore need that call first.
    /// </summary>
    private List<CustomerToVisit> customersToVisit;

    private RushHourManager rushHourManager;
    private GameTurnManager gameTurnManager;

    /// <summary>
    /// Index of the next entry in customersToVisit to spawn. It only grows until ResetCustomers
    /// sets it back to zero.
    /// </summary>
    private int lastCustomerIndexAdded = 0;
    /// <summary>
    /// Counts scripted NPCs spawned so far. Each call to CreateNextScriptedNpcInStore takes the
    /// entry at this position in visit-time order.
    /// </summary>
    private int lastScriptedNpcIndexAdded = 0;

    private float shopOpenTime;
    private float shopCloseTime;



    private NPCUtility npcUtility;
    private AudioManager audioManager;
    private AudioSource doorbellSource;
    /// <summary>
    /// Makes the first card considered after this component starts always sell, whatever the price
    /// curve says. ResetCustomers does not set it back.
    /// </summary>
    private bool buyingFirstCard = true;

    public List<int> ChosenDialogueIndexes
    {
        get { return chosenDialogueIndexes; }
        set { chosenDialogueIndexes = value; }
    }

    public List<ScriptedNpcToVisit> ScriptedNpcsToVisit
    {
        get { return scriptedNpcsToVisit; }
        set { scriptedNpcsToVisit = value; }
    }

    /// <summary>
    /// Seconds a customer waits at a table for a card to appear before leaving with a reputation
    /// penalty. Read once from balance data.
    /// </summary>
    private float customerWaitAtTableTime;

    /// <summary>
    /// Managers and balance values are cached here because the frame loop and spawn code use them
    /// without null checks. The waypoint graph must be built before anything asks for paths.
    /// </summary>
    private void Awake()
    {
        rushHourManager = ManagerUtility.GetManager<RushHourManager>();
        gameTurnManager = ManagerUtility.GetManager<GameTurnManager>();
        shopOpenTime = gameTurnManager.GetShopOpenHour();
        shopCloseTime = gameTurnManager.GetShopCloseHour();

        npcUtility = ManagerUtility.GetManager<NPCUtility>();
        audioManager = ManagerUtility.GetManager<AudioManager>();

        customerWaitAtTableTime = BalanceUtility.GetFloatValue("customerWaitAtTableTime");

        // The dog object stays enabled while its visuals start hidden. Only the sprite and shadow
        // children are toggled later.
        dogAtCounter.gameObject.SetActive(true);
        dogAtCounter.sprite.SetActive(false);
        dogAtCounter.shadow.SetActive(false);

        SetUpWaypoints();

        // The doorbell sound plays from its own AudioSource on the DoorBell waypoint, so the store
        // needs one waypoint of that category or this line throws.
        doorbellSource = storeWaypoints.Find(w => w.category == WaypointCategory.DoorBell).transform.gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// True when any customer has the inQueue flag. That flag is also set for customers standing at
    /// queue points, not only the one at the checkout itself.
    /// </summary>
    public bool CustomerAtCounter()
    {
        return customersInStore.Any(c => c.inQueue);
    }

    /// <summary>
    /// Serves the customer waiting at the checkout as if the player had clicked them, by calling
    /// HandleSelection on the first collider of their model. With no such customer it does nothing.
    /// </summary>
    public void ServeCustomerAtCounter()
    {
        CustomerInStore customer = customersInStore.FirstOrDefault(c => c.Routine == CustomerRoutine.WaitingToBeServed && c.currentWaypoint.category == WaypointCategory.Checkout);
        if (customer == null) return;

        CustomerCollider customerCollider = customer.Model.GetComponent<CustomerElements>().colliders[0].GetComponent<CustomerCollider>();

        customerCollider.HandleSelection();
    }

    /// <summary>
    /// Linear scan over all customers, comparing the card inside each carried listing with Equals.
    /// Customers carrying nothing are skipped.
    /// </summary>
    public bool CustomerCarryingCard(PhysicalCard card)
    {
        foreach (CustomerInStore customer in customersInStore)
        {
            if (customer.carryingCard != null && customer.carryingCard.card != null && customer.carryingCard.card.Equals(card))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Creates a set of paths for each waypoint so that the pathfinding code can run
    /// </summary>
    void SetUpWaypoints()
    {
        // Filled and pruned below but never read afterwards.
        List<Waypoint> linkedWaypoints = new List<Waypoint>();


        //Goes through the waypoints to fill out the adjacent waypoints list.
        foreach (Waypoint currentWaypoint in storeWaypoints)
        {
            linkedWaypoints.Add(currentWaypoint);
            // The adjacency list is rebuilt from the inspector transforms each time. Each adjacent
            // transform must belong to a waypoint in storeWaypoints, or First throws.
            currentWaypoint.adjacentWaypoints = new List<Waypoint>();

            //gets waypoint objects from the adjacent locations
            foreach (Transform adjacentTransform in currentWaypoint.adjacentTransforms)
            {
                currentWaypoint.adjacentWaypoints.Add(storeWaypoints.First(s => s.transform == adjacentTransform));
            }

            //Creates a route to itself
            currentWaypoint.Paths = new List<WaypointPath>() { new WaypointPath(currentWaypoint) };
        }

        //Once all the adjcent waypoints are set, and theres a path to itself, go through again to loop through each path, and fill them with the next waypoint
        foreach (Waypoint currentWaypoint in storeWaypoints)
        {
            // Breadth-first expansion. Paths keeps growing while the for loop runs, and since
            // Count is checked again on every pass, newly added paths get extended in the same
            // sweep. A waypoint enters seenWaypoints once, so each waypoint gets exactly one path,
            // the first found. For a chain A-B-C, A ends up with [A], [A,B], [A,B,C]. The while
            // loop only ends once every waypoint has been reached, so every waypoint must be
            // connected to the others through adjacentTransforms.
            List<Waypoint> seenWaypoints = new List<Waypoint>() { currentWaypoint };
            //continues until all waypoints are seen on the current path
            while (seenWaypoints.Count != storeWaypoints.Count)
            {
                for (int i = 0; i < currentWaypoint.Paths.Count; i++)
                {
                    WaypointPath path = currentWaypoint.Paths[i];
                    var newWaypoints = path.steps.Last().adjacentWaypoints.Where(w => !seenWaypoints.Contains(w));
                    foreach (Waypoint newWaypoint in newWaypoints)
                    {
                        //Create a new Path from the current path, add one of it's adjacent waypoints to that new path
                        WaypointPath newPath = new WaypointPath { steps = new List<Waypoint>(path.steps) };

                        newPath.steps.Add(newWaypoint);
                        currentWaypoint.Paths.Add(newPath);
                        seenWaypoints.Add(newWaypoint);
                        linkedWaypoints.Remove(newWaypoint);
                    }
                }
            }
        }
    }

    private void Update()
    {
        // When game time is paused, no customer moves and no routine timer is checked in this
        // class.
        if (!gameTurnManager.GetPausedTime())
            UpdateCustomersInStore();
    }

    public List<CustomerInStore> GetCustomersInStore()
    {
        return customersInStore;
    }

    /// <summary>
    /// Sends every customer toward the exit through the same path as a served customer. That also
    /// hides the dog and shifts goals at queue points.
    /// </summary>
    public void DismissCustomers()
    {
        foreach (CustomerInStore customer in customersInStore)
        {
            CustomerHasBeenServed(customer);
        }
    }

    /// <summary>
    /// Occurs when a card is added for sale
    /// </summary>
    public void CardAddedForSale()
    {
        // Only one customer is redirected per new card: the first one found waiting at a table.
        // The others keep waiting until a later card or their timer.
        if (customersInStore == null || customersInStore.Count == 0)
            return;

        foreach (CustomerInStore customer in customersInStore)
        {
            if (customer.Routine == CustomerRoutine.WaitingAtTable)
            {
                TryToSendCustomerToCardStand(customer);
                return;
            }
        }
    }
    /// <summary>
    /// If a customer gets to a check, decides if they buy their card or not, if not they just walk back out.
    /// </summary>
    void UpdateCustomersInStore()
    {
        if (customersInStore == null || customersInStore.Count == 0) return;

        // Customers freeze in place in any game state other than Gameplay.
        if (GameStateManager.gameState != GameStateManager.GameState.Gameplay)
            return;

        // Indices of customers who reached the exit this frame. Removal is deferred so the loop's
        // indices stay valid while it runs.
        List<int> customersToRemove = new List<int>();
        for (int i = 0; i < customersInStore.Count; i++)
        {
            CustomerInStore currentCustomer = customersInStore[i];

            switch (currentCustomer.Routine)
            {
                case CustomerRoutine.Walking:

                    // Rush hour multiplies walking speed by 1.4, so a base speed of 2 becomes 2.8
                    // units per second.
                    float speed = currentCustomer.npc.GetCurrentSpeed();

                    if (rushHourManager.RushHourEffectsActive)
                        speed *= 1.4f;

                    HandleCustomerWalking(speed, customersToRemove, i, currentCustomer);
                    break;

                case CustomerRoutine.ThinkingAboutBuying:

                    // The wait here is the 3-second timer set when the customer reached the stand.
                    if (!currentCustomer.CheckIfRoutineTimerFinished()) break;

                    // The stand is looked up through the customer's current waypoint, which is the
                    // stand's waypoint because they arrived there with a BuyingCard goal.
                    int indexOfWaypoint = storeWaypoints.IndexOf(currentCustomer.currentWaypoint);
                    var displayPosition = storeWaypoints[indexOfWaypoint].cardDisplay;

                    var listingsWithStands = cardsForSaleManager.GetComponent<CardsForSaleManager>().GetListingsWithStands();
                    CardStoreListing listing = null;
                    bool buyingCard = false;

                    if (listingsWithStands != null)
                        listing = listingsWithStands[displayPosition];

                    // A listing removed while the customer stood thinking leaves listing null, and
                    // that case is counted as an unserved customer below.
                    if (listing != null)
                        buyingCard = CheckIfCardSold(listing);

                    if (buyingCard)
                    {
                        // The card leaves inventory and sale listings now (HandleSoldCard runs
                        // inside CheckIfCardSold). It is only sold once the player selects the
                        // customer at the checkout in CustomerSelected.
                        currentCustomer.carryingCard = listing;

                        var inventoryManager = ManagerUtility.GetManager<InventoryManager>();
                        inventoryManager.RemoveCardFromInventory(currentCustomer.carryingCard.card, false);

                        // The goal is set to the checkout, but CheckIfNeedingToQueue reassigns it
                        // at every waypoint reached, so the customer may end up at a queue point
                        // instead.
                        UpdateCustomerWaypoint(currentCustomer, storeWaypoints.Find(w => w.category == WaypointCategory.Checkout), WaypointGoalType.TakingCardToCheckout);
                        CustomerElements elements = currentCustomer.Model.GetComponent<CustomerElements>();
                        elements.ToggleFloatingCard(true);
                        elements.SetFloatingCard(currentCustomer.carryingCard.card);

                        if (currentCustomer.carryingCard.GetTag() != null)
                        {
                            elements.ToggleFloatingTag(true);
                            elements.SetFloatingTag(currentCustomer.carryingCard.GetTag());
                        }
                    }
                    else
                    {
                        // With no card on the stand the shop loses reputation and counts an
                        // unserved customer. With a card the customer found too pricey, they only
                        // show a speech bubble; both cases then leave.
                        if (listing == null)
                        {
                            var reputationManager = ManagerUtility.GetManager<ReputationManager>();
                            reputationManager.SubtractReputation(BalanceUtility.GetIntegerValue("LostRepFromUnservedCustomer"), true);
                            ManagerUtility.GetManager<RankingManager>().AddToRank(RankingManager.RankingMeasureType.CustomersUnserved, 1M);
                        }
                        else
                        {
                            currentCustomer.Model.GetComponent<CustomerElements>().TooExpensiveSpeechBubble();
                        }

                        UpdateCustomerWaypoint(currentCustomer, storeWaypoints.Find(w => w.category == WaypointCategory.EntryExit), WaypointGoalType.LeavingStore);
                    }

                    currentCustomer.Routine = CustomerRoutine.Walking;
                    currentCustomer.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(currentCustomer, false);
                    break;

                case CustomerRoutine.WaitingAtTable:
                    // Inside the switch, continue and break both go on to the next customer. The
                    // table wait set on arrival has run out here with no card becoming free.
                    if (!currentCustomer.CheckIfRoutineTimerFinished()) continue;

                    SendCustomerOutOfStore(currentCustomer);

                    var repManager = ManagerUtility.GetManager<ReputationManager>();
                    repManager.SubtractReputation(BalanceUtility.GetIntegerValue("LostRepFromUnservedCustomer"), true);
                    ManagerUtility.GetManager<RankingManager>().AddToRank(RankingManager.RankingMeasureType.CustomersUnserved, 1M);


                    break;

                // Party walkers idle at a spot for a random 5 to 10 seconds, then pick a new
                // set-release spot, which may be the one they are on.
                case CustomerRoutine.SetReleaseWaiting:
                    if (!currentCustomer.CheckIfRoutineTimerFinished()) continue;
                    var walkPositions = storeWaypoints.FindAll(w => w.suitableForSetRelease);
                    Waypoint randomWaypoint = RandomUtility.SelectRandomElementFromList(walkPositions);
                    currentCustomer.Routine = CustomerRoutine.Walking;
                    UpdateCustomerWaypoint(currentCustomer, randomWaypoint, WaypointGoalType.SetReleaseWalkaround);
                    currentCustomer.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(currentCustomer, false);

                    // Shows the set-release message on about half of the moves.
                    if (RandomUtility.Range(0f, 1f) > 0.5f)
                    {
                        currentCustomer.Model.GetComponent<CustomerElements>().DisplayCurrentSetReleaseMessage();
                    }


                    break;
            }
        }


        // Indices were added in ascending order of i, so walking backwards removes the highest
        // first and the lower indices stay valid. Each time the store becomes empty,
        // GameTurnManager gets to check whether the shop should close.
        for (int i = customersToRemove.Count - 1; i > -1; i--)
        {
            customersInStore.RemoveAt(customersToRemove[i]);

            if (customersInStore.Count == 0)
            {
                ManagerUtility.GetManager<GameTurnManager>().CheckIfNeedingToCloseShop();
            }
        }

    }

    /// <summary>
    /// Shared exit path for customers who give up, decline, or lose their stand. It sets Walking
    /// first, then updates the goal and animation.
    /// </summary>
    void SendCustomerOutOfStore(CustomerInStore customer)
    {
        customer.Routine = CustomerRoutine.Walking;
        UpdateCustomerWaypoint(customer, storeWaypoints.Find(w => w.category == WaypointCategory.EntryExit), WaypointGoalType.LeavingStore);
        customer.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(customer, false);
    }

    /// <summary>
    /// Determines whether or not a card should be sold and follows the appropriate steps if it is sold.
    /// </summary>
    /// <param name="listing">The listing the customer is considering</param>
    /// <returns>Returns if the card was sold</returns>
    bool CheckIfCardSold(CardStoreListing listing)
    {
        // The market reference is not this card's own price but the median-priced card of the same
        // rarity, priced with this listing's condition and shine. Example: asking 15 against a
        // reference of 10 gives a price index of 1.5, and the curve is evaluated at 1.5.
        float cardPrice = (float)listing.price;
        var card = CardLibraryManager.GetMedianCardByPrice(listing.card.card.rarity);
        float cardMarketValue = (float)CardPriceManager.GetCardPrice(card.id,
            listing.card.condition, listing.card.shiny);

        float priceIndex = cardPrice / cardMarketValue;

        float chanceOfBuying = chanceOfBuyingCardRelativeToPrice.Evaluate(priceIndex);

        Tag tag = listing.GetTag();

        if(tag != null && tag.effect == TagEffect.AlwaysBuy)
        {
            // float.MaxValue is always above the random roll in [0,1], so an AlwaysBuy tag
            // guarantees the sale.
            chanceOfBuying = float.MaxValue;
        }

        float randomFloat = RandomUtility.Range(0f, 1f);

        // The first card considered sells regardless of the roll, and the flag is then cleared for
        // the rest of this component's life.
        if (buyingFirstCard || chanceOfBuying > randomFloat)
        {
            HandleSoldCard(listing);
            buyingFirstCard = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the card off its stand as soon as the customer decides to buy, so no one else targets
    /// it.
    /// </summary>
    void HandleSoldCard(CardStoreListing listing)
    {
        cardsForSaleManager.GetComponent<CardsForSaleManager>().RemoveCardFromSale(listing.card, false);
    }

    /// <summary>
    /// Resumes customer movement and updates their waypoint to the exit point. Do not trigger more than once per customer!
    /// </summary>
    /// <param name="customer">The customer to have their goal updated and resume routine</param>
    public void CustomerHasBeenServed(CustomerInStore customer)
    {
        // Called once per customer, since it also moves everyone at queue points forward a step.
        // Calling it twice for one customer would shift the queue twice.
        customer.Routine = CustomerRoutine.Walking;
        customer.inQueue = false;

        customer.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(customer, false);

        customer.Model.GetComponent<CustomerElements>().DisableCollider();

        UpdateCustomerWaypoint(customer, storeWaypoints.Find(s => s.category == WaypointCategory.EntryExit), WaypointGoalType.LeavingStore);

        dogAtCounter.sprite.SetActive(false);
        dogAtCounter.shadow.SetActive(false);

        //update the other customers in the queue to go to each spot 1 place forward - 2 goes to 1, 3 goes to 2 etc...
        var nextWaypointInQueue = storeWaypoints.Find(w => w.category == WaypointCategory.Checkout);
        foreach (var toMove in customersInStore)
        {
            var currentGoal = toMove.GetGoal();
            if (currentGoal.GoalPosition.category == WaypointCategory.QueuePoint)
            {
                Waypoint newGoal = null;
                //update the one previously at the check
                if (currentGoal.GoalPosition.queueOrder == 1)
                {
                    newGoal = nextWaypointInQueue;
                }
                else
                {
                    newGoal = GetQueuePointByOrder(currentGoal.GoalPosition.queueOrder - 1);
                }

                //update the goal for everyone in the queue, except the one who just left
                toMove.Routine = CustomerRoutine.Walking;
                UpdateCustomerWaypoint(toMove, newGoal, toMove.GetGoal().goalType);
            }

        }
    }

    /// <summary>
    /// Returns null when no queue point has that order number.
    /// </summary>
    Waypoint GetQueuePointByOrder(int queuePointNumber)
    {
        return storeWaypoints.Find(s => s.category == WaypointCategory.QueuePoint && s.queueOrder == queuePointNumber);
    }

    /// <summary>
    /// Every goal change goes through here, so the sprite direction and animation are updated to
    /// match the new goal at once.
    /// </summary>
    void UpdateCustomerWaypoint(CustomerInStore customerInStore, Waypoint waypoint, WaypointGoalType goalType)
    {
        customerInStore.SetGoal(waypoint, goalType);

        customerInStore.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(customerInStore, false);
    }

    /// <summary>
    /// Only sells when the customer is waiting to be served. The sale uses the listing they picked
    /// up in the ThinkingAboutBuying step.
    /// </summary>
    public void CustomerSelected(CustomerInStore customer)
    {
        if (customer.Routine == CustomerRoutine.WaitingToBeServed)
        {
            var inventoryManager = ManagerUtility.GetManager<InventoryManager>();
            inventoryManager.SellCard(customer.carryingCard);
        }
    }

    void HandleCustomerWalking(float customerMovementSpeed, List<int> customersToRemove, int i, CustomerInStore customer)
    {
        try
        {
            // MoveTowards never overshoots, and arrival counts within 0.1 units, so a customer
            // snaps onto the waypoint logic without having to land exactly on it.
            Vector3 newPos = Vector3.MoveTowards(customer.Model.transform.position, customer.nextWaypoint.transform.position, customerMovementSpeed * Time.deltaTime);
            customer.Model.transform.position = newPos;

            if (Vector3.Distance(customer.Model.transform.position, customer.nextWaypoint.transform.position) < 0.1f)
            {
                CustomerAtNextWaypoint(customersToRemove, i, customer);
            }
        }
        catch (Exception)
        {
            Debug.Log("S");
        }
    }

    /// <summary>
    /// The order matters: the current waypoint is updated first, then the bell and queue checks,
    /// because the queue check may change the goal just before the goal-arrival test. Only after
    /// that is the next step on the new goal's path chosen.
    /// </summary>
    void CustomerAtNextWaypoint(List<int> customersToRemove, int i, CustomerInStore customer)
    {
        customer.currentWaypoint = customer.nextWaypoint;

        CheckIfNeedingToPlayBell(customer);
        CheckIfNeedingToQueue(customer);

        bool removeCustomer = CheckIfArrivedAtWaypointIsGoal(customer, customersToRemove);

        customer.DetermineNextWaypoint();


        // removeCustomer is true when the customer stopped at their goal this step. It is false
        // when they were redirected to a new goal on arrival.
        customer.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(customer, removeCustomer);
    }

    void CheckIfNeedingToPlayBell(CustomerInStore customer)
    {
        // The bell plays only on entry. Customers passing the doorbell while leaving stay silent.
        if (customer.currentWaypoint.category == WaypointCategory.DoorBell && customer.GetGoal().goalType != WaypointGoalType.LeavingStore)
        {
            audioManager.PlaySound("CustomerEnter", doorbellSource);
            if (customer.generatedByReputation)
            {
                // Customers created from the reputation bonus show an indicator and play a sound
                // as they come in.
                customer.Model.GetComponent<CustomerElements>().reputationIndicator.SetActive(true);
                ManagerUtility.GetManager<ReputationManager>().PlayReputationIndicatorSfx();
            }
        }

    }

    bool CheckIfArrivedAtWaypointIsGoal(CustomerInStore customer, List<int> customersToRemove)
    {
        bool removeCustomer = false;

        var goalWaypoint = customer.GetGoal();

        // Arrival only counts at the exact goal waypoint object. Intermediate waypoints fall
        // through with false.
        if (goalWaypoint != null && goalWaypoint.GoalPosition == customer.currentWaypoint)
        {
            removeCustomer = true;
            switch (goalWaypoint.goalType)
            {
                case WaypointGoalType.BuyingCard:
                    int indexOfWaypoint = storeWaypoints.IndexOf(customer.currentWaypoint);
                    var displayPosition = storeWaypoints[indexOfWaypoint].cardDisplay;

                    //if something is removed before the customer arrives at the card stand, don't do anything

                    var listingsWithStands = cardsForSaleManager.GetComponent<CardsForSaleManager>().GetListingsWithStands();

                    // The stand may have been emptied or removed while the customer walked over.
                    // In that case they just leave, with no penalty, and keep walking.
                    if (listingsWithStands == null || displayPosition == null || !listingsWithStands.TryGetValue(displayPosition, out CardStoreListing cardSalesListing))
                    {
                        SendCustomerOutOfStore(customer);
                        removeCustomer = false;
                    }
                    else
                    {
                        customer.Routine = CustomerRoutine.ThinkingAboutBuying;
                        customer.Model.GetComponent<CustomerAnimation>().SetAnimation(CustomerAnimation.AnimationType.IdleForward);
                        // Three seconds of idling before the buy decision in the frame loop.
                        customer.SetNewRoutineTimer(3);
                    }

                    break;

                case WaypointGoalType.TakingCardToCheckout:

                    CheckIfNeedToPlayBellSound();

                    if (customer.currentWaypoint.category == WaypointCategory.Checkout)
                    {
                        customer.Routine = CustomerRoutine.WaitingToBeServed;
                        // float.MaxValue keeps the routine timer from ever running out, so only
                        // the player's action (CustomerSelected or CustomerHasBeenServed) ends the
                        // wait.
                        customer.SetNewRoutineTimer(float.MaxValue);
                        // Only the customer at the checkout itself becomes clickable. Customers at
                        // queue points wait without a collider until they move up.
                        customer.Model.GetComponent<CustomerElements>().EnableCollider(this, customer, WaypointGoalType.TakingCardToCheckout);
                        customer.Model.GetComponent<CustomerElements>().cardScaleUpAnim?.StartForwardAnimation();
                    }
                    else
                    {
                        customer.Routine = CustomerRoutine.WaitingToBeServed;
                        customer.SetNewRoutineTimer(float.MaxValue);
                    }

                    customer.inQueue = true;
                    break;

                case WaypointGoalType.TalkToPlayer:

                    CheckIfNeedToPlayBellSound();

                    if (customer.currentWaypoint.category == WaypointCategory.Checkout)
                    {
                        // This name check turns on the dog visuals beside that talking NPC at the
                        // counter.
                        if (customer.npc.name.Contains("Piccolo"))
                        {
                            dogAtCounter.sprite.SetActive(true);
                            dogAtCounter.shadow.SetActive(true);
                        }

                        customer.Routine = CustomerRoutine.WaitingToBeServed;
                        customer.SetNewRoutineTimer(float.MaxValue);
                        customer.Model.GetComponent<CustomerElements>().EnableCollider(this, customer, WaypointGoalType.TalkToPlayer);

                        customer.Model.GetComponent<CustomerDialogue>().SetUpCharacterForDialogue(customer, dialogueUi);
                    }
                    else
                    {
                        customer.Routine = CustomerRoutine.WaitingToBeServed;
                        customer.SetNewRoutineTimer(float.MaxValue);
                    }

                    customer.inQueue = true;
                    break;

                case WaypointGoalType.WaitingAtTable:

                    // set a new goal, to now buy the card
                    if (TryToSendCustomerToCardStand(customer))
                    {
                        customer.Routine = CustomerRoutine.Walking;
                        removeCustomer = false;
                    }
                    else
                    {
                        customer.Routine = CustomerRoutine.WaitingAtTable;
                        customer.SetNewRoutineTimer(customerWaitAtTableTime);

                    }
                    break;

                case WaypointGoalType.LeavingStore:

                    Destroy(customer.Model);
                    // The model is destroyed now. The list entry is only removed after the frame
                    // loop finishes, using this index.
                    customersToRemove.Add(customersInStore.IndexOf(customer));
                    break;
                case WaypointGoalType.SetReleaseWalkaround:
                    customer.Routine = CustomerRoutine.SetReleaseWaiting;
                    customer.SetNewRoutineTimer(RandomUtility.Range(5f, 10f));
                    break;
                default:
                    // Any goal type without a case here stops the update with an exception.
                    throw new System.Exception("Unhandled behaviour for " + goalWaypoint.goalType);

            }

        }

        return removeCustomer;
    }


    void CheckIfNeedToPlayBellSound()
    {

        // Suppressed while the card binder screen is open.
        if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() != UIStateManager.UIStateType.CardBinderState)
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CounterBell");
    }

    void CheckIfNeedingToQueue(CustomerInStore customer)
    {
        //First queue point is the checkout itself, but it counts as the first in the queue
        if (customer.GetGoal() == null || (customer.GetGoal().goalType != WaypointGoalType.TakingCardToCheckout && customer.GetGoal().goalType != WaypointGoalType.TalkToPlayer)) return;

        var queuePoints = storeWaypoints.FindAll(w => w.category == WaypointCategory.QueuePoint).OrderBy(c => c.queueOrder).ToList();
        var checkout = storeWaypoints.Find(w => w.category == WaypointCategory.Checkout);

        // Slots are added with the checkout first, then the queue points by ascending queueOrder.
        // The scan below relies on enumerating in that order, so the first free slot is the one
        // closest to the counter.
        Dictionary<Waypoint, bool> queuePointTakenMap = new Dictionary<Waypoint, bool>();

        queuePointTakenMap.Add(checkout, false);

        foreach (Waypoint queuePoint in queuePoints)
        {
            queuePointTakenMap.Add(queuePoint, false);
        }

        foreach (CustomerInStore customerInStore in customersInStore)
        {
            // Every other queued customer marks their goal slot as taken. The customer being
            // placed is excluded, so the slot they already hold counts as free.
            if (customerInStore != customer && customerInStore.inQueue)
            {
                queuePointTakenMap[customerInStore.GetGoal().GoalPosition] = true;
            }
        }

        Waypoint emptyCheckPosition = null;

        foreach (var IndividualQueuePointTaken in queuePointTakenMap)
        {
            if (!IndividualQueuePointTaken.Value)
            {
                emptyCheckPosition = IndividualQueuePointTaken.Key;
                break;
            }
        }

        if (emptyCheckPosition == null)
        {
            // When every slot is taken, the customer stops at their current waypoint and this
            // check runs again after a random 0.5 to 3 seconds.
            TimerUtility.AddTimer(new TimerUtility.Timer(RandomUtility.Range(.5f, 3f), () => { CheckIfNeedingToQueue(customer); }, false));
            customer.SetGoal(customer.currentWaypoint, customer.GetGoal().goalType);
        }
        else
        {
            customer.SetGoal(emptyCheckPosition, customer.GetGoal().goalType);
        }

    }

    public void CreateNextCustomerInStore(bool forceCustomer)
    {
        // forceCustomer bypasses the SpawnCustomers switch. Customers are taken in list order, so
        // ShuffleCustomersForDay changes who arrives first.
        if (canSpawnCustomers || forceCustomer)
        {
            if (lastCustomerIndexAdded < customersToVisit.Count)
            {
                CustomerToVisit customerToVisit = customersToVisit[lastCustomerIndexAdded];
                lastCustomerIndexAdded++;


                SetUpNpcInStore(customerToVisit.npc, customerToVisit.behaviour, storeWaypoints.Find(w => w.category == WaypointCategory.EntryExit), customerToVisit.dialogueEvent, customerToVisit.flavourEvent, customerToVisit.generatedByReputation);
            }
            else
            {
                Debug.LogError("Can't create next customer");
            }
        }

    }

    public void CreateNextScriptedNpcInStore()
    {
        // Sorting by visit time on every call and indexing with the counter means the nth call
        // spawns the nth earliest scripted visit. More calls than entries make ElementAt throw.
        ScriptedNpcToVisit scriptedNpc = ScriptedNpcsToVisit.OrderBy(s => s.timeVisiting).ElementAt(lastScriptedNpcIndexAdded);
        lastScriptedNpcIndexAdded++;

        SetUpNpcInStore(scriptedNpc.npc, scriptedNpc.behaviour, storeWaypoints.Find(w => w.category == WaypointCategory.EntryExit), scriptedNpc.dialogueEvent, scriptedNpc.flavourEvent);
        // Adds an AudioSource to the entry/exit waypoint the first time a scripted NPC spawns, if
        // it has none.
        if (storeWaypoints.Find(w => w.category == WaypointCategory.EntryExit).transform.gameObject.GetComponent<AudioSource>() == null)
            storeWaypoints.Find(w => w.category == WaypointCategory.EntryExit).transform.gameObject.AddComponent<AudioSource>();

    }

    public void CreateNamedCharacterInStore(string customerName, Transform spawnAt)
    {
        NPCUtility npcUtility = ManagerUtility.GetManager<NPCUtility>();
        var npc = npcUtility.GetScheduledNPCFromName(customerName);
        // The named character starts at the waypoint whose transform is spawnAt, then heads
        // straight out. LeaveStore never returns null, so the chained Model access is valid.
        SetUpNpcInStore(npc, CustomerBehaviour.LeaveStore, storeWaypoints.Find(s => s.transform == spawnAt)).Model.GetComponent<CustomerAnimation>().NextFrame();


    }
    /// <summary>
    /// Party guests start at the given waypoint and wander between set-release spots.
    /// </summary>
    public CustomerInStore CreateWalkingNpcInStoreForParty(NPCUtility.NPC toSpawn, Waypoint waypoint)
    {
        return SetUpNpcInStore(toSpawn, CustomerBehaviour.WalkAroundAtSetRelease, waypoint);
    }

    /// <summary>
    /// Single spawn path for every NPC: it builds the model at the spawn waypoint, starts it
    /// walking with its collider off, picks a first goal from the behaviour and registers the
    /// customer. For BuyCard with no free stand or table it destroys the model and returns null
    /// without registering anything.
    /// </summary>
    CustomerInStore SetUpNpcInStore(NPCUtility.NPC npc, CustomerBehaviour behaviour, Waypoint toSpawn, CustomerDialogue.DialogueEventTemplate dialogueEvent = null, CustomerDialogue.DialogueEventTemplate flavourEvent = null, bool generatedByReputation = false)
    {

        CustomerInStore newCustomer = new CustomerInStore();
        newCustomer.npc = npc;
        newCustomer.generatedByReputation = generatedByReputation;
        newCustomer.dialogueEvent = dialogueEvent;
        newCustomer.flavourEvent = flavourEvent;

        var npcModel = CreateNewNPC(npc, toSpawn.transform.position, CustomerAnimation.AnimationType.WalkingForward);
        newCustomer.Model = npcModel;
        newCustomer.Model.GetComponent<CustomerElements>().DisableCollider();
        newCustomer.Routine = CustomerRoutine.Walking;
        newCustomer.currentWaypoint = toSpawn;

        switch (behaviour)
        {
            case CustomerBehaviour.TalkToPlayer:
                UpdateCustomerWaypoint(newCustomer, storeWaypoints.Find(s => s.category == WaypointCategory.Checkout), WaypointGoalType.TalkToPlayer);
                break;


            case CustomerBehaviour.BuyCard:
                TryToSendCustomerToCardStand(newCustomer);

                if (newCustomer.GetGoal() == null)
                {
                    //see if the customer can grab a free table to wait at
                    //if no tables are empty, leave

                    var tables = storeWaypoints.Where(s => s.category == WaypointCategory.TableWaiting).ToList();

                    // Walks the tables backwards so RemoveAt keeps the remaining indices valid. A
                    // table is dropped if any customer in the store has it as their goal.
                    for (int i = tables.Count - 1; i > -1; i--)
                    {
                        foreach (var customerWaiting in customersInStore)
                        {
                            if (customerWaiting.GetGoal().GoalPosition == tables[i])
                            {
                                tables.RemoveAt(i);
                                break;
                            }

                        }
                    }

                    if (tables.Count == 0)
                    {
                        Destroy(newCustomer.Model);
                        return null;
                    }
                    else
                    {
                        var table = RandomUtility.SelectRandomElementFromList(tables);
                        UpdateCustomerWaypoint(newCustomer, table, WaypointGoalType.WaitingAtTable);
                    }


                }
                break;

            case CustomerBehaviour.LeaveStore:
                SendCustomerOutOfStore(newCustomer);
                break;

            case CustomerBehaviour.WalkAroundAtSetRelease:
                // The spawn waypoint is excluded so the guest's first walk goes somewhere else.
                var walkPositions = storeWaypoints.FindAll(w => w.suitableForSetRelease && w != toSpawn);
                Waypoint randomWaypoint = RandomUtility.SelectRandomElementFromList(walkPositions);
                UpdateCustomerWaypoint(newCustomer, randomWaypoint, WaypointGoalType.SetReleaseWalkaround);
                break;
        }


        newCustomer.Model.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(newCustomer, false);
        // The customer is registered last, so the table and stand scans above never see the
        // newcomer.
        customersInStore.Add(newCustomer);

        return newCustomer;
    }

    public GameObject CreateNewNPC(NPCUtility.NPC npc, Vector3 spawnPoint, CustomerAnimation.AnimationType startingAnimation)
    {
        // Custom animation states and the speed modifier are only applied when the NPC defines
        // some. Otherwise the prefab's own animation setup is used.
        var newNpc = Instantiate(npc.prefab);

        if (npc.AnimationStates != null && npc.AnimationStates.Count() > 0)
        {
            List<CustomerAnimation.AnimationState> animationStates = npc.AnimationStates;

            newNpc.GetComponent<CustomerAnimation>().SetAnimationStates(new NPCUtility.AnimationStateParent
            {
                animationStates = animationStates,
                footstepSound = npc.footstepSound
            }, npc.currentSpeedModifier);
        }

        // An empty footstep sound name leaves the prefab's default in place.
        if (npc.footstepSound != null && npc.footstepSound != "")
        {
            newNpc.GetComponent<CustomerAnimation>().FootstepSound = npc.footstepSound;
        }

        newNpc.transform.position = spawnPoint;

        newNpc.GetComponent<CustomerAnimation>().StartAnimation(startingAnimation);

        return newNpc;
    }

    bool TryToSendCustomerToCardStand(CustomerInStore customer)
    {
        // Builds candidate stands, removes those already targeted by another customer, then picks
        // by tag priority: a CustomerCreator card first, then a CustomerAttractor card, otherwise
        // a random stand. Returns false, leaving the customer's goal unchanged, when no stand
        // qualifies.
        var cardsForSale = cardsForSaleManager.GetComponent<CardsForSaleManager>().GetListingsWithStands();
        if (cardsForSale.Count != 0)
        {
            List<GameObject> emptyPositions = new List<GameObject>();

            foreach (var stand in cardsForSale)
            {
                // Despite the list's name, it collects stands that currently hold a listing.
                if (cardsForSale[stand.Key] != null)
                {
                    emptyPositions.Add(stand.Key);
                }
            }

            if (emptyPositions.Count != 0)
            {
                //see if an empty card stand is being used by another customer - probalby a better way of doing this, performancewise
                //can do this elsewhere and make lists to lookup rather than doing this here.
                for (int i = emptyPositions.Count - 1; i > -1; i--)
                {
                    foreach (var customerWaiting in customersInStore)
                    {
                        // A stand is taken when any customer's goal waypoint points at the same
                        // display object, including customers already walking there.
                        if (customerWaiting.GetGoal().GoalPosition.cardDisplay == emptyPositions[i])
                        {
                            emptyPositions.RemoveAt(i);
                            break;
                        }

                    }
                }

                if (emptyPositions.Count == 0)
                {
                    return false;
                }

                GameObject cardDisplayToSelect = null;
                foreach (var emptyPosition in emptyPositions)
                {
                    if (cardsForSale[emptyPosition].GetTag() != null && cardsForSale[emptyPosition].GetTag().effect == TagEffect.CustomerCreator)
                    {
                        cardDisplayToSelect = emptyPosition;
                        break;
                    }
                }

                //if there's no customer creator card, try find an attractor one
                if (cardDisplayToSelect == null)
                {
                    foreach (var emptyPosition in emptyPositions)
                    {
                        if (cardsForSale[emptyPosition].GetTag() != null && cardsForSale[emptyPosition].GetTag().effect == TagEffect.CustomerAttractor)
                        {
                            cardDisplayToSelect = emptyPosition;
                            break;
                        }
                    }
                }

                if (cardDisplayToSelect == null)
                {
                    //if it can't find a special card, find a random one
                    cardDisplayToSelect = RandomUtility.SelectRandomElementFromList(emptyPositions);
                }


                // Each stand is expected to have a waypoint whose cardDisplay is that stand, and
                // the customer walks there to think about buying.
                var newWaypoint = storeWaypoints.Find(w => w.cardDisplay == cardDisplayToSelect);

                customer.Routine = CustomerRoutine.Walking;
                UpdateCustomerWaypoint(customer, newWaypoint, WaypointGoalType.BuyingCard);

                return true;
            }

        }
        return false;
    }

    /// <summary>
    /// Starts a fresh day's lists and spawn counters. Customers already in the store are forgotten
    /// without their models being destroyed here.
    /// </summary>
    public void ResetCustomers()
    {
        customersInStore = new List<CustomerInStore>();
        customersToVisit = new List<CustomerToVisit>();
        ScriptedNpcsToVisit = new List<ScriptedNpcToVisit>();
        lastCustomerIndexAdded = 0;
        lastScriptedNpcIndexAdded = 0;
    }

    /// <summary>
    /// Buying-customer count: a balance value chosen by today's traffic, forced to 1 on Monday,
    /// plus one for each listed card with a CustomerCreator tag, with a minimum of 1. Example: a
    /// base of 3 with two creator-tagged cards asks for 5. Fewer may be added if AddNpcToVisit runs
    /// out of distinct NPCs.
    /// </summary>
    public List<CustomerToVisit> SetUpBuyingCustomers(int currentTurn)
    {
        var day = ManagerUtility.GetManager<WeekManager>().GetToday();

        string key = "";
        switch (day.traffic)
        {
            case WeekManager.DayTraffic.Low:
                key = "baseBuyingCustomersQuiet";
                break;

            case WeekManager.DayTraffic.Medium:
                key = "baseBuyingCustomersMedium";
                break;

            case WeekManager.DayTraffic.High:
                key = "baseBuyingCustomersBusy";
                break;
        }
        int numBuyingCustomers = BalanceUtility.GetIntegerValue(key);

        if (day.name.ToLower() == "monday") numBuyingCustomers = 1;

        foreach (var listing in ManagerUtility.GetManager<CardsForSaleManager>().GetListings())
        {
            if(listing.card != null)
            {
                if(listing.GetTag()?.effect == TagEffect.CustomerCreator)
                {
                    numBuyingCustomers++;
                }
            }
        }

        List<CustomerToVisit> newCustomers = new List<CustomerToVisit>();

        if (numBuyingCustomers <= 0) numBuyingCustomers = 1;

        for (int i = 0; i < numBuyingCustomers; i++)
        {

            CustomerToVisit customer = AddNpcToVisit(CustomerBehaviour.BuyCard, currentTurn);
            if (customer != null)
            {
                newCustomers.Add(customer);
            }
        }

        // Outside Monday, the current reputation bracket adds bonus customers flagged as
        // reputation-generated. The loop stops at the first NPC that cannot be found.
        if (day.name.ToLower() != "monday")
        {
            for (int i = 0; i < ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().bonusCustomers; i++)
            {
                CustomerToVisit customer = AddNpcToVisit(CustomerBehaviour.BuyCard, currentTurn);
                if(customer == null)
                {
                    //NO NPCs left
                    break;
                }
                customer.generatedByReputation = true;
                if (customer != null)
                {
                    newCustomers.Add(customer);
                }
            }
        }


        return newCustomers;

    }

    /// <summary>
    /// Talking customers are sized by tomorrow's traffic, not today's. Duplicate NPCs that cannot
    /// be avoided are skipped, so the list can come out shorter than the balance value.
    /// </summary>
    public List<CustomerToVisit> SetUpTalkingCustomers(int currentTurn)
    {
        WeekManager.Day tomorrow = ManagerUtility.GetManager<WeekManager>().GetTomorrow();

        List<CustomerToVisit> newCustomers = new List<CustomerToVisit>();
        string key = "";
        switch (tomorrow.traffic)
        {
            case WeekManager.DayTraffic.Low:
                key = "baseTalkingCustomersQuiet";
                break;

            case WeekManager.DayTraffic.Medium:
                key = "baseTalkingCustomersMedium";
                break;

            case WeekManager.DayTraffic.High:
                key = "baseTalkingCustomersBusy";
                break;
        }
        for (int i = 0; i < BalanceUtility.GetIntegerValue(key); i++)
        {
            CustomerToVisit customer = AddNpcToVisit(CustomerBehaviour.TalkToPlayer, currentTurn);
            if (customer != null)
            {
                newCustomers.Add(customer);
            }
        }


        return newCustomers;
    }

    public List<ScriptedNpcToVisit> SetUpScriptedNpcs(int dayNumber)
    {
        var npcsForDay = npcUtility.GetScriptsForDay(dayNumber);

        List<ScriptedNpcToVisit> scriptedNpcs = new List<ScriptedNpcToVisit>();

        // One visit is created for each script of each NPC scheduled that day, so an NPC with two
        // scripts visits twice.
        foreach (var npcForDay in npcsForDay)
        {
            foreach (var script in npcForDay.Value)
            {
                ScriptedNpcToVisit newScriptedNpc = new ScriptedNpcToVisit
                {
                    npc = npcForDay.Key,
                    script = script,
                    timeVisiting = script.timeToVisit,
                    behaviour = CustomerBehaviour.TalkToPlayer,
                    dialogueEvent = script.dialogueEvent
                };
                // Links the shared dialogue template back to the script that owns it. This
                // modifies the template object held by the script.
                newScriptedNpc.dialogueEvent.script = script;
                scriptedNpcs.Add(newScriptedNpc);
            }
        }

        // The entries are appended to the running list and also returned to the caller.
        ScriptedNpcsToVisit.AddRange(scriptedNpcs);

        return scriptedNpcs;
    }

    /// <summary>
    /// Schedules a fixed task-based NPC to visit at time 10 with its first event template and its
    /// next flavour event.
    /// </summary>
    public ScriptedNpcToVisit SetUpPostie()
    {
        float timeToVisit = 10;

        NPCUtility.NPC npc = npcUtility.GetTaskBasedNPCFromName("Postie Gustaf");

        var flavourEvent = npc.prefab.GetComponent<CustomerDialogue>().GetNextFlavourEvent(npc);



        ScriptedNpcToVisit postie = new ScriptedNpcToVisit
        {
            npc = npc,
            timeVisiting = timeToVisit,
            behaviour = CustomerBehaviour.TalkToPlayer,
            dialogueEvent = npc.prefab.GetComponent<CustomerDialogue>().GetCustomerEventTemplate(0),
            flavourEvent = flavourEvent
        };

        ScriptedNpcsToVisit.Add(postie);

        return postie;
    }

    public ScriptedNpcToVisit SetUpDeclan(bool forBargainBin)
    {
        // This visit is scheduled before the one in SetUpPostie.
        float timeToVisit = 9.2f;

        NPCUtility.NPC npc = npcUtility.GetTaskBasedNPCFromName("Declan O'Regan");


        CustomerDialogue.DialogueEventTemplate dialogueEvent = null;

        // Event priority: the bargain-bin event when asked for, then the counter inspection while
        // decorations are still locked, otherwise a pass or fail event based on the current weekly
        // goal. A missing weekly goal counts as failed.
        if (forBargainBin)
        {
            dialogueEvent = npc.prefab.GetComponent<CustomerDialogue>().GetSpecificEvent((int)CustomerDialogue.SpecificEvent.BargainBin);
        }
        else if (!ManagerUtility.GetManager<DecorationManager>().GetDecorationsUnlocked())
        {
            dialogueEvent = npc.prefab.GetComponent<CustomerDialogue>().GetSpecificEvent((int)CustomerDialogue.SpecificEvent.CounterInspection);
        }
        else
        {
            if (ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal != null && ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal.complete)
            {
                dialogueEvent = GetDeclanGoalCompleteEvent(npc);
            }
            else
            {
                dialogueEvent = GetDeclanGoalFailedEvent(npc);
            }
        }

        ScriptedNpcToVisit declan = new ScriptedNpcToVisit
        {
            npc = npc,
            timeVisiting = timeToVisit,
            behaviour = CustomerBehaviour.TalkToPlayer,
            dialogueEvent = dialogueEvent
        };

        ScriptedNpcsToVisit.Add(declan);

        return declan;
    }

    public CustomerDialogue.DialogueEventTemplate GetDeclanGoalFailedEvent(NPCUtility.NPC declanNpc)
    {
        return declanNpc.prefab.GetComponent<CustomerDialogue>().GetSpecificEvent((int)CustomerDialogue.SpecificEvent.GoalFail);
    }

    public CustomerDialogue.DialogueEventTemplate GetDeclanGoalCompleteEvent(NPCUtility.NPC declanNpc)
    {
        return declanNpc.prefab.GetComponent<CustomerDialogue>().GetSpecificEvent((int)CustomerDialogue.SpecificEvent.GoalPass);
    }

    /// <summary>
    /// Draws an NPC for the behaviour and redraws up to 500 times while its Id is already in the
    /// day's list. If still a duplicate, it logs a warning and returns null instead of adding it,
    /// so callers must handle null.
    /// </summary>
    public CustomerToVisit AddNpcToVisit(CustomerBehaviour behaviour, int currentTurn)
    {
        NPCUtility.NPC npc = GetNpcForBehaviour(behaviour);
        CustomerDialogue dialogue = npc.prefab.GetComponent<CustomerDialogue>();


        if (customersToVisit.Count != 0)
        {
            int maxAttempts = 500;
            int attempts = 0;
            while (customersToVisit.Any(n => n.npc.Id == npc.Id) && attempts < maxAttempts)
            {

                npc = GetNpcForBehaviour(behaviour);
                attempts++;
            }

            if (customersToVisit.Any(n => n.npc.Id == npc.Id))
            {
                Debug.LogWarning("Null NPC created for " + behaviour + " customer");
                npc = null;
                return null;
            }
        }
        CustomerToVisit newCustomer = new CustomerToVisit
        {
            npc = npc,
            behaviour = behaviour
        };

        customersToVisit.Add(newCustomer);

        return newCustomer;
    }

    public void ShuffleCustomersForDay()
    {
        ListUtility.Shuffle(customersToVisit);
    }

    /// <summary>
    /// BuyCard draws a generated NPC and TalkToPlayer a talking one. LeaveStore throws, and any
    /// other behaviour returns null.
    /// </summary>
    NPCUtility.NPC GetNpcForBehaviour(CustomerBehaviour behaviour)
    {
        NPCUtility.NPC npc = null;
        switch (behaviour)
        {
            case CustomerBehaviour.BuyCard:
                npc = npcUtility.GetGeneratedNpc();
                break;

            case CustomerBehaviour.TalkToPlayer:
                npc = npcUtility.GetTalkingNpc();
                break;

            case CustomerBehaviour.LeaveStore:
                throw new System.Exception("Why ya creating a customer who's leaving?");

        }

        return npc;
    }
}
