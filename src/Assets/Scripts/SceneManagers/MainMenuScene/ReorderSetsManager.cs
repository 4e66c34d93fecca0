/*
 * Runs the main-menu screen for reordering card sets in the current save slot. Opening it loads
 * the slot's saved order, appends sets missing from that order, rebuilds locked and released
 * state, and draws the list. MoveSet swaps a set with its neighbour and redraws. Closing, either
 * directly or through the back input in Update, writes the order back to the save and returns to
 * the main menu.
 */
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;

public class ReorderSetsManager : MonoBehaviour
{
    public GameObject reorderSetParent;

    public Transform setComponentParent;

    public GameObject setComponentPrefab;

    public bool reorderingSets;

    private SaveUtility.SaveData saveData;

    private List<int> setOrder;

    private void Update()
    {
        if(reorderingSets && ManagerUtility.GetManager<InputManager>().GetPressingBack())
        {
            ToggleReorderSetsMenu(false);
        }
    }

    public void ToggleReorderSetsMenu(bool toggle)
    {
        reorderSetParent.SetActive(toggle);

        if (toggle)
        {
            LoadSaveData(SaveUtility.GetSavedData().saveSlots[SceneCommunicatorUtility.currentSaveIndex]);

            RenderSets(true);

            reorderingSets = true;
        }
        else
        {
            SaveOrder();

            TimerUtility.AddTimer(0.2f, () => ToggleVariable());

            ManagerUtility.GetManager<MainMenuManagers>().BackToMainMenu();
        }
    }

    public void ToggleVariable()
    {
        reorderingSets = false;
    }

    private void SaveOrder()
    {
        saveData.setOrder = setOrder.ToArray();

        SaveUtility.SaveGame(saveData);
    }

    private void LoadSaveData(SaveUtility.SaveData toLoad)
    {
        saveData = toLoad;
        // A missing saved order starts empty, and sets absent from it are appended in
        // GlobalSetList order. For example, saved [3, 1] with sets 1 to 4 gives [3, 1, 2, 4].
        setOrder = saveData.setOrder?.ToList() ?? new List<int>();
        
        // Add any sets that haven't been added yet (e.g. because a new set has been created in development and they need to be able to play them)
        foreach(Set set in CardLibraryManager.GlobalSetList)
        {
            if(!setOrder.Contains(set.id))
            {
                setOrder.Add(set.id);
            }
        }

        // All sets are locked first, then only the ids in the save's releasedSetIds are released
        // again.
        CardLibraryManager.LockAllSets();

        foreach (int id in saveData.releasedSetIds)
        {
            CardLibraryManager.ReleaseSet(id);
        }
    }

    public void RenderSets(bool firstRender, Set lastFocussedSet = null)
    {
        foreach(Transform child in setComponentParent)
        {
            Destroy(child.gameObject);
        }
        // Destroy only takes effect at the end of the frame, so detaching the children now keeps
        // them out of the grid values computed below.
        setComponentParent.DetachChildren();
        int index = 0;

        int order = 0;

        List<Set> releasedSets = CardLibraryManager.GetReleasedSets();

        List<ZenneTix.SetReorderComponentElements> renderedComponents = new List<ZenneTix.SetReorderComponentElements>();

        foreach (int setIndex in setOrder)
        {
            Set set = CardLibraryManager.GlobalSetList.First(s => s.id == setIndex);

            if (!releasedSets.Any(s => s.id == setIndex))
            {
                GameObject setComponent = Instantiate(setComponentPrefab);
                // Only unreleased sets get a row, and index counts rows drawn. The second flag is
                // false only for the first row. The third is false when releasedSets.Count plus
                // index reaches setOrder.Count minus 1, e.g. 5 ids with 2 released makes it false
                // on the third row.
                setComponent.GetComponent<ZenneTix.SetReorderComponentElements>().SetSet(set, index != 0, releasedSets.Count + index != setOrder.Count - 1);
                setComponent.transform.SetParent(setComponentParent, false);
                index++;

                renderedComponents.Add(setComponent.GetComponent<ZenneTix.SetReorderComponentElements>());
            }

            order++;
        }


        setComponentParent.transform.parent.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues();
        setComponentParent.transform.parent.parent.GetComponent<ScrollContainerLogic>().SetupDirectionalControllerSelection(firstRender);

        if (!firstRender)
        {
            TimerUtility.AddTimer(0.01f, () =>
            {
                // When redrawing after a move, lastFocussedSet must be among the drawn rows or
                // First throws. Focus and scrolling then return to that row.
                ZenneTix.SetReorderComponentElements rendered = renderedComponents.First(c => c.Set.id == lastFocussedSet.id);

                ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(rendered);

                setComponentParent.transform.parent.parent.GetComponent<ScrollContainerLogic>().CheckIfNeedingToScrollForDirectionalSelection(rendered);
            });
        }
    }

    public void MoveSet(Set set, bool up)
    {
        int currentIndex = setOrder.IndexOf(set.id);
        // Up targets the previous position and down the next one.
        int toMoveToIndex = up ? currentIndex - 1 : currentIndex + 1;

        setOrder.Swap(currentIndex, toMoveToIndex);

        RenderSets(false, set);
    }
}
