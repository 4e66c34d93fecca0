/*
 * Selecting the radio in the room switches RadioMusicManager to the next station after the base
 * WorldCollider selection handling.
 */
using UnityEngine;

public class RadioCollider : WorldCollider
{
    RadioMusicManager radioMusicManager;

    void Awake()
    {
        base.Awake();
        radioMusicManager = ManagerUtility.GetManager<RadioMusicManager>();
    }

    public override void HandleSelection()
    {
        base.HandleSelection();
        radioMusicManager.SwitchStation();
    }
}
