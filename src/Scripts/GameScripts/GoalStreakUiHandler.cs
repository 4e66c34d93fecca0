/*
 * Shows a goal streak in one of three ways. A streak of 1 hides both displays. A streak up to 5
 * shows streak minus one individual icons. A streak above 5 shows a count of "x" followed by
 * streak minus one.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GoalStreakUiHandler : MonoBehaviour
{
    public List<GameObject> individualStreakObjects;
    public GameObject lessThanParent;
    public GameObject moreThanParent;
    public TextMeshProUGUI countText;
    public void RenderStreak(int streak)
    {
        if (streak == 1)
        {
            lessThanParent.SetActive(false);
            moreThanParent.SetActive(false);
        }
        else if (streak <= 5)
        {
            lessThanParent.SetActive(true);
            moreThanParent.SetActive(false);
            // Icons are numbered from 1, so streak 3 turns on the first two icons and turns off
            // the rest. A streak of 0 or less also lands in this branch and shows no icons.
            var n = 1;
            foreach (var streakImage in individualStreakObjects)
            {
                streakImage.SetActive(n < streak);
                    n++;
            }
        }
        else
        {
            lessThanParent.SetActive(false);
            moreThanParent.SetActive(true);
            // For example, a streak of 7 displays "x6".
            countText.text = "x" + (streak-1);
        }
    }
}
