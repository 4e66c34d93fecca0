/*
 * Sets this object's MeshRenderer material to notificationMaterial or noNotificationMaterial,
 * according to the flag passed in.
 */
using UnityEngine;

public class HighlightRing : MonoBehaviour
{

    public Material notificationMaterial;
    public Material noNotificationMaterial;
    
    public void ToggleNotification(bool notification)
    {
        if (notification)
        {
            GetComponent<MeshRenderer>().material = notificationMaterial;
        
        }
        else
        {
            GetComponent<MeshRenderer>().material = noNotificationMaterial;
        }
    }
}
