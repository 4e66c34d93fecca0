/*
 * Controls which of Harry's scene objects is visible, one for each HarryState, and dresses them in
 * a costume each day. SelectHarryCostumeForDay takes costumes in list order, copies the chosen
 * costume's animation frames onto every mapped CustomerAnimation and sets the phone texture,
 * refilling its queue once the list is used up. SwitchHarryState hides every mapped object before
 * enabling the chosen one and restarting its animation. StartDialogue builds a fresh dialogue
 * event from the NpcScript whose starting node matches and hands it to the dialogue runner.
 */
using System;
using System.Collections.Generic;
using static Types;
using UnityEngine;
using Yarn.Unity;

public class HarryManager : MonoBehaviour
{
    /// <summary>
    /// Links a state to the object shown for it. Lookups use Find, so the first mapping for a state
    /// wins.
    /// </summary>
    [Serializable]
    public class HarryStateMapping
    {
        public HarryState state;
        public GameObject harryGameobject;
    }

    [Serializable]
    public class HarryCostume
    {
        public List<CustomerAnimation.AnimationState> animationStates;
        public Texture atPhoneSprite;
    }

    [Serializable]
    public enum HarryState { AtCounter, AtPhone, AtPartyGroup1, AtPartyGroup2, NextToGiuseppe, AtTableToBattle, AtTableForBoosterDraft, AtTableForTournament }

    private GameObject currentHarryGameobject;

    public GameObject atPhoneHarrySprite;

    public List<HarryStateMapping> harryStates;
    public List<HarryCostume> costumes;
    public List<NpcScript> scripts;

    private CustomerDialogue.DialogueEvent selectedDialogueEvent;

    /// <summary>
    /// Costumes left in the current cycle. It is null until the first call.
    /// </summary>
    private List<HarryCostume> availableCostumes;
    public void SelectHarryCostumeForDay()
    {
        // The queue is refilled from costumes when empty, so costumes must hold at least one
        // entry. With costumes A, B and C, the days run A, B, C, A, B, C.
        if (availableCostumes == null || availableCostumes.Count == 0)
        {
            availableCostumes = new List<HarryCostume>(costumes);
        }

        HarryCostume todaysCostume = availableCostumes[0];
        availableCostumes.RemoveAt(0);
        harryStates.ForEach((hs) =>
        {
            CustomerAnimation customerAnimation = hs.harryGameobject.GetComponent<CustomerAnimation>();
            if (customerAnimation != null)
            {
                customerAnimation.animationStates.ForEach((CustomerAnimation.AnimationState animationState) =>
                {
                    // Frames are matched by animation type, so each costume needs a state for
                    // every type that Harry's animations use.
                    CustomerAnimation.AnimationState list = todaysCostume.animationStates.Find((a) => a.type == animationState.type);
                    animationState.frames = list.frames;
                });
                
                // Only active objects restart now; inactive ones show the new frames when
                // SwitchHarryState next starts them.
                if (hs.harryGameobject.activeSelf)
                {
                    customerAnimation.StartAnimation(customerAnimation.startingState);
                }
            }
            
        });

        // The phone sprite is a separate mesh, so its texture is set on the material's _BaseMap
        // property rather than through frames.
        atPhoneHarrySprite.GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", todaysCostume.atPhoneSprite);
    }

    /// <summary>
    /// Unlike SwitchHarryState, this toggles only the counter object and leaves the other objects
    /// as they are.
    /// </summary>
    public void ToggleHarryAtCounter(bool toggle)
    {
        var mapping = harryStates.Find((h) => h.state == HarryState.AtCounter);
        GameObject la = mapping.harryGameobject;
        la.SetActive(toggle);
        currentHarryGameobject = la;
    }

    public void SwitchHarryState(HarryState toSwitch)
    {
        DisableAllHarries();
        
        var mapping = harryStates.Find((h) => h.state == toSwitch);
        GameObject la = mapping.harryGameobject;
        la.SetActive(true);
        CustomerAnimation r = la.GetComponent<CustomerAnimation>();
        if (r != null)
        {
            r.StartAnimation(la.GetComponent<CustomerAnimation>().startingState);
        }

        currentHarryGameobject = la;
    }

    public void DisableAllHarries()
    {
        foreach (HarryStateMapping harry in harryStates)
        {
            harry.harryGameobject.SetActive(false);
        }
    }

    public void SetHarryForStartOfTurn()
    {
        SwitchHarryState(HarryState.AtCounter);
    }

    /// <summary>
    /// startNode must match the starting node of one entry in scripts. The new event gets its own
    /// copy of the outcome list and an empty variable list, so the NpcScript's data is not changed.
    /// SolidifyEventVariables then derives the variables from the original event and the inventory.
    /// Only the first Yarn script is used, and its nodes are analysed before it is added and
    /// started.
    /// </summary>
    public void StartDialogue(string startNode)
    {
        NpcScript originalScript = scripts.Find((s) => s.dialogueEvent.startingNode == startNode);

        selectedDialogueEvent = new CustomerDialogue.DialogueEvent
        {
            dialogueEndSpecialEvent = originalScript.dialogueEvent.dialogueEndSpecialEvent,
            startingNode = originalScript.dialogueEvent.startingNode,
            dialogueVariables = new List<CustomerDialogue.DialogueVariable>(),
            outcomes = new List<CustomerDialogue.DialogueOutcome>(originalScript.dialogueEvent.outcomes)
        };

        ManagerUtility.GetManager<Yarn.Unity.DialogueUI>().AnalyseNodes(originalScript.dialogueEvent.potentialYarnScripts[0]);
        Dictionary<string, CustomerDialogue.DialogueVariable> solidifiedVariables = YarnUtility.SolidifyEventVariables(originalScript.dialogueEvent, selectedDialogueEvent, ManagerUtility.GetManager<InventoryManager>());

        ManagerUtility.GetManager<DialogueRunner>().Add(originalScript.dialogueEvent.potentialYarnScripts[0], originalScript.dialogueEvent.startingNode, solidifiedVariables, originalScript);

        ManagerUtility.GetManager<DialogueRunner>().StartDialogue(originalScript.dialogueEvent.startingNode, (CustomerDialogue)null, "Harry", UIStateManager.UIStateType.DialogueState, (GuiseppeManager)null, (BasicScaleAnimate)null);
    }
}
