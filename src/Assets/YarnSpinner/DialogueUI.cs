/*
 * Displays the running dialogue and feeds the player's input back to the runner's Dialogue.
 * ShowLine stores the full text and Update reveals it a character at a time. MarkLineComplete,
 * called from the continue button or automatically for a line before options, finishes the line
 * and calls dialogue.Continue, which brings the next ShowLine, ShowOptions or the end.
 * SelectOption passes the chosen index and continues, and the flags revealing, waitingForContinue
 * and showingOptions keep each input from being handled twice.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using ZenneTix;

namespace Yarn.Unity
{
    /// <summary>
    /// Shows the running dialogue: the speaker's name, the line revealed letter by letter, the continue button and the option buttons.
    /// A line followed by options stays on screen with them, without waiting for the continue button.
    /// </summary>
    public class DialogueUI : MonoBehaviour
    {
        public GameObject dialogueContainer;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI lineText;
        public DialogueContinueButton continueButton;
        public List<DialogueOptionButton> optionButtons = new List<DialogueOptionButton>();

        [SerializeField]
        private float textSpeedRegular = 0.025f;

        /// <summary>
        /// Seconds taken to reveal each character of a line, -1 to show lines at once
        /// </summary>
        public float TextSpeedRegular { get => textSpeedRegular; set => textSpeedRegular = value; }

        private DialogueRunner dialogueRunner;
        /// <summary>
        /// Line IDs from AnalyseNodes; the list stays until the next AnalyseNodes call.
        /// </summary>
        private List<string> linesBeforeOptions = new List<string>();
        private string currentLine = "";
        private float revealTimer;
        private bool revealing;
        private bool waitingForContinue;
        private bool lineBeforeOptions;
        private bool showingOptions;

        void Awake()
        {
            dialogueRunner = ManagerUtility.GetManager<DialogueRunner>();
        }

        void Update()
        {
            if (revealing)
            {
                revealTimer += Time.deltaTime;
                RevealLine();
            }
            else if (waitingForContinue && lineBeforeOptions)
            {
                // Once a line before options is fully shown it completes itself, so Yarn moves on
                // to the options with no input.
                MarkLineComplete(false);
            }
        }

        /// <summary>
        /// Finds the lines of the program that are followed by options
        /// </summary>
        public void AnalyseNodes(YarnProgram program)
        {
            linesBeforeOptions = YarnUtility.FindNodesWithOptions(program);
        }

        public void DialogueStarted(string characterName)
        {
            dialogueContainer.SetActive(true);
            nameText.text = characterName;
            lineText.text = "";
            currentLine = "";
            continueButton.gameObject.SetActive(false);
            HideOptions();
        }

        public void ShowLine(string lineID, string text)
        {
            HideOptions();
            currentLine = text;
            revealTimer = 0;
            revealing = true;
            waitingForContinue = true;
            lineBeforeOptions = linesBeforeOptions.Contains(lineID);
            // Lines before options get no continue button.
            continueButton.gameObject.SetActive(!lineBeforeOptions);
            RevealLine();
        }

        void RevealLine()
        {
            // Example: at 0.025 seconds per character and 0.1 seconds elapsed, 4 characters show;
            // any speed of 0 or less shows the whole line at once.
            int shown = TextSpeedRegular <= 0
                ? currentLine.Length
                : Mathf.Min(currentLine.Length, Mathf.FloorToInt(revealTimer / TextSpeedRegular));
            lineText.text = currentLine.Substring(0, shown);
            // Revealing ends once every character is shown.
            revealing = shown < currentLine.Length;
        }

        /// <summary>
        /// The player asking for the next line first shows the whole of a line still being revealed
        /// </summary>
        public void MarkLineComplete(bool userRequested)
        {
            if (!waitingForContinue)
            {
                // Input is ignored when no line is waiting, such as while options are shown, so
                // Continue is not called twice.
                return;
            }

            // The player's first press during a reveal only shows the whole line, and the next
            // press continues; automatic calls skip this step.
            if (revealing && userRequested)
            {
                revealing = false;
                lineText.text = currentLine;
                return;
            }

            // The flags are cleared before Continue, since Continue can reach ShowLine for the
            // next line at once and set them again.
            waitingForContinue = false;
            revealing = false;
            lineText.text = currentLine;
            continueButton.gameObject.SetActive(false);
            dialogueRunner.dialogue.Continue();
        }

        public void ShowOptions(List<string> optionTexts, List<bool> impossibleOptions)
        {
            showingOptions = true;
            continueButton.gameObject.SetActive(false);
            for (int i = 0; i < optionButtons.Count; i++)
            {
                // Buttons beyond the number of options are hidden, and options beyond the number
                // of buttons are not shown; impossibleOptions must be at least as long as
                // optionTexts.
                bool shown = i < optionTexts.Count;
                optionButtons[i].gameObject.SetActive(shown);
                if (shown)
                {
                    optionButtons[i].index = i;
                    optionButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = optionTexts[i];
                    optionButtons[i].ToggleForImpossible(impossibleOptions[i]);
                }
            }
        }

        public void SelectOption(int index)
        {
            if (!showingOptions)
            {
                return;
            }

            // Hiding first clears showingOptions, so a second selection before the next options is
            // ignored.
            HideOptions();
            dialogueRunner.dialogue.SetSelectedOption(index);
            dialogueRunner.dialogue.Continue();
        }

        void HideOptions()
        {
            showingOptions = false;
            foreach (DialogueOptionButton optionButton in optionButtons)
            {
                optionButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Puts the texts of the current line and options in again, after a change of language
        /// </summary>
        public void RefreshTexts(string line, List<string> optionTexts)
        {
            currentLine = line;
            // During a reveal, the next RevealLine picks up the new text at the same progress.
            if (!revealing)
            {
                lineText.text = line;
            }
            // optionTexts must not outnumber optionButtons.
            for (int i = 0; i < optionTexts.Count; i++)
            {
                optionButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = optionTexts[i];
            }
        }

        public void DialogueComplete()
        {
            // Clearing the flags stops Update from revealing or auto-continuing after the end.
            waitingForContinue = false;
            revealing = false;
            HideOptions();
            continueButton.gameObject.SetActive(false);
            dialogueContainer.SetActive(false);
        }

        public bool DialogueActive()
        {
            // activeInHierarchy is false whenever a parent is inactive, even with the container
            // itself active.
            return dialogueContainer.activeInHierarchy;
        }

        public void SwitchToActionDriven()
        {
            ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
            RefocusDefaultDialogueButton();
        }

        public void RefocusDefaultDialogueButton()
        {
            DirectionalSelectableForController toFocus = continueButton;
            if (showingOptions)
            {
                // With options shown, focus goes to the first active focusable option, or to null
                // if there is none.
                toFocus = optionButtons.FirstOrDefault(b => b.gameObject.activeSelf && b.canBeFocussed);
            }
            ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(toFocus);
        }
    }
}
