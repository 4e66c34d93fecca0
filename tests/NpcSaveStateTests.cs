/*
 * Checks that each NPC's hearts and last flavour-text index survive a save and load. The values
 * are set on one registry's NPCs and exported with GetSavedNpcs. A second registry, built the same
 * way, imports them with LoadSavedNpcs, and every NPC is compared by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // What the save keeps of each named NPC comes back onto the NPCs of a new scene, matched by id.
    public class NpcSaveStateTests
    {
        // A registry as a scene holds it: the lists set first, then Awake numbers the NPCs
        static NPCUtility Registry()
        {
            var go = new GameObject("NPCUtility");
            // The object stays inactive while the three lists are filled, so Awake waits until
            // SetActive(true) and then sees all of them; adding the component to an active object
            // would run Awake at once, on empty lists.
            go.SetActive(false);
            var registry = go.AddComponent<NPCUtility>();
            registry.talkingNpcs = new List<NPCUtility.NPC> { new NPCUtility.NPC { name = "Ava" }, new NPCUtility.NPC { name = "Dot" } };
            registry.scheduledNpcs = new List<NPCUtility.NPC> { new NPCUtility.NPC { name = "Ben" } };
            registry.taskBasedNpcs = new List<NPCUtility.NPC> { new NPCUtility.NPC { name = "Cal" } };
            go.SetActive(true);
            return registry;
        }

        [Fact]
        public void HeartsAndFlavourIndexComeBackById()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.Reset(dataPath);
            // Ava and Dot are talking NPCs, Ben is scheduled and Cal is task-based, so each of the
            // three lists has an NPC with its own pair of values.
            var expected = new Dictionary<string, (int hearts, int flavour)> { { "Ava", (3, 2) }, { "Dot", (0, 0) }, { "Ben", (1, 4) }, { "Cal", (5, 1) } };

            NPCUtility played = Registry();
            foreach (var npc in expected)
            {
                played.GetNpcFromName(npc.Key).nHearts = npc.Value.hearts;
                played.GetNpcFromName(npc.Key).LastFlavourTextIndex = npc.Value.flavour;
            }
            SaveUtility.SavedNpc[] saved = played.GetSavedNpcs();
            // With the order reversed, a loader that matched entries by position would give Ava's
            // values to Cal; only a match by id passes.
            Array.Reverse(saved);

            NPCUtility loaded = Registry();
            loaded.LoadSavedNpcs(saved);

            foreach (var npc in expected)
            {
                Assert.Equal(npc.Value.hearts, loaded.GetNpcFromName(npc.Key).nHearts);
                Assert.Equal(npc.Value.flavour, loaded.GetNpcFromName(npc.Key).LastFlavourTextIndex);
            }
        }
    }
}
