/*
 * Shows text in a speech bubble on this object, plays either a negative or a normal sound, and
 * hides the bubble four seconds later.
 */
using TMPro;
using UnityEngine;

public class NpcSpeechBubbleHandler : MonoBehaviour
{
    public TMPro.TextMeshPro text;

    /// <summary>
    /// Starting at MaxValue keeps Update idle until DisplayText resets the timer to 0.
    /// </summary>
    float timer = float.MaxValue;
    float timerMax = 4f;
    
    public void DisplayText(string input, bool negativeSound = false)
    {
        text.text = input;
        timer = 0;
        ToggleSpeechBubble(true);
        
        if (negativeSound) ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("NoSale");
        else ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("SpeechBubbleAppear2");
    }

    void Update()
    {
        if (timer < timerMax)
        {
            timer += Time.deltaTime;

            if (timer >= timerMax)
            {
                // Hiding deactivates this object itself, which also stops Update until DisplayText
                // activates it again.
                ToggleSpeechBubble(false);
            }
        }
    }

    void ToggleSpeechBubble(bool toggle)
    {
        this.gameObject.SetActive(toggle);
    }
}
