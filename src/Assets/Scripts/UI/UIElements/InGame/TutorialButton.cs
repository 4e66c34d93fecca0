/*
 * Adds no behaviour beyond the base button; tutorialState is not read here.
 */
namespace ZenneTix {
    public class TutorialButton : GenericUIButton {
        public Types.TutorialState tutorialState;

        public override void HandleSelection() {
            base.HandleSelection();
        }
    }
}
