/*
 * Static fields that hold values across scene loads, set in one scene and read in another.
 * SaveUtility.SaveGame reads the two flags for the king-of-games mode and consumes the island-loss
 * cutscene request.
 */
using System.Collections.Generic;
using static Types;

public static class SceneCommunicatorUtility
{
    public static int currentSaveIndex = 0;
    public static bool continueGame = false;

    public static CutsceneManager.Cutscene cutsceneToLoad = CutsceneManager.Cutscene.EndCredits;

    public static BeachSceneManager.BeachSceneType beachSceneType;
    public static NPCUtility.NPC npcForBeachScene;

    public static bool birdForBeachScene;

    public static List<PhysicalCard> cardsForClearanceSale;

    public static int beachSceneCount = 1;

    public static bool kingOfGamesUnlocked = false;
    public static bool kingOfGamesEnabled = false;

    public static LegendaryCardUnlock legendaryCardForCgi = LegendaryCardUnlock.GivenByPhantomMask;

    /// <summary>
    /// Stays true until the next SaveGame call, which records it in the slot and resets it.
    /// </summary>
    public static bool triggerIslandLossCutscene = false;
}
