/*
 * Runs the booster draft evening, from booking it through to resetting the room afterwards.
 * Booking checks the balance, the turn and the set, charges the price, and records the turn and
 * the set id. On the draft night, StartBoosterDraft picks the NPCs and lays out the boosters.
 * NextBoosterDraftStep then acts as a state machine that moves one step each time the UI returns
 * to the room state. BoosterSelected handles the player's pick and the NPCs' random picks, and
 * when the last NPC booster arrives it moves the draft into the opening step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System;
using UnityEngine.Events;
using static Types;
using static ManagerUtility;

public class BoosterDraftManager : MonoBehaviour
{
    /// <summary>
    /// Starts at int.MinValue so that UpcomingBoosterDraftBooked is false for any real turn until a
    /// draft has been created.
    /// </summary>
    private int upcomingBoosterDraftTurn = int.MinValue;
    private bool boosterDraftUnlocked = false;
    private bool boosterDraftOccurred = false;
    private int lastNpcDialogueIndex = 9999;
    public Transform playerRecievalPoint;
    public List<Transform> otherRecievalPoints;
    public Types.Set UpcomingBoosterDraftSet;
    public int lastBoosterDraftSetId = -1;

    public int UpcomingBoosterDraftTurn
    {
        get { return upcomingBoosterDraftTurn; }
        set { upcomingBoosterDraftTurn = value; }
    }

    /// <summary>
    /// Charged instead of the default price once more than two turns have passed since the previous
    /// set release; see CanGetBoosterDraftDiscount.
    /// </summary>
    private const decimal discountBoosterDraftPrice = 40m;

    private const decimal boosterDraftPrice = 50m;

    public decimal BoosterDraftPrice => CanGetBoosterDraftDiscount() ? DiscountBoosterDraftPrice : DefaultBoosterDraftPrice;

    public bool BoosterDraftUnlocked
    {
        get { return boosterDraftUnlocked; }
        set { boosterDraftUnlocked = value; }
    }

    public decimal DiscountBoosterDraftPrice => discountBoosterDraftPrice;

    public decimal DefaultBoosterDraftPrice => boosterDraftPrice;

    public bool BoosterDraftOccurred
    {
        get { return boosterDraftOccurred; }
        set { boosterDraftOccurred = value; }
    }

    /// <summary>
    /// True when the gap between the current turn and the previous release day exceeds 2. For
    /// example, turn 10 after a release on day 7 gives 3 and the 40 price, while turn 9 gives 2 and
    /// the 50 price.
    /// </summary>
    public bool CanGetBoosterDraftDiscount()
    {
        return ManagerUtility.GetManager<GameTurnManager>().CurrentTurn
            - ManagerUtility.GetManager<SetReleaseManagers>().GetPreviousSetReleaseDay() > 2;
    }

    /// <summary>
    /// Booking needs all four conditions: no draft is still pending, the balance covers the current
    /// price, the draft set has not already been booked, and a next set to release exists.
    /// </summary>
    public bool CanCreateBoosterDraft()
    {
        return !UpcomingBoosterDraftBooked()
               && ManagerUtility.GetManager<InventoryManager>().GetBalance() >= BoosterDraftPrice
               && !AlreadyBookedDraftForSet()
                && ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetToRelease() != null;
    }

    /// <summary>
    /// A null draft set counts as already booked, which also makes CanCreateBoosterDraft return
    /// false.
    /// </summary>
    public bool AlreadyBookedDraftForSet()
    {
            Set set = GetBoosterDraftSet();
            if (set == null)
            {
                return true;
            }
            return set.id == lastBoosterDraftSetId;
    }

    /// <summary>
    /// The set depends on the same discount window as the price. Inside the discount window it is
    /// the next set to release; otherwise it is the single most recently released set.
    /// </summary>
    public Types.Set GetBoosterDraftSet()
    {
        return CanGetBoosterDraftDiscount() ? ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetToRelease() :
            ManagerUtility.GetManager<SetReleaseManagers>().GetNLatestReleasedSets(1)[0];
    }

    /// <summary>
    /// The price and the set are read here, at booking time, so a later change of turn does not
    /// alter what was charged. Storing the set id is what lets AlreadyBookedDraftForSet stop a
    /// second booking for the same set.
    /// </summary>
    public void CreateBoosterDraftForTurn(int turn)
    {
        ManagerUtility.GetManager<InventoryManager>().SubtractBalance(BoosterDraftPrice, false, true, true);
        lastBoosterDraftSetId = GetBoosterDraftSet().id;
        UpcomingBoosterDraftTurn = turn;
    }

    public bool IsBoosterDraftNight(int currentTurn)
    {
        return UpcomingBoosterDraftTurn == currentTurn;
    }

    public enum BoosterDraftState
    {
        Start,
        OpenBooster,
        AfterBoostersOpened,
        EndDialoguesFinished,
        SelectBooster
    }

    /// <summary>
    /// Order matters here. GetNpcsForBoosterDraft fills currentNpcs, and GenerateBoostersForDraft
    /// uses currentNpcs.Count to size the pool, so the room setup must come first. The dialogue
    /// index is reset to 0 so the Start step begins with the first NPC.
    /// </summary>
    public void StartBoosterDraft()
    {
        GetManager<RadioMusicManager>().ToggleRadioFade(true);
        BoosterDraftOccurred = true;
        lastNpcDialogueIndex = 0;
        nBoostersSelected = 0;
        boosterDraftState = BoosterDraftState.Start;
        boosterDraftOccurring = true;
        ManagerUtility.GetManager<RoomStateManager>().SetUpRoomForBoosterDraft(GetNpcsForBoosterDraft());
        GenerateBoostersForDraft();
    }

    /// <summary>
    /// Builds the draft pool: nBoostersToRecieveForDraft rounds, each with one booster per NPC plus
    /// one for the player. With 3 NPCs that gives 3 × 4 = 12 boosters, each shown on
    /// boosterObjects[bCount] in order.
    /// </summary>
    private void GenerateBoostersForDraft()
    {
        boostersForDraft = new List<BoosterDraftBooster>();
        DisableAllBoosterObjects();
        int bCount = 0;
        int nCustomers = currentNpcs.Count + 1;
        for (int i = 0; i < nBoostersToRecieveForDraft; i++)
        {
            for (int j = 0; j < nCustomers; j++)
            {
                Types.Booster generatedBooster = BoosterUtility.CreateBooster(UpcomingBoosterDraftSet);
                // When boosterObjects has fewer entries than the pool needs, the generated booster
                // is skipped and bCount stays where it is, so later boosters find no object
                // either.
                GameObject boosterObjectForBooster = boosterObjects.ElementAtOrDefault(bCount);
                if (boosterObjectForBooster == null)
                {
                    continue;
                }
                boosterObjectForBooster.GetComponentInChildren<PhysicalBoosterHandler>(true).SetBooster(generatedBooster);
                boosterObjectForBooster.SetActive(true);
                string prompt = GeneratePromptForBooster(generatedBooster);
                boosterObjectForBooster.GetComponentInChildren<DraftBoosterHandler>().tooltipText = prompt;
                boostersForDraft.Add(new BoosterDraftBooster()
                {
                    selected = false,
                    boosterObject = boosterObjectForBooster,
                    localisedPrompt = prompt,
                    booster = generatedBooster
                });
                bCount++;
            }
        }
        // Colliders stay off during the opening dialogues; the SelectBooster step turns them on.
        ToggleBoosterObjectColliders(false);

        // Counts the cards in seven slots by colour and by ability id. If any colour appears on
        // more than two cards, the key is the name of the most frequent colour, and a tie goes to
        // the lowest index. Otherwise the most frequent ability id decides the key. For example,
        // two red, two blue and one green fall through to the ability count.
        string GeneratePromptForBooster(Types.Booster booster)
        {
            List<int> colourCounts = new List<int>() { 0, 0, 0, 0, 0, 0, 0 };
            List<int> abilityCounts = new List<int>() { 0, 0, 0, 0, 0, 0, 0 };
            string promptKey = "";
            foreach (Types.PhysicalCard physicalCard in booster.cards)
            {
                abilityCounts[physicalCard.card.ability.id]++;
                colourCounts[(int)physicalCard.card.colour]++;
            }
            if (colourCounts.Any(count => count > 2))
            {
                int maxColourCount = colourCounts.Max();
                promptKey = ((Types.CardColour)colourCounts.IndexOf(maxColourCount)).ToString();
            }
            else
            {
                int maxAbilityCount = abilityCounts.Max();
                int maxIndex = abilityCounts.IndexOf(maxAbilityCount);
                Types.CardAbility majorityAbility = CardLibraryManager.abilities.Find(a => a.id == maxIndex);
                // Only ability ids 0, 1 and 2 have prompt keys; any other id is logged as an
                // error.
                switch (majorityAbility.id)
                {
                    case 0:
                        promptKey = "Brainy";
                        break;
                    case 1:
                        promptKey = "Brauny";
                        break;
                    case 2:
                        promptKey = "Beautiful";
                        break;
                    default:
                        Debug.LogError("Majority ability ID unknown: " + majorityAbility.id.ToString());
                        break;
                }
            }
            // The prompt is the localised "Feeling" text followed by the localised key.
            return LocalisationUtility.GetLocalisation("Feeling", false, true) + LocalisationUtility.GetLocalisation(promptKey, false, false);
        }
    }

    private void ToggleBoosterObjectColliders(bool toggle)
    {
        foreach (var bObject in boosterObjects)
        {
            bObject.GetComponentInChildren<BoxCollider>(true).enabled = toggle;
        }
    }

    private void DisableAllBoosterObjects()
    {
        foreach (var bObject in boosterObjects)
        {
            bObject.SetActive(false);
        }
    }

    /// <summary>
    /// Colliders are turned off first so the player cannot pick again while the animations run. The
    /// player's booster is removed from the pool before the NPCs draw, so each NPC pops a different
    /// remaining booster at random. Each round takes one booster per participant, so with 12
    /// boosters and 4 participants the pool is empty after three picks.
    /// </summary>
    public void BoosterSelected(GameObject booster)
    {
        ToggleBoosterObjectColliders(false);
        BoosterDraftBooster selectedBooster
            = boostersForDraft.Find((BoosterDraftBooster b) => b.boosterObject == booster);
        boostersForDraft.Remove(selectedBooster);
        lastSelectedBooster = selectedBooster.booster;
        BasicTranslation boosterTranslationComponent = booster.GetComponent<BasicTranslation>();
        UnityEvent onTranslationFinished = new UnityEvent();
        onTranslationFinished.AddListener(() =>
        {
            // Hides the booster once it has reached the player's receival point.
            RemoveBoosterFromSelection(selectedBooster);
        });
        boosterTranslationComponent.onTranslationFinished = onTranslationFinished;
        boosterTranslationComponent.SetFinalPosition(playerRecievalPoint.localPosition);
        boosterTranslationComponent.StartForwardAnimation(0f);
        GetManager<AudioManager>().PlayGlobalSound("BoosterGrab");
        List<BoosterDraftBooster> npcBoosters = new List<BoosterDraftBooster>();
        foreach (var npc in currentNpcs)
        {
            npcBoosters.Add(RandomUtility.PopRandomElementFromList(boostersForDraft));
        }

        // otherRecievalPoints is indexed by NPC position, so it needs at least as many entries as
        // there are NPCs.
        int i = 0;
        foreach (var npcSelectedBooster in npcBoosters)
        {
            BasicTranslation npcSelectedBoosterTranslation = npcSelectedBooster.boosterObject.GetComponent<BasicTranslation>();
            // Each NPC's hand gets a more negative value than the one before. For i = 0 it lies
            // between -0.5 and -0.4, and for i = 2 between -0.9 and -0.6.
            float secondsToWait = -0.3f + (RandomUtility.Range(-0.2f, -0.1f) * (i + 1));
            GameObject npcBoosterHand = Instantiate(npcHand);
            npcBoosterHand.transform.parent = otherRecievalPoints[i].transform.parent;
            npcBoosterHand.transform.localPosition = otherRecievalPoints[i].transform.localPosition;
            UnityEvent onButtonClickHand = new UnityEvent();
            // When the hand reaches the booster, StartMovingBoosterBack carries the booster to
            // this NPC's receival point.
            onButtonClickHand.AddListener(() =>
            {
                StartMovingBoosterBack(npcBoosterHand, npcSelectedBooster.boosterObject);
            });
            Vector3 nextPos = npcSelectedBooster.boosterObject.transform.localPosition;
            // The hand's target is 0.2 above the booster.
            nextPos.y = nextPos.y + 0.2f;
            npcBoosterHand.GetComponent<BasicTranslation>().SetFinalPosition(nextPos);
            npcBoosterHand.GetComponent<BasicTranslation>().StartForwardAnimation(secondsToWait);
            npcBoosterHand.GetComponent<BasicTranslation>().onTranslationFinished = onButtonClickHand;

            UnityEvent onTranslationFinishedNPCBooster = new UnityEvent();
            onTranslationFinishedNPCBooster.AddListener(() =>
            {
                RemoveBoosterFromSelection(npcSelectedBooster);
            });
            // Only the last NPC's booster triggers the opening step, so the draft waits for every
            // NPC animation added before it in this loop.
            if (i == npcBoosters.Count - 1)
            {
                onTranslationFinishedNPCBooster.AddListener(() =>
                {
                    OpenSelectedBooster();
                });
            }
            npcSelectedBoosterTranslation.onTranslationFinished = onTranslationFinishedNPCBooster;
            // Only the destination is set here; the booster starts moving once its hand arrives.
            npcSelectedBoosterTranslation.SetFinalPosition(otherRecievalPoints[i].localPosition);
            i++;
        }
    }

    /// <summary>
    /// Parenting the hand to the booster makes the hand travel with the booster as it animates to
    /// the final position set in BoosterSelected.
    /// </summary>
    public void StartMovingBoosterBack(GameObject hand, GameObject booster)
    {
        hand.transform.parent = booster.transform;
        booster.GetComponent<BasicTranslation>().StartForwardAnimation(0f);
        GetManager<AudioManager>().PlayGlobalSound("BoosterGrab");
    }

    private void OpenSelectedBooster()
    {
        boosterDraftState = BoosterDraftState.OpenBooster;
        NextBoosterDraftStep();
    }

    private void RemoveBoosterFromSelection(BoosterDraftBooster booster)
    {
        booster.selected = true;
        booster.boosterObject.SetActive(false);
    }

    /// <summary>
    /// Each call handles one step and then, except in SelectBooster and EndDialoguesFinished,
    /// registers SetupNextStepCallback so that the next return to the room UI state calls this
    /// method again. In Start and AfterBoostersOpened, each call plays one NPC's dialogue, so three
    /// NPCs take three passes. SelectBooster waits for a booster click, which leads back here
    /// through BoosterSelected and OpenSelectedBooster.
    /// </summary>
    public void NextBoosterDraftStep()
    {
        switch (boosterDraftState)
        {
            case BoosterDraftState.Start:
            {
                GetManager<RoomStateManager>().boosterDraftCollider.SetActive(false);
                GetManager<Yarn.Unity.DialogueRunner>().ClearOldEvents();
                // currentNpcs and spawnedNpcs are read at the same index, so the spawned models
                // must be in the same order as the chosen NPCs.
                currentNpcs[lastNpcDialogueIndex].prefab.GetComponent<CustomerDialogue>().
                    SetUpCharacterForDialogue(new CustomerInStore()
                    {
                        npc = currentNpcs[lastNpcDialogueIndex],
                        Model = spawnedNpcs[lastNpcDialogueIndex]
                    }, GetManager<Yarn.Unity.DialogueUI>());
                currentNpcs[lastNpcDialogueIndex].prefab.GetComponent<CustomerDialogue>().StartBoosterStartDraftEvent();
                lastNpcDialogueIndex++;
                // After the last NPC's opening line, the next pass hands control to the player for
                // selection.
                if (lastNpcDialogueIndex == currentNpcs.Count)
                {
                    boosterDraftState = BoosterDraftState.SelectBooster;
                }
                // The callback is registered after a 0.1 second timer rather than at once.
                TimerUtility.AddTimer(new TimerUtility.Timer(0.1f, () =>
                {
                    SetupNextStepCallback();
                }, false));
                break;
            }
            case BoosterDraftState.SelectBooster:
            {
                GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.BoosterDraftSelectionState);
                GetManager<CursorManager>().ToggleHandImage(true);
                GetManager<CursorManager>().ToggleMouseImage(false);
                ToggleBoosterObjectColliders(true);
                break;
            }
            case BoosterDraftState.OpenBooster:
            {
                // Shows the booster the player just picked as a single listing in the letter view,
                // then switches to the booster opening UI.
                GetManager<MailManager>().RenderLetterContents(new List<MarketplaceListing>()
                {
                    new MarketplaceListing()
                    {
                        booster = lastSelectedBooster
                    },
                });
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.OpenBoosterState);
                GetManager<CursorManager>().ToggleHandImage(false);
                GetManager<CursorManager>().ToggleMouseImage(true);
                // If boosters remain, the next return to the room goes back to selection.
                // Otherwise the dialogue index is reset so the closing dialogues start again from
                // the first NPC.
                if (boostersForDraft.Count > 0)
                {
                    boosterDraftState = BoosterDraftState.SelectBooster;
                }
                else
                {
                    boosterDraftState = BoosterDraftState.AfterBoostersOpened;
                    lastNpcDialogueIndex = 0;
                }
                SetupNextStepCallback();
                break;
            }
            case BoosterDraftState.AfterBoostersOpened:
            {
                DisableAllBoosterObjects();
                GetManager<Yarn.Unity.DialogueRunner>().ClearOldEvents();
                currentNpcs[lastNpcDialogueIndex].prefab.GetComponent<CustomerDialogue>().
                    SetUpCharacterForDialogue(new CustomerInStore()
                    {
                        npc = currentNpcs[lastNpcDialogueIndex],
                        Model = spawnedNpcs[lastNpcDialogueIndex]
                    }, GetManager<Yarn.Unity.DialogueUI>());
                currentNpcs[lastNpcDialogueIndex].prefab.GetComponent<CustomerDialogue>().StartBoosterStartEndEvent();
                lastNpcDialogueIndex++;
                if (lastNpcDialogueIndex == currentNpcs.Count)
                {
                    boosterDraftState = BoosterDraftState.EndDialoguesFinished;
                }
                TimerUtility.AddTimer(new TimerUtility.Timer(0.1f, () =>
                {
                    SetupNextStepCallback();
                }, false));
                break;
            }
            // Ends the draft: it clears the occurring flag, advances the turn summary and resets
            // the room halfway through the screen blackout.
            case BoosterDraftState.EndDialoguesFinished:
            {
                boosterDraftOccurring = false;
                GetManager<TurnSummaryManager>().NextSummaryState(true);
                GetManager<ScreenBlackoutManager>().AddHalfwayEvent(GetManager<RoomStateManager>().ResetRoomForDay);
                break;
            }
        }
    }

    /// <summary>
    /// The callback fires when the UI state changes to RoomState, and the step is run on a minimal
    /// timer instead of inside that state change.
    /// </summary>
    private void SetupNextStepCallback()
    {
        UnityEvent roomStateChange
            = new UnityEvent();
        roomStateChange.AddListener(() =>
        {
            TimerUtility.AddTimer(new TimerUtility.Timer(0.000001f, () =>
            {
                NextBoosterDraftStep();
            }, false));
        });
        GetManager<UIStateManager>().SetStateChangeCallback(new List<UnityEvent>()
        {
            roomStateChange
        }, UIStateManager.UIStateType.RoomState);
    }

    /// <summary>
    /// Shuffling before the stable descending sort by hearts means NPCs with equal hearts come out
    /// in random order. The top three are kept, so talkingNpcs needs at least three entries. The
    /// list is also stored in currentNpcs for the draft steps.
    /// </summary>
    private List<NPCUtility.NPC> GetNpcsForBoosterDraft()
    {
        int nNpcsForBoosterDraft = 3;
        List<NPCUtility.NPC> allNpcs =
            new List<NPCUtility.NPC>(GetManager<NPCUtility>().talkingNpcs);
        ListUtility.Shuffle(allNpcs);
        allNpcs = allNpcs.OrderByDescending(n => n.nHearts).ToList();
        currentNpcs = new List<NPCUtility.NPC>();
        for (int i = 0; i < nNpcsForBoosterDraft; i++)
        {
            currentNpcs.Add(allNpcs[i]);
        }
        return currentNpcs;
    }

    public bool UpcomingBoosterDraftBooked()
    {
        // we may not create a booster draft if there is already one scheduled.
        return GetManager<GameTurnManager>().CurrentTurn <= UpcomingBoosterDraftTurn;
    }

    /// <summary>
    /// One entry in the draft pool. It links a generated booster to the scene object that shows it
    /// and to the tooltip prompt built for it.
    /// </summary>
    private class BoosterDraftBooster
    {
        public Booster booster;
        public GameObject boosterObject;
        public bool selected;
        public string localisedPrompt;
    }

    public GameObject npcHand;
    public List<GameObject> spawnedNpcs;
    public bool boosterDraftOccurring;
    private BoosterDraftState boosterDraftState;
    private List<NPCUtility.NPC> currentNpcs;
    public List<GameObject> boosterObjects;
    private List<BoosterDraftBooster> boostersForDraft;
    private Booster lastSelectedBooster;
    private int nBoostersSelected;
    private const int nBoostersToRecieveForDraft = 3;
    public int junkNumberForTooltip;
}
