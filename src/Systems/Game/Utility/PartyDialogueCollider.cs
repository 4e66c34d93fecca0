/*
 * A world collider that starts a party dialogue when selected. SetupCollider must be called first
 * to supply the script, the character name, the bop animation and the release manager. After
 * selection the object deactivates, so it fires only once until it is re-enabled.
 */
using UnityEngine;

public class PartyDialogueCollider : WorldCollider
{
    Types.NpcScript scriptForCollider;
    string primaryCharacterName;
    SetReleaseManagers releaseManagers;
    BasicScaleAnimate npcBop;
    
    public Yarn.Unity.DialogueCameraPositionState cameraPosition;


    public override void HandleSelection()
    {
        base.HandleSelection();

        releaseManagers.StartPartyDialogue(scriptForCollider, primaryCharacterName, npcBop, cameraPosition);
        
        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// The values stored here are passed unchanged to StartPartyDialogue when the collider is
    /// selected.
    /// </summary>
    public void SetupCollider(Types.NpcScript _script, string _primaryName, BasicScaleAnimate _npcBop, SetReleaseManagers _releaseManagers)
    {
        this.releaseManagers = _releaseManagers;
        scriptForCollider = _script;
        primaryCharacterName = _primaryName;
        npcBop = _npcBop;
    }
}
