/*
 * Shows one unpacked pack item, which may hold a card, a tag and a decoration; at setup it hides
 * the parts for any that are null. Nothing reacts until CardInPlace records the resting pose.
 * After that, focus raises the item toward a hover point and enlarges it, and selecting it plays a
 * fly-off animation. The first frame of that animation grants the contents through the inventory,
 * tag and decoration managers. When the timer passes the curve's end, CloseMailItem is called and
 * the object destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using static Types;
using TMPro;


public class MailItem : WorldCollider
{
    private Vector3 flyOffPosition;
    private Vector3 startingPosition;
    private Vector3 positionDelta;

    private Vector3 startingSize = new Vector3(0.14f, 0.14f, 0.14f);
    private Vector3 sizeDelta;
    public Vector3 sizeWhenSelected;

    private Vector3 startingRotation = new Vector3(-8.72f, 329.72f, -48.875f);
    
    public AnimationCurve selectedAnimationCurve;
    private float selectedTimer = 0f;
    private float selectedTimerMax;
    private bool selected;
    private bool focussed;
    private MailManager mailManager;
    private PhysicalCard card;
    private Tag tag;
    private Decoration decoration;
    private PauseManager pauseManager;

    public List<GameObject> cardComponents;
    public List<GameObject> tagComponents;
    public List<GameObject> decorationComponents;

    private float hoverTowardsCameraTimer;
    private float hoverTowardsCameraTimerMax;
    private Vector3 focusHoverPosition;
    private Vector3 startingScale;
    
    public AnimationCurve hoverAnimationCurve;
    private bool cardInPlace;

    public override void HandleAwake()
    {
        base.HandleAwake();
        pauseManager = ManagerUtility.GetManager<PauseManager>();
    }

    /// <summary>
    /// Stores the item's position in the hover transform's local space, the fly-off point's world
    /// position, and the end times of both curves, which each need a key.
    /// </summary>
    public void SetUpElement(MailManager _mm, PhysicalCard cardToSet, Tag tagToSet, Decoration decorationToSet, Transform _flyOffPoint, GameObject manager, Transform _focusHoverPosition)
    {
        tag = tagToSet;
        decoration = decorationToSet;
        if (cardToSet == null)
        {
            cardComponents.ForEach(cc =>
            {
                cc.SetActive(false);
            });
        }

        if (tagToSet == null)
        {
            tagComponents.ForEach(tc =>
            {
                tc.SetActive(false);
            });
        }
        
        if (decorationToSet == null)
        {
            decorationComponents.ForEach(tc =>
            {
                tc.SetActive(false);
            });
        }
        focusHoverPosition = _focusHoverPosition.InverseTransformPoint(transform.position);
        inputManager = ManagerUtility.GetManager<InputManager>();
        flyOffPosition = _flyOffPoint.position;
        mailManager = _mm;

        selectedTimerMax = selectedAnimationCurve.keys[selectedAnimationCurve.keys.Length - 1].time;

        card = cardToSet;

        // Scale is reset to the fixed starting size whatever the prefab's own scale is.
        transform.localScale = startingSize;
        
        hoverTowardsCameraTimerMax = hoverAnimationCurve.keys[hoverAnimationCurve.keys.Length - 1].time;
    }


    public override void HandleUpdate()
    {
        if (pauseManager.paused)
        {
            return;
        }
        if (cardInPlace)
        {
            // The hover timer rises while focussed and unselected and falls otherwise, so losing
            // focus or being selected eases the item back down.
            HandleFocusAnimation(focussed && !selected ? (Time.deltaTime) : -1f*Time.deltaTime);
            if (!selected && focussed && inputManager.IsSelecting())
            {
                selected = true;
            }
        
            if (selected && selectedTimer < selectedTimerMax)
            {
                // A timer of exactly zero marks the first selected frame, so the contents are
                // granted only once.
                if (selectedTimer == 0f)
                {
                    SelectMailItem();
                }
                selectedTimer += Time.deltaTime;
            
                // The curve is sampled at the raw timer, so its last key time is also the fly-off
                // length; position and scale share one curve value.
                transform.position = startingPosition + (selectedAnimationCurve.Evaluate(selectedTimer) * positionDelta);
                transform.localScale = startingSize + (selectedAnimationCurve.Evaluate(selectedTimer) * sizeDelta);

                if (selectedTimer > selectedTimerMax)
                {
                    mailManager.CloseMailItem(card != null, decoration != null);
                    Destroy(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Captures the settled pose as the base for hovering; with a controller the item takes focus
    /// straight away.
    /// </summary>
    public void CardInPlace()
    {
        startingPosition = transform.localPosition;
        startingScale = transform.localScale;
        startingRotation = transform.localEulerAngles;
        cardInPlace = true;
        if (controllerManager.controllerActive)
        {
            StartFocus();
        }
    }
    
    private void HandleFocusAnimation(float timerAdjustment)
    {
        hoverTowardsCameraTimer += timerAdjustment;
        hoverTowardsCameraTimer = Mathf.Clamp(hoverTowardsCameraTimer, 0f, hoverTowardsCameraTimerMax);
        
        float curveVal = hoverAnimationCurve.Evaluate(hoverTowardsCameraTimer);
        
        // Offset runs along the vector from the hover point to the start, scaled by the curve
        // value.
        transform.localPosition = startingPosition + ((startingPosition - focusHoverPosition) * curveVal);
        // Scale grows with the curve: at a curve value of 1 the item is 3.5 times its resting
        // scale.
        transform.localScale = startingScale + (startingScale * curveVal * 2.5f);
    }
    private void SelectMailItem()
    {
        startingPosition = transform.position;
        positionDelta = flyOffPosition - startingPosition;
        // sizeDelta starts at zero, so it becomes minus startingSize, and fly-off scale is
        // startingSize times one minus the curve value, reaching zero at 1.
        sizeDelta -= startingSize;
        
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whoosh");

        if (card != null)
        {
            ManagerUtility.GetManager<InventoryManager>().AddCardToInventory(card, true, false); 
        }

        if (tag != null)
        {
            // Adds one owned tag and one notification ping per copy in the pack, so a tag with 3
            // copies triggers each call three times.
            for (int i = 0; i < tag.numberOfCopiesInPack; i++)
            {
                ManagerUtility.GetManager<TagManager>().ModifyOwnedTags(tag, true);
                ManagerUtility.GetManager<TagManager>().PingNotification();
            }
        }

        if (decoration != null)
        {
            ManagerUtility.GetManager<DecorationManager>().ClaimDecoration(decoration, false);
        }
    }

    public override void HandleFocusStart()
    {
        focussed = true;
    }

    public override void HandleFocusEnd()
    {
        focussed = false;
    }
}
