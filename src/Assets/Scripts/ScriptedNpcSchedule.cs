/*
 * Holds the inspector list of scripted NPC visits and answers two lookups. One returns the scripts
 * whose day equals a turn number, ordered by timeToVisit, with ties keeping list order because
 * OrderBy is stable. The other returns the first script whose dialogue starts at a given node, or
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScriptedNpcSchedule : MonoBehaviour
{
    public List<Types.NpcScript> scripts;

    public List<Types.NpcScript> GetScriptsForDay(int turnNumber)
    {
        var result = new List<Types.NpcScript>();
        foreach (var script in scripts)
        {
            if (script.day == turnNumber)
            {
                result.Add(script);
            }
        }
        result = result.OrderBy(s => s.timeToVisit).ToList();
        return result;
    }

    public Types.NpcScript GetSpecificScript(string startingNode)
    {
        return scripts.Find(s => s.dialogueEvent.startingNode == startingNode);
    }
}
