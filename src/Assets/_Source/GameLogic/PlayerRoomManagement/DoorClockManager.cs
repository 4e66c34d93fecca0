using UnityEngine;

/// <summary>
/// The shop door and the wall clock as room objects: the door opens at opening time and closes when the day is over,
/// selecting the closed door ends the day and selecting the clock in the morning speeds the morning up.
/// </summary>
public class DoorClockManager : MonoBehaviour
{
    public GameObject openDoor;
    public GameObject closedDoor;

    public bool doorOpen;

    public void OpenDoor()
    {
        doorOpen = true;
        openDoor.SetActive(true);
        closedDoor.SetActive(false);

        // The morning is over
        ManagerUtility.GetManager<GameTurnManager>().speedUpMorningTime = false;
    }

    public void CloseDoor()
    {
        doorOpen = false;
        openDoor.SetActive(false);
        closedDoor.SetActive(true);

        ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(true, RoomFocusManager.FocussableObjectType.Door);
    }

    public void DoorSelected(UIStateManager.UIStateType state)
    {
        if (ManagerUtility.GetManager<MarketplaceManager>().cart.Count > 0)
        {
            ManagerUtility.GetManager<NotificationManager>().SetNotificationState(NotificationManager.NotificationState.EndOfDayCartWarning);
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.NotificationState);
            return;
        }

        ManagerUtility.GetManager<UIStateManager>().SwitchState(state);
    }

    public void ClockSelected()
    {
        if (ManagerUtility.GetManager<GameTurnManager>().GetTurnState() == GameTurnManager.TurnState.Morning)
        {
            ManagerUtility.GetManager<GameTurnManager>().SpeedUpMorningTime();
        }
    }
}
