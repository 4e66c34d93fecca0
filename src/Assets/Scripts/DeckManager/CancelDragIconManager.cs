using UnityEngine;

/// <summary>
/// The "cancel" icon shown next to a drop target (a request or the bargain bin) while a card is dragged over it.
/// </summary>
public class CancelDragIconManager : MonoBehaviour
{
    public GameObject cancelIcon;

    public void SetPosition(Vector3 screenPosition)
    {
        cancelIcon.SetActive(true);
        cancelIcon.transform.position = screenPosition;
    }

    public void DisableIcon()
    {
        cancelIcon.SetActive(false);
    }
}
