/*
 * Drives a popup that has a title, a body and two buttons, along with a one-line mini
 * notification. SetNotificationState writes localised text for the chosen state and points each
 * button's select event at a UIStateManager found on the parent. For EndOfDayCartWarning, the
 * first button calls GoToRoom and the second calls GoToTurnSummary.
 */
using ZenneTix;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class NotificationManager : MonoBehaviour
{
    public enum NotificationState
    {
        EndOfDayCartWarning
    }

    public GameObject miniNotiText;
    public GenericUIButton button1;
    public GenericUIButton button2;
    
    public TMPro.TextMeshProUGUI button1Text;
    public TMPro.TextMeshProUGUI button2Text;
    
    public TMPro.TextMeshProUGUI titleText;
    public TMPro.TextMeshProUGUI bodyText;

    public void ShowMiniNotification(string text)
    {
        // The mini notification is activated here, and nothing in this class hides it again.
        miniNotiText.SetActive(true);
        miniNotiText.GetComponent<TMPro.TextMeshProUGUI>().text = text;
    }

    public void SetNotificationState(NotificationState state)
    {
        if (state == NotificationState.EndOfDayCartWarning)
        {
            titleText.text = LocalisationUtility.GetLocalisation("Hold up!", false, false);
            bodyText.text = LocalisationUtility.GetLocalisation("Items left in your cart will be lost at the end of the day", false, false);
            button1Text.text = LocalisationUtility.GetLocalisation("Go back!", false, false);
            button2Text.text = LocalisationUtility.GetLocalisation("End day", false, false);
            
            // The old listeners are removed and the event is replaced with a fresh one, so
            // repeated calls do not stack handlers; the null check covers a button with no event
            // yet.
            button1.selectEvent?.RemoveAllListeners();
            button1.selectEvent = new UnityEvent();
            button1.selectEvent.AddListener(transform.parent.GetComponent<UIStateManager>().GoToRoom);

            // A UIStateManager must be present on the parent, or the listener cannot be bound.
            button2.selectEvent?.RemoveAllListeners();
            button2.selectEvent = new UnityEvent();
            button2.selectEvent.AddListener(transform.parent.GetComponent<UIStateManager>().GoToTurnSummary);
        }
    }
    
}
