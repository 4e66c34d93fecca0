/*
 * Runs the save-slot screen. On opening, it reads all saves, decides whether King of Games is
 * unlocked, fills each slot's text, focusability and toggle by slot index, and focuses the first
 * usable slot. Selecting a slot acts on currentSlotState: it starts or overwrites a new game,
 * loads a save, or hands off to set reordering. Back input closes the warning screen or the whole
 * panel. The loading flag blocks further input once a scene switch has begun.
 */
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using TMPro;
using UnityEngine;
using static SaveSlotManager;

public class SaveSlotManager : MonoBehaviour
{ 
    /// <summary>
    /// saveSlotTexts, saveSlotColliders and kingOfGamesToggles are parallel lists indexed by slot
    /// number. They must each hold at least saveSlotTexts.Count entries.
    /// </summary>
    public List<TextMeshProUGUI> saveSlotTexts;  
    public List<BoxCollider2D> saveSlotColliders;
    public List<KingOfGamesToggle> kingOfGamesToggles;
    public GameObject saveSlotParent, slotScreenParent, warningScreenParent, loadScreen; 
    private bool loading, showingWarningScreen;
    private InputManager input;
    private ControllerManager controllerManager;
    public bool showingSaveSlots;
    /// <summary>
    /// Cached by RenderUi. SelectSlot reads it in NewGame mode to tell whether the chosen slot
    /// already holds a save.
    /// </summary>
    private SaveUtility.AllSaves allSaves;

    public enum CurrentSlotState
    {
        NewGame,
        LoadGame,
        ReorderSets
    }

    public CurrentSlotState currentSlotState;

    private void Awake()
    {
        input = ManagerUtility.GetManager<InputManager>();
        controllerManager = ManagerUtility.GetManager<ControllerManager>();
    }

    void LateUpdate()
    {
        // Input is ignored while the panel is hidden or after a load has started.
        if (!showingSaveSlots || loading) return;
        if (input.GetPressingBack())
        {
            // Back from the overwrite warning returns to the slot list and re-renders it.
            // Otherwise, back closes the panel and returns to the main menu.
            if (showingWarningScreen)
            {
                ToggleWarningUi(false);
                RenderUi();
            }
            else ToggleSaveSlotParentUi(false);
        }
    }

    void RenderUi(bool fromReorderingSets = false)
    {
        allSaves = SaveUtility.GetSavedData();
        // Unlocked when there are no saves is false. Otherwise it is true if the save file flags
        // it, if any slot has reached KingOfGamesManager.firstTurnForKoG, or if the debug file is
        // present.
        if (allSaves == null || allSaves.saveSlots == null) SceneCommunicatorUtility.kingOfGamesUnlocked = false;
        else
            SceneCommunicatorUtility.kingOfGamesUnlocked = allSaves.kingOfGamesUnlocked ||
                                                           allSaves.saveSlots.Any(s =>
                                                               s != null && s.gameTurn >=
                                                               KingOfGamesManager.firstTurnForKoG) ||
                                                           KkUtilities.EnvironmentUtility.DebugFilePresent();

        // The toggles are hidden when the screen is opened from set reordering, even if the mode
        // is unlocked.
        bool showToggles = !fromReorderingSets && SceneCommunicatorUtility.kingOfGamesUnlocked;
        
        for (int i = 0; i < saveSlotTexts.Count; i++)
        {
            // ElementAtOrDefault yields null for a missing slot list or an index past its end, so
            // such slots are treated as empty.
            SaveUtility.SaveData data = allSaves?.saveSlots?.ElementAtOrDefault(i);
            if (data != null)
            {
                // The shown day is gameTurn minus one, so a save at turn 5 reads "Day 4". An empty
                // bracket displays as "Average".
                saveSlotTexts[i].text =
                    LocalisationUtility.GetLocalisation("Day {DayNumber}<br><br>{CardCount} Cards<br><br>{ReputationLevel} Reputation")
                        .Replace("{DayNumber}", (data.gameTurn - 1).ToString())
                        .Replace("{CardCount}",data.ownedCards.Count().ToString())
                        .Replace(
                            "{ReputationLevel}",
                            string.IsNullOrEmpty(data.reputationBracket)
                                ? LocalisationUtility.GetLocalisation("Average")
                                : LocalisationUtility.GetLocalisation(data.reputationBracket));
                saveSlotColliders[i].GetComponent<GenericUIButton>().canBeFocussed = true;
                saveSlotColliders[i].GetComponent<GenericUIButton>().skipOver = false;

                kingOfGamesToggles[i].Setup(data,showToggles);
            }
            else
            {
                switch (currentSlotState)
                {
                    case CurrentSlotState.NewGame:   
                        saveSlotTexts[i].text = LocalisationUtility.GetLocalisation("NEW GAME");
                        saveSlotColliders[i].GetComponent<GenericUIButton>().canBeFocussed = true;
                        saveSlotColliders[i].GetComponent<GenericUIButton>().skipOver = false;
                        kingOfGamesToggles[i].Setup(null,showToggles);
                        break; 
                    // Outside NewGame, an empty slot cannot be chosen. It is marked unfocusable
                    // and skipped in navigation, and its toggle is hidden.
                    default:
                        saveSlotTexts[i].text = LocalisationUtility.GetLocalisation("Empty");
                        saveSlotColliders[i].GetComponent<GenericUIButton>().canBeFocussed = false; 
                        saveSlotColliders[i].GetComponent<GenericUIButton>().skipOver = true;
                        kingOfGamesToggles[i].Setup(null,false);
                        break;
                } 
            }
        }
        
        // Finds the first focusable slot and makes it the default controller focus.
        for (int i = 0; i < saveSlotTexts.Count; i++)
        {
            if (!saveSlotColliders[i].GetComponent<GenericUIButton>().canBeFocussed) continue; 
            // The break stops the loop before i is incremented, so the delayed lambda still sees
            // this slot's index when it runs 0.01 seconds later.
            TimerUtility.AddTimer(0.01f, () => ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(saveSlotColliders[i].GetComponent<GenericUIButton>()));
            break;

        }
    }

    private int currentlyHoveredSlot = -1;
    public void SlotHovered(int index) { currentlyHoveredSlot = index; }
    
    public void SelectSlot(int index)
    {
        if (loading) return;
        SceneCommunicatorUtility.currentSaveIndex = index;
        // The per-slot toggle only counts when the mode is unlocked. Otherwise King of Games is
        // always disabled for the run.
        SceneCommunicatorUtility.kingOfGamesEnabled = SceneCommunicatorUtility.kingOfGamesUnlocked ? kingOfGamesToggles[index].ToggleChecked : false;
        
        switch (currentSlotState)
        {
            case CurrentSlotState.NewGame:
                
                SaveUtility.SaveData data = allSaves?.saveSlots?.ElementAtOrDefault(index);
                // Choosing an occupied slot for a new game shows the overwrite warning instead of
                // starting at once.
                if (data != null) 
                {
                    ToggleWarningUi(true); 
                }
                else
                {
                    StartNewGameInSelectedSlot();  
                }
                break;
            case CurrentSlotState.LoadGame:
                StartLoading();   
                SceneCommunicatorUtility.continueGame = true;
                // Re-reads the saves rather than using the cached copy. A save that was left on
                // the card game island resumes there; every other save resumes in CafeBaba.
                var allSavesLoad = SaveUtility.GetSavedData();
                SaveUtility.SaveData selectedSave = allSavesLoad?.saveSlots.ElementAtOrDefault(index);
                var goToCardIsland = selectedSave?.cardGameIslandSavedState?.onCardGameIsland == true;
                if (goToCardIsland)
                {
                    TimerUtility.AddTimer(0.1f, () => SceneUtility.SwitchScene(SceneUtility.Scene.CardGameIsland));
                }
                else
                {
                    TimerUtility.AddTimer(0.1f, () => SceneUtility.SwitchScene(SceneUtility.Scene.CafeBaba)); 
                }
           
                break;
            // Closing the panel also sends the main menu back. The reorder menu is then opened on
            // top of it.
            case CurrentSlotState.ReorderSets:
                ToggleSaveSlotParentUi(false);
                ManagerUtility.GetManager<ReorderSetsManager>().ToggleReorderSetsMenu(true);
                break;
        }
    }

    private void StartLoading()
    {
        loadScreen.SetActive(true);
        loading = true;
    }

    public void StartNewGameInSelectedSlot()
    {
        // Guards against starting twice, because the warning screen's confirm can call this
        // directly.
        if (loading) return;
        StartLoading();   
        SceneCommunicatorUtility.continueGame = false;
        SceneCommunicatorUtility.cutsceneToLoad = CutsceneManager.Cutscene.IntroWarlockCompany;
        TimerUtility.AddTimer(0.1f,()=>SceneUtility.SwitchScene(SceneUtility.Scene.Cutscene));
    }

    public void ToggleWarningUi(bool toggle)
    {
        showingWarningScreen = toggle;
        warningScreenParent.SetActive(toggle);
        ToggleSlotScreenUi(!toggle);
    }

    public void ToggleSlotScreenUi(bool toggle)
    {
        slotScreenParent.SetActive(toggle);
    }

    public void CloseSlotScreen() { ToggleSaveSlotParentUi(false); }

    public void ToggleSaveSlotParentUi(bool toggle, bool fromReorderingSets = false)
    {
        saveSlotParent.SetActive(toggle);
        if (!toggle)
        { 
            // showingSaveSlots is cleared 0.2 seconds later. Until then, LateUpdate still treats
            // the panel as shown.
            TimerUtility.AddTimer(0.2f, () => ToggleVariable());
            ManagerUtility.GetManager<MainMenuManagers>().BackToMainMenu();
        }
        else
        {
            // Opening always hides the warning screen first, then reads the saves and rebuilds
            // every slot.
            showingSaveSlots = true;
            ToggleWarningUi(false);
            RenderUi(fromReorderingSets);
        }
    }
    
    public void ToggleVariable() {showingSaveSlots = false;}
}
