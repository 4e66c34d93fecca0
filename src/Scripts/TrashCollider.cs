/*
 * A clickable trash pile in the room: TrashManager enables it with one randomly chosen sprite, it
 * forwards each selection to the manager, and the manager decides whether a click shows light dust
 * or clears the pile with bigger effects and turns off its collider.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrashCollider : WorldCollider
{
    public GameObject spriteParent;

    public ParticleSystem dustParticlesClick;
    public ParticleSystem dustParticlesFinish;
    public ParticleSystem sparkleParticlesFinish;

    private TrashManager manager;

    public void AssignManager(TrashManager _manager)
    {
        manager = _manager;
    }

    /// <summary>
    /// Turns the collider back on and shows one random child of spriteParent. It assumes the other
    /// sprites are already hidden, as HandleClickDestroyed leaves them.
    /// </summary>
    public void EnableTrash()
    {
        GetComponent<BoxCollider>().enabled = true;

        List<GameObject> trashSprites = new List<GameObject>();
        foreach (Transform spriteTransform in spriteParent.transform)
        {
            trashSprites.Add(spriteTransform.gameObject);
        }
        RandomUtility.SelectRandomElementFromList(trashSprites)
            .SetActive(true);
    }

    public override void HandleSelection()
    {
        base.HandleSelection();
        manager.TrashClicked(this);
    }

    public void HandleClickNotDestroyed()
    {
        dustParticlesClick.Emit(3);
    }

    /// <summary>
    /// Hides every sprite and disables the collider, so the pile cannot be clicked again until
    /// EnableTrash runs.
    /// </summary>
    public void HandleClickDestroyed()
    {
        dustParticlesFinish.Emit(50);
        sparkleParticlesFinish.Emit(6);
        foreach (Transform child in spriteParent.transform)
        {
            child.gameObject.SetActive(false);
        }
        GetComponent<BoxCollider>().enabled = false;
    }
}
