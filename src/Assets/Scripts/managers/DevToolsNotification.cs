/*
 * Shows a developer notification message and hides it again after notiTimerMax seconds.
 */
using UnityEngine;
using TMPro;

public class DevToolsNotification : MonoBehaviour
{
    public TextMeshProUGUI textArea;
    /// <summary>
    /// Starting at float.MaxValue keeps Update idle until a message is set. For example, after
    /// SetNotificationText the timer counts from 0 and hides the object at 2, then stays at 2 or
    /// more and stops counting.
    /// </summary>
    float notiTimer = float.MaxValue, notiTimerMax = 2;
    
    public void SetNotificationText(string message) {
        textArea.text = message;
        gameObject.SetActive(true);
        notiTimer = 0;
    }


    void Update()
    {
        if (notiTimer < notiTimerMax) {
            notiTimer += Time.deltaTime;
            if (notiTimer >= notiTimerMax) gameObject.SetActive(false);
        }
    }
}
