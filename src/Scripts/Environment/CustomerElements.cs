/*
 * Holds the scene references for one customer NPC and passes calls on to them. It switches the
 * colliders, speech bubble, floating card, floating tag, heart and debug text on or off. Collider
 * setup data and message text come from the caller or from manager lookups.
 */
using KkUtilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = System.Random;

public class CustomerElements : MonoBehaviour
{
    public string npcName;


    public List<GameObject> colliders;
    public BasicScaleAnimate bopAnimation;
    public GameObject heart, sprite, shadow, speechBubble;
    public NpcSpeechBubbleHandler tooExpensive;

    public GameObject floatingCard;
    public GameObject floatingTag;
    public GameObject reputationIndicator;

    public WorldObjectAnimate cardScaleUpAnim;

    public ParticleSystem footDust;
    public CustomerEmoter customerEmoter;

    public TextMeshPro debugText;
    
    public List<ControllerButtonUiElement> controllerButtonUiElements;

    public void EnableCollider(CustomerManager customerManager, Types.CustomerInStore customer, Types.WaypointGoalType waypointGoalType)
    {

        // Only the first collider is switched on here; the others keep their current active state,
        // though every entry is still configured below.
        colliders[0].SetActive(true);

        foreach(GameObject collider in colliders)
        {
            // Each entry needs a CustomerCollider component, because GetComponent returns null
            // otherwise and the call throws.
            collider.GetComponent<CustomerCollider>().SetUpCollider(customerManager, customer, waypointGoalType);
        }
        
    }

    public void DisableCollider()
    {

        foreach (GameObject collider in colliders)
        {
            collider.SetActive(false);
        }
    }

    public void ToggleSpeechBubble(bool toggle)
    {
        speechBubble.SetActive(toggle);
        
    }

    public void ToggleDollarSign(bool toggle)
    {
    }

    public void TooExpensiveSpeechBubble()
    {

        // The line is localised before display; the same bubble handler also shows the set-release
        // message.
        tooExpensive.DisplayText(LocalisationUtility.GetLocalisation("On second thought...", false, false), false);

    }

    public void DisplayCurrentSetReleaseMessage()
    {
        tooExpensive.DisplayText(ManagerUtility.GetManager<SetReleaseManagers>().GetLocalisedMessageForCurrentSetRelease(), false);
    }

    public void ToggleFloatingCard(bool toggle)
    {
        floatingCard.SetActive(toggle);
    }

    public void SetFloatingCard(Types.PhysicalCard card)
    {
        floatingCard.GetComponent<WorldCardHandler>().SetCard(card);
    }

    public void ToggleFloatingTag(bool toggle)
    {
        floatingTag.SetActive(toggle);
    }

    public void SetFloatingTag(Types.Tag tag)
    {
        floatingTag.GetComponent<WorldTagHandler>().RenderTag(tag, false);
    }

    public void SetDebugText(string toSet)
    {

        // Text is written only in Production with deepDebug set and a text reference assigned;
        // every other case returns without changes.
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Production || !EnvironmentUtility.deepDebug || debugText == null)
        {
            return;
        }

        // The parent object is activated so the text becomes visible.
        debugText.transform.parent.gameObject.SetActive(true);
        debugText.text = toSet;
    }

    public void StartHeartEffect()
    {

        // Only turns the heart on; nothing in this class turns it off.
        heart.SetActive(true);

    }

}
