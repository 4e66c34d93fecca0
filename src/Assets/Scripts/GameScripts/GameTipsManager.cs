/*
 * Supplies the text for the end-of-day tip. The serialized tips are localised once, either on
 * Start or on the first request, whichever comes first. When a controller is active, the tips
 * whose indices are listed in mouseAndKeyboardOnlyIndices are left out. Tips are then handed out
 * in order until NTipsSeen reaches the count, and after that they are drawn at random from a pool
 * that is refilled from the full list whenever it is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameTipsManager : MonoBehaviour
{
    public List<string> tips;

    public List<int> mouseAndKeyboardOnlyIndices;

    public GameObject endOfDayTip;

    int nTipsSeen = 0;
    public int NTipsSeen { get => nTipsSeen; set => nTipsSeen = value; }

    List<string> localisedTips;
    bool initialized = false;

    List<string> tipsToChooseFrom;


    void Start()
    {
        if (!initialized)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        localisedTips = new List<string>();

        int i = 0;
        // Controller use is read only once, so switching input later does not change which tips
        // are kept.
        var isUsingController = ManagerUtility.GetManager<ControllerManager>().controllerActive;
        foreach (var tip in tips)
        {
            if (isUsingController && mouseAndKeyboardOnlyIndices.Contains(i))
            {
                // The counter i still tracks the position in the original list when a tip is
                // skipped. For example, with tips A, B, C and indices [1] on a controller, the
                // result is [A, C].
                i++;
                continue;
            }
            localisedTips.Add(LocalisationUtility.GetLocalisation(tip, false));
            i++;
        }
        initialized = true;
    }

    string GetNextLocalisedTip()
    {
        if (!initialized)
        {
            Initialize();
        }

        if (NTipsSeen < localisedTips.Count)
        {
            string tipToShow = localisedTips[NTipsSeen];
            NTipsSeen++;
            return tipToShow;
        }

        // The random pool is a copy of localisedTips, rebuilt whenever it is null or empty.
        if (tipsToChooseFrom == null || tipsToChooseFrom.Count == 0)
        {
            tipsToChooseFrom = new List<string>(localisedTips);
        }

        return RandomUtility.PopRandomElementFromList(tipsToChooseFrom);
    }

    public void RenderEndOfDayTip()
    {
        var tipText = GetNextLocalisedTip();

        endOfDayTip.GetComponent<TextMeshProUGUI>().text = tipText;
    }
}
