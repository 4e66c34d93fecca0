/*
 * Switches the visible arena dressing. EnableArena walks every mapping and activates its objects
 * only when the mapping's type equals the requested one, deactivating all others.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardGameArenaManagers : MonoBehaviour
{
    [Serializable]
    public enum ArenaType
    {
        Jungle,
        Castle,
        RugHouse,
        Beach,
        PicnicArea,
        Graveyard,
        JapaneseHouse,
        Lake
    }

    #region Variables
    [Serializable]
    public class ArenaTypeMapping
    {
        public ArenaType type;
        public List<GameObject> toEnableForArena;
    }

    public List<ArenaTypeMapping> mappings;
    #endregion

    #region Functionalities
    public void EnableArena(ArenaType type)
    {
        foreach (ArenaTypeMapping mapping in mappings)
        {
            // An object listed under several mappings ends up with whatever state the last mapping
            // that lists it applies.
            mapping.toEnableForArena.ForEach(g => g.SetActive(mapping.type == type));
        }
    }
    #endregion
}
