/*
 * Selecting forwards seasonGoalIndex to the WeeklyGoalCreator on seasonGoalCreatorManager, which
 * must carry that component. The focus hooks only call the empty base versions.
 */
using UnityEngine;

namespace ZenneTix {
    public class SeasonGoalButton : GenericUIButton {
        public int seasonGoalIndex;

        public GameObject seasonGoalCreatorManager;

        public override void HandleFocusStart() {
            base.HandleFocusStart();
        }

        public override void HandleFocusEnd() {
            base.HandleFocusEnd();
        }

        public override void HandleSelection() {
            base.HandleSelection();
            
            seasonGoalCreatorManager.GetComponent<WeeklyGoalCreator>().SelectGoal(seasonGoalIndex);
        }
    }
}
