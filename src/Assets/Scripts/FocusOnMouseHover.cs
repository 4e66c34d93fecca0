/*
 * Responds to cursor focus on a world object. When focus starts and the object is not inactive, it
 * asks RoomFocusManager to focus this object's type, slows the left-stick cursor speed, registers
 * itself as the hovered element and shows its highlight ring. Focus end reverses the focus and the
 * stick speed. SetInactive switches the BoxCollider and the listed objects together.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class FocusOnMouseHover : WorldCollider
{
    [SerializeField] private RoomFocusManager.FocussableObjectType focussableObject;
    public bool inactive;
    public GameObject highlightRing;
    public List<GameObject> disableWhenInactive;

    public override void HandleFocusStart()
    {
        if (!inactive)
        {
            ManagerUtility.GetManager<RoomFocusManager>().FocusNewObject(focussableObject);
            cursorManager.SlowLeftStickSensitivity(true);
            cursorManager.ToggleHoveredElement(true, this);
            highlightRing.SetActive(true);
        }
    }

    public override void HandleFocusEnd()
    {
        if (!inactive)
        {
            ManagerUtility.GetManager<RoomFocusManager>().UnfocusAll();
            cursorManager.SlowLeftStickSensitivity(false);
        }

        // The ring is hidden even when inactive, so an object made inactive while focused does not
        // keep its ring showing.
        highlightRing.SetActive(false);
    }

    public void SetInactive(bool _inactive)
    {
        inactive = _inactive;
        GetComponent<BoxCollider>().enabled = !inactive;

        foreach (var o in disableWhenInactive)
        {
            o.SetActive(!inactive);
        }
    }
}
