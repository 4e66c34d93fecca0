/*
 * Runs Yarn dialogues on the island and decides what follows each one. PlayDialogue records the
 * dialogue type, swaps the card game UI for the dialogue UI, registers the script and starts it.
 * IslandDialogueComplete must run when a dialogue ends. It hides the dialogue UI, clears the
 * runner and branches on the recorded type. Map tutorials chain: each completion starts the next
 * template, and when none are left the map waits for node selection. In the Debug environment
 * dialogues are skipped and complete at once.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;
using static CustomerDialogue;
using KkUtilities;

namespace CardGameIsland
{
    public class IslandDialogueManager : MonoBehaviour
    {
        public enum IslandDialogueType
        {
            BattleIntroDialogue,
            BattleOutroDialogue,
            MapTutorial,
            Victory
        }

        public GameObject cardGameUiParent;
        public GameObject dialogueUiParent;

        public IslandDialogueType currentDialogueType;

        public List<DialogueEventTemplate> mapTutorialTemplates;
        public DialogueEventTemplate victoryDialogueTemplate;

        private int lastMapTutorialIndex;
        /// <summary>
        /// Read in both StartMapTutorial and PlayDialogue.
        /// </summary>
        private bool skipDialogues;

        private void Awake()
        {
            skipDialogues = KkUtilities.EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug;
        }

        /// <summary>
        /// Returns true only when a tutorial dialogue was started. False means dialogues are
        /// skipped or no template is left.
        /// </summary>
        public bool StartMapTutorial()
        {
            if (skipDialogues)
            {
                return false;
            }

            // ElementAtOrDefault gives null once the index passes the end, which ends the tutorial
            // chain.
            DialogueEventTemplate eventToUse = mapTutorialTemplates.ElementAtOrDefault(lastMapTutorialIndex);

            if (eventToUse == null)
            {
                return false;
            }

            // The first tutorial uses one speaker name and every later one uses the other.
            string characterName = lastMapTutorialIndex >= 1
                ? "R2Deez Nuts"
                : "Holodrone1";

            // Only the first script in potentialYarnScripts is played.
            PlayDialogue(eventToUse.potentialYarnScripts.First(), eventToUse.startingNode, characterName, IslandDialogueType.MapTutorial);
            // Advanced after starting, so the next completion picks the next template. With two
            // templates, indices 0 and 1 play and index 2 returns false.
            lastMapTutorialIndex++;

            return true;
        }

        public void StartVictoryDialogue()
        {
            // The victory dialogue starts after a 4 second timer.
            TimerUtility.AddTimer(4.0f, () =>
           {
               PlayDialogue(victoryDialogueTemplate.potentialYarnScripts.First(), victoryDialogueTemplate.startingNode, "Giuseppe", IslandDialogueType.Victory);
           });
        }

        public void PlayDialogue(YarnProgram program, string startingNode, string characterName, IslandDialogueType dialogueType)
        {
            // Recorded before the skip check, so the immediate completion below still branches on
            // the right type.
            currentDialogueType = dialogueType;

            if (skipDialogues)
            {
                IslandDialogueComplete();
                return;
            }

            cardGameUiParent.SetActive(false);
            dialogueUiParent.SetActive(true);
            ManagerUtility.GetManager<DialogueUI>().AnalyseNodes(program);
            ManagerUtility.GetManager<DialogueRunner>().AddScript(program, startingNode, new Dictionary<string, DialogueVariable>());
            ManagerUtility.GetManager<DialogueRunner>().StartDialogue(startingNode, characterName, UIStateManager.UIStateType.RoomState);
        }

        public void IslandDialogueComplete()
        {
            dialogueUiParent.SetActive(false);
            // The runner is cleared before the branch, so a follow-up tutorial can add its script
            // afresh.
            ManagerUtility.GetManager<DialogueRunner>().Clear();

            switch (currentDialogueType)
            {
                case IslandDialogueType.BattleIntroDialogue:
                    cardGameUiParent.SetActive(true);
                    ManagerUtility.GetManager<CardGameManager>().SetupCardGame();
                    break;
                case IslandDialogueType.BattleOutroDialogue:
                    ManagerUtility.GetManager<CardGameUiManager>().ShowWinningRewardsScreen();
                    break;
                case IslandDialogueType.MapTutorial:
                    // After a 0.1 s timer the next tutorial is tried. If none starts, control
                    // passes to map node selection.
                    TimerUtility.AddTimer(0.1f, () =>
                    {
                        if (!StartMapTutorial())
                        {
                            ManagerUtility.GetManager<IslandMapManager>().SwitchMapState(IslandMapManager.MapState.WaitingForNodeSelection);
                        }
                    });
                    break;
                case IslandDialogueType.Victory:
                    ManagerUtility.GetManager<IslandRewardsManagers>().ShowRewards();
                    break;
                default:
                    Debug.LogError($"Unhandled dialogue end behaviour: {currentDialogueType}");
                    break;
            }
        }
    }
}
