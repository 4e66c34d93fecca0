/*
 * Each LateUpdate, after other scripts have placed the element this frame, moves positionElement
 * back by twice its offset on any axis where position plus offset passes a fixed limit: 1920 for x
 * and 600 for y. sizeElement's RectTransform is looked up in Awake alongside the position rect.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class KeepUiElementInScreenBounds : MonoBehaviour
{
    public GameObject positionElement;
    public GameObject sizeElement;
    private RectTransform sizeRect;
    private RectTransform posRect;


    public float xOffset;
    public float yOffset;
    
    void Awake()
    {
        sizeRect = sizeElement.GetComponent<RectTransform>();
        posRect = positionElement.GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        // For example, x at 1900 with an xOffset of 50 gives 1950, which is above 1920, so x
        // becomes 1800.
        if ((posRect.position.x + xOffset) > 1920)
        {
            Vector3 p = posRect.position;
            p.x -= xOffset*2;
            posRect.position = p;
        }
        
        if ((posRect.position.y + yOffset) > 600)
        {
            Vector3 p = posRect.position;
            p.y -= yOffset*2;
            posRect.position = p;
        }
    }

    public static void RectTransformToScreenSpace(RectTransform recTrans)
    {
        var screenSize = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();
        var persentToPix = recTrans.anchorMin;
        persentToPix.x *= screenSize.x;
        persentToPix.y *= screenSize.y;
        persentToPix += recTrans.offsetMin;
        var pix2 = recTrans.anchorMax;
        pix2.x *= screenSize.x;
        pix2.y *= screenSize.y;
        pix2 += recTrans.offsetMax;
    }
}
