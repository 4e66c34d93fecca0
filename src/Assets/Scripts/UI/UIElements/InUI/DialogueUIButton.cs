/*
 * Two buttons for a Yarn Spinner DialogueUI: the continue button marks the current line complete,
 * and the option button picks option index unless it is marked impossible.
 */
using UnityEngine;
using Yarn.Unity;
using Button = UnityEngine.UI.Button;

namespace ZenneTix {
    public class DialogueContinueButton : GenericUIButton {
        public DialogueUI dialogueRunner;

        public override void HandleSelection() {
            dialogueRunner.MarkLineComplete(true);
        }
    }

    public class DialogueOptionButton : GenericUIButton {
        public GameObject coverObject;
        public DialogueUI dialogueRunner;

        public int index;

        private bool impossible;

        public override void HandleSelection() {
            if (!impossible) {
                dialogueRunner.SelectOption(index);
            }
        }

        /// <summary>
        /// Covers the option and blocks cursor-trigger focus when impossible; directional focus
        /// still reaches FocusSelf, so HandleSelection checks the flag as well.
        /// </summary>
        public void ToggleForImpossible(bool _impossible) {
            impossible = _impossible;
            
            coverObject.SetActive(impossible);
            canBeFocussed = !_impossible;
        }
    }
}
