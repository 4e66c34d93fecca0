/*
 * Holds the game's handwritten letters, gives each an Id and cached localisations on first use,
 * and picks at most one start-of-turn letter per turn, pushing the others back a turn. SetLetter
 * fills the letter UI, shows the chosen letter's objects, hides every other letter's objects and
 * remembers the chosen letter's close events. When this component is disabled, those events go to
 * UIStateManager as callbacks for the next switch to RoomState. Initialize runs lazily from Start
 * or OnDisable, whichever comes first, guarded by initialized.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;

public class LetterManager : MonoBehaviour
{
    public List<HandwrittenLetter> handwrittenLetters;
    public TextMeshProUGUI letterBody;
    public TextMeshProUGUI letterSigniature;
    public GameObject defaultLetterParent;
    private bool initialized;
    /// <summary>
    /// Close events of the most recent letter that had a non-null list; SetLetter leaves this
    /// unchanged for a letter whose list is null.
    /// </summary>
    private List<BetterEventEntry> onCloseLetter;

    private void OnDisable()
    {
        // OnDisable can run before Start, so it also has to initialize.
        if (!initialized) { Initialize(); }
        if (onCloseLetter != null)
        {
            List<UnityEngine.Events.UnityEvent> unityActionList = new();
            foreach (BetterEventEntry eventEntry in onCloseLetter)
            {
                // Each BetterEventEntry is wrapped in its own UnityEvent so UIStateManager
                // receives a plain UnityEvent list; the lambda captures the per-iteration
                // eventEntry.
                UnityEngine.Events.UnityEvent unityEvent = new();
                unityEvent.AddListener(() => { eventEntry.Invoke(); });
                unityActionList.Add(unityEvent);
            }
            ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(unityActionList, UIStateManager.UIStateType.RoomState);
        }
    }

    private void Initialize()
    {
        // Duplicate turns or messages are only logged; the letter is still processed and still
        // gets an Id.
        List<int> turnsUsedAlready = new();
        List<string> messagesUsedAlready = new();

        int idToUse = 0;
        foreach (HandwrittenLetter letter in handwrittenLetters)
        {
            if (turnsUsedAlready.Contains(letter.turnToArrive))
            {
                Debug.LogError("Two handwritten letters found with the same arrival date!");
            }
            if (messagesUsedAlready.Contains(letter.letterMessage))
            {
                Debug.LogError("Two letters with the same message!");
            }
            turnsUsedAlready.Add(letter.turnToArrive);
            messagesUsedAlready.Add(letter.letterMessage);
            if (!string.IsNullOrEmpty(letter.letterMessage))
            {
                letter.localisedLetterMessage = LocalisationUtility.GetLocalisation(letter.letterMessage);
            }
            if (!string.IsNullOrEmpty(letter.letterSigniature))
            {
                letter.localisedLetterSigniature = LocalisationUtility.GetLocalisation(letter.letterSigniature);
            }
            // Ids follow list order, so the first letter gets 0 and the third gets 2;
            // SetLetter(int) looks letters up by these.
            letter.Id = idToUse;
            idToUse++;
        }
        initialized = true;
    }

    private void Start()
    {
        if (!initialized) { Initialize(); }
    }

    public void CheckForStartOfTurnLetters(int currentTurn)
    {
        // Letters with arriveAtStartOfTurn false are never picked here. FindAll returns an empty
        // list rather than null when nothing matches.
        List<HandwrittenLetter> lettersToShowThisTurn = handwrittenLetters.FindAll(l => l.turnToArrive == currentTurn && l.arriveAtStartOfTurn);
        if (lettersToShowThisTurn != null && lettersToShowThisTurn.Count > 0)
        {
            // If several letters arrive this turn, show only one and push the others back by a turn

            if (lettersToShowThisTurn.Count > 1)
            {
                // Example for turn 5 with letters A (DecorationAdoringFan), B and C in list order:
                // A moves to turn 6 and is dropped, then the loop moves C to turn 6, leaving B.
                // Fan letters are deferred only when a non-fan letter competes; if every letter is
                // a fan letter, the loop keeps the first one.
                if (lettersToShowThisTurn.Any(l => l.letterCategory == LetterCategory.DecorationAdoringFan) && lettersToShowThisTurn.Any(l => l.letterCategory != LetterCategory.DecorationAdoringFan))
                {
                    lettersToShowThisTurn.FindAll(l => l.letterCategory == LetterCategory.DecorationAdoringFan).ForEach(l => l.turnToArrive++);
                    lettersToShowThisTurn.RemoveAll(l => l.letterCategory == LetterCategory.DecorationAdoringFan);
                }

                while (lettersToShowThisTurn.Count > 1)
                {
                    // turnToArrive is changed on the shared letter object, so the letter matches
                    // again on the next turn.
                    lettersToShowThisTurn.Last().turnToArrive++;
                    lettersToShowThisTurn.Remove(lettersToShowThisTurn.Last());
                }
            }

            SetLetter(lettersToShowThisTurn[0]);
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.LetterState);
        }
    }

    public void SetLetter(int letterId)
    {
        HandwrittenLetter letter = handwrittenLetters.FirstOrDefault(l => l.Id == letterId);
        SetLetter(letter);
    }

    public void SetLetter(HandwrittenLetter toSet)
    {
        defaultLetterParent.SetActive(toSet.showDefaultLetter);
        // The "<n>" marker in the localised text becomes a line break; localisation is fetched
        // again here rather than taken from the cached fields.
        letterBody.text = LocalisationUtility.GetLocalisation(toSet.letterMessage).Replace("<n>", "\n");
        letterSigniature.text = LocalisationUtility.GetLocalisation(toSet.letterSigniature);
        if (toSet.eventsAfterLetterClose != null)
        {
            onCloseLetter = toSet.eventsAfterLetterClose;
        }
        if (toSet.toEnableForLetter != null)
        {
            foreach (GameObject obj in toSet.toEnableForLetter)
            {
                obj.SetActive(true);
            }
        }
        // Letters are compared by message text, not by reference, so another letter with the same
        // message keeps its objects. Other letters' objects are disabled after this letter's are
        // enabled, so an object listed by both ends up inactive.
        foreach (HandwrittenLetter letter in handwrittenLetters)
        {
            if (letter.letterMessage != toSet.letterMessage && letter.toEnableForLetter != null)
            {
                foreach (GameObject obj in letter.toEnableForLetter)
                {
                    obj.SetActive(false);
                }
            }
        }
    }
}
