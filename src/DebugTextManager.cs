/*
 * Shows a debug text box for three seconds after each SetText call. The timer starts above its
 * limit, so the text stays hidden until the first call.
 */
using TMPro;
using UnityEngine;

public class DebugTextManager : MonoBehaviour
{
    public GameObject debugTextGO;

    float displayTimer = 100f;
    float displayTimerMax = 3f;

    void Start()
    {

    }

    void Update()
    {
        if (displayTimer < displayTimerMax)
        {
            displayTimer += Time.deltaTime;
            debugTextGO.SetActive(true);

            if (displayTimer >= displayTimerMax)
            {
                debugTextGO.SetActive(false);
            }
        }
    }

    public void SetText(string toSet)
    {
        debugTextGO.GetComponent<TextMeshProUGUI>().text = toSet;
        // Resetting the timer also restarts the three seconds when a new text arrives while one is
        // still showing.
        displayTimer = 0;
    }
}
