/*
 * Maps game days to cutscenes and starts the scheduled one at the end of a turn. The next turn is
 * started and saved before switching to the cutscene scene, with flags set so that scene knows
 * which cutscene to play and that the game continues afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class CutsceneScheduler : MonoBehaviour
{
    [Serializable]
    public class CutsceneScheduleEntry
    {
        public int dayNumber;
        public CutsceneManager.Cutscene cutscene;
    }
    
    public List<CutsceneScheduleEntry> cutsceneSchedule;


    public bool IsScheduledCutsceneAfterTurn(int turn)
    {
        return cutsceneSchedule.Any(c => c.dayNumber == turn);
    }
    

    public void StartScheduledCutscene()
    {
        // Throws if no entry matches the current turn, so callers should check
        // IsScheduledCutsceneAfterTurn first.
        CutsceneManager.Cutscene cutscene = cutsceneSchedule.First(c => c.dayNumber == ManagerUtility.GetManager<GameTurnManager>().CurrentTurn).cutscene;
        StartEndOfTurnCutscene(cutscene);
    }


    public void StartEndOfTurnCutscene(CutsceneManager.Cutscene toStart)
    {
        // The new turn is started and saved before leaving, so continuing the game after the
        // cutscene resumes on the following day.
        ManagerUtility.GetManager<GameTurnManager>().StartNewTurn(true);
        ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
        SceneCommunicatorUtility.continueGame = true;
        SceneCommunicatorUtility.cutsceneToLoad = toStart;
        SceneUtility.SwitchScene(SceneUtility.Scene.Cutscene, true);
    }
}
