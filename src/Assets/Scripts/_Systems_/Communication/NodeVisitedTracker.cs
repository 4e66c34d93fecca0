using System.Collections.Generic;
using Yarn;
using Yarn.Unity;
using UnityEngine;

/// <summary>
/// This component allows us to track which nodes have been visited. Make sure to add it to
/// the game's scene before any nodes are run 
/// </summary>
public class NodeVisitedTracker : MonoBehaviour
{

    [SerializeField]
    private DialogueRunner dialogueRunner;

    private HashSet<string> _visitedNodes = new HashSet<string>();

    void Start()
	{
        // "visited" takes one node name. It returns true only if NodeComplete received that exact,
        // case-sensitive name. The set is never cleared, and repeated names are stored once.
        this.dialogueRunner.RegisterFunction("visited", 1, (Value[] parameters) =>
        {
            Value nodeName = parameters[0];
            return _visitedNodes.Contains(nodeName.AsString);
        });
	}

    public void NodeComplete(string nodeName)
    {
        _visitedNodes.Add(nodeName);
    }
}
