/*
 * Keeps the designer-set talking, scheduled and task-based NPC lists, plus NPCs generated at Awake
 * from pools of names and animation sets. Awake numbers every NPC from one counter in that order.
 * For example, 3 talking, 2 scheduled and 1 task-based NPC get ids 0–2, 3–4 and 5, and generated
 * NPCs start at 6. Lookups search the lists by name, and saving and loading store each named NPC's
 * hearts and flavour index, found again by id and customer type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NPCUtility : MonoBehaviour
{
    public enum CustomerType
    {
        DynamicCustomer,
        ScheduledCustomer,
        TaskBasedCustomer,
        GeneratedCustomer
    }

    [Serializable]
    public class AnimationStateParent
    {
        public List<CustomerAnimation.AnimationState> animationStates;
        public string footstepSound;
    }

    [Serializable]
    public class NPC
    {
        public string name;
        public GameObject prefab;
        public Sprite portrait;
        public Sprite cgiPortrait;
        public Vector2 cgiPortraitOffset;
        public Vector2 cgiPortraitOffsetFinalBlow;
        public int nHearts;
        public bool partyGoer;
        public string footstepSound;
        public float speed = 2f;
        public float slowSpeedModifier = 0.5f;
        /// <summary>
        /// GetCurrentSpeed multiplies speed by this; with the defaults, slow speed is 2 × 0.5 = 1.
        /// </summary>
        public float currentSpeedModifier = 1f;

        // Set by NPCUtility when the scene starts, or when the NPC is generated
        public int Id { get; set; }
        public CustomerType CustomerType { get; set; }
        /// <summary>
        /// Saved and loaded with the NPC; a value of 0 makes FirstEncounter true.
        /// </summary>
        public int LastFlavourTextIndex { get; set; }
        // Only generated NPCs carry their own animations; the others use their prefab's
        public List<CustomerAnimation.AnimationState> AnimationStates { get; set; }

        public Sprite GetPortrait(bool cardGameIsland)
        {
            return cardGameIsland ? cgiPortrait : portrait;
        }

        public string GetLocalisedName()
        {
            return LocalisationUtility.GetLocalisation(name);
        }

        // The first flavour event introduces the NPC
        public bool FirstEncounter()
        {
            return LastFlavourTextIndex == 0;
        }

        public float GetCurrentSpeed()
        {
            return speed * currentSpeedModifier;
        }

        public void ToggleSlowSpeed(bool slow)
        {
            currentSpeedModifier = slow ? slowSpeedModifier : 1f;
        }
    }

    public List<NPC> talkingNpcs;
    public List<NPC> scheduledNpcs;
    public List<NPC> taskBasedNpcs;

    [Header("Generated NPCs")]
    public GameObject generatedNpcPrefab;
    public List<string> generatedNpcNames;
    public List<AnimationStateParent> generatedNpcAnimationStates;
    public int nGeneratedNpcs;

    private List<NPC> generatedNpcs = new List<NPC>();
    private List<string> namesToChooseFrom;
    private List<AnimationStateParent> animationStatesToChooseFrom;
    private int nextId = 0;

    void Awake()
    {
        // The order of these calls fixes the ids, and LoadSavedNpcs relies on them, so reordering
        // or resizing the lists changes which saved record matches which NPC.
        SetUpNpcs(talkingNpcs, CustomerType.DynamicCustomer);
        SetUpNpcs(scheduledNpcs, CustomerType.ScheduledCustomer);
        SetUpNpcs(taskBasedNpcs, CustomerType.TaskBasedCustomer);

        for (int i = 0; i < nGeneratedNpcs; i++)
        {
            RandomlyGenerateNPC();
        }
    }

    void SetUpNpcs(List<NPC> npcs, CustomerType customerType)
    {
        foreach (NPC npc in npcs)
        {
            npc.Id = nextId++;
            npc.CustomerType = customerType;
        }
    }

    List<NPC> GetNamedNpcs()
    {
        // Builds a new list on each call and leaves out generated NPCs.
        return talkingNpcs.Concat(scheduledNpcs).Concat(taskBasedNpcs).ToList();
    }

    public NPC GetNpcFromName(string npcName)
    {
        // Named NPCs are searched before generated ones, so a generated NPC sharing a named NPC's
        // name is not returned.
        return GetNamedNpcs().Concat(generatedNpcs).FirstOrDefault(n => n.name == npcName);
    }

    public NPC GetScheduledNPCFromName(string npcName)
    {
        // Find returns null when no NPC in the list has that name.
        return scheduledNpcs.Find(n => n.name == npcName);
    }

    public NPC GetTaskBasedNPCFromName(string npcName)
    {
        return taskBasedNpcs.Find(n => n.name == npcName);
    }

    /// <summary>
    /// Finds the active NPC object in the scene whose name holds the given name (spawned copies of a prefab are named after it)
    /// </summary>
    public GameObject GetNpcInStoreFromName(string npcName)
    {
        foreach (var found in FindObjectsOfType(typeof(CustomerElements)))
        {
            GameObject npcObject = ((CustomerElements)found).gameObject;
            // A substring match on object names, so the first matching object wins; for example,
            // "Ann" also matches an object named "Anna(Clone)".
            if (npcObject.name.Contains(npcName))
            {
                return npcObject;
            }
        }

        return null;
    }

    public NPC GetGeneratedNpc()
    {
        return RandomUtility.SelectRandomElementFromList(generatedNpcs);
    }

    public List<NPC> GetGeneratedNpcs()
    {
        // Returns a copy, so callers can't add to or remove from the internal list.
        return new List<NPC>(generatedNpcs);
    }

    public NPC GetTalkingNpc()
    {
        return RandomUtility.SelectRandomElementFromList(talkingNpcs);
    }

    // The customer the player gets on best with joins them at the beach
    public NPC GetNpcForBeachScene()
    {
        // OrderByDescending keeps list order among ties, so equal hearts go to the NPC listed
        // first; First needs at least one talking NPC.
        return talkingNpcs.OrderByDescending(n => n.nHearts).First();
    }

    public NPC RandomlyGenerateNPC()
    {
        // The working pools are refilled from copies of the designer lists when missing or empty,
        // so taking entries from the pools leaves the designer lists unchanged.
        if (namesToChooseFrom == null || namesToChooseFrom.Count == 0)
        {
            namesToChooseFrom = new List<string>(generatedNpcNames);
        }

        if (animationStatesToChooseFrom == null || animationStatesToChooseFrom.Count == 0)
        {
            animationStatesToChooseFrom = new List<AnimationStateParent>(generatedNpcAnimationStates);
        }

        // The name and the animation set come from separate pools, so they are paired at random.
        AnimationStateParent animationStates = RandomUtility.PopRandomElementFromList(animationStatesToChooseFrom);

        NPC npc = new NPC
        {
            name = RandomUtility.PopRandomElementFromList(namesToChooseFrom),
            prefab = generatedNpcPrefab,
            AnimationStates = animationStates.animationStates,
            footstepSound = animationStates.footstepSound,
            Id = nextId++,
            CustomerType = CustomerType.GeneratedCustomer
        };

        generatedNpcs.Add(npc);
        return npc;
    }

    public Dictionary<NPC, List<Types.NpcScript>> GetScriptsForDay(int day)
    {
        Dictionary<NPC, List<Types.NpcScript>> scriptsForDay = new Dictionary<NPC, List<Types.NpcScript>>();

        foreach (NPC npc in scheduledNpcs)
        {
            List<Types.NpcScript> scripts = npc.prefab.GetComponent<ScriptedNpcSchedule>().GetScriptsForDay(day);
            // Scheduled NPCs with no scripts for the day are left out, so every key in the result
            // has at least one script.
            if (scripts.Count > 0)
            {
                scriptsForDay.Add(npc, scripts);
            }
        }

        return scriptsForDay;
    }

    public SaveUtility.SavedNpc[] GetSavedNpcs()
    {
        // Only named NPCs are saved, because generated ones are made again at each Awake.
        return GetNamedNpcs().Select(n => new SaveUtility.SavedNpc
        {
            id = n.Id,
            lastFlavourTextIndex = n.LastFlavourTextIndex,
            nHearts = n.nHearts,
            customerType = n.CustomerType
        }).ToArray();
    }

    public void LoadSavedNpcs(SaveUtility.SavedNpc[] savedNpcs)
    {
        List<NPC> namedNpcs = GetNamedNpcs();

        foreach (SaveUtility.SavedNpc savedNpc in savedNpcs)
        {
            // Matches by id and customer type, which stay the same between runs only while the
            // three lists keep their order and sizes. Only the flavour index and hearts are
            // restored.
            NPC npc = namedNpcs.Find(n => n.Id == savedNpc.id && n.CustomerType == savedNpc.customerType);
            npc.LastFlavourTextIndex = savedNpc.lastFlavourTextIndex;
            npc.nHearts = savedNpc.nHearts;
        }
    }
}
