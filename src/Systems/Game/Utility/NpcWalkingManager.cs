/*
 * Moves NPC models in straight lines towards target points at each NPC's current speed, and swaps
 * walking animations for the matching idle pose when they arrive. StartWalkingTowardsPoint
 * registers a walker and starts its walk animation. Update steps every walker each frame and drops
 * those that come within 0.1 units of their goal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NpcWalkingManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a moving model with its NPC data and a fixed world-space goal.
    /// </summary>
    public class CurrentlyWalkingNpc
    {
        public GameObject model;
        public Vector3 goal;
        public NPCUtility.NPC npc;
    }

    List<CurrentlyWalkingNpc> currentlyWalkingNpcs = new List<CurrentlyWalkingNpc>();
    
    public void StartWalkingTowardsPoint(GameObject npc, Transform point, CustomerAnimation.AnimationType walkType)
    {
        CurrentlyWalkingNpc currentlyWalkingNpc = new CurrentlyWalkingNpc();
        currentlyWalkingNpc.model = npc;
        
      
        // The NPC data is found by the name stored on the model's CustomerElements, and its speed
        // is read from that data every frame.
        currentlyWalkingNpc.npc = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(npc.GetComponent<CustomerElements>().npcName);
        
        // The goal is copied from the point's position at call time, so the walker does not follow
        // the point if it moves later.
        currentlyWalkingNpc.goal = point.position;
        
        
        currentlyWalkingNpcs.Add(currentlyWalkingNpc);
        
        npc.GetComponent<CustomerAnimation>().SetAnimation(walkType);
    }

    void Update()
    {
        // Finished walkers are gathered first and removed after the loop, because removing from a
        // list during foreach throws.
        List<CurrentlyWalkingNpc> finishedWalkingNpcs = new List<CurrentlyWalkingNpc>();
        
        foreach (var n in currentlyWalkingNpcs)
        {
            // MoveTowards never overshoots; for example, a speed of 2 at 0.016 s per frame moves
            // 0.032 units.
            var newPos = Vector3.MoveTowards(n.model.transform.position, n.goal, n.npc.GetCurrentSpeed() * Time.deltaTime);
            n.model.transform.position = newPos;
            
            if (Vector3.Distance(n.model.transform.position, n.goal) <= .1f)
            {
                finishedWalkingNpcs.Add(n);
                
                // Only the forward and backward walks switch to an idle pose; any other animation
                // is left playing.
                switch(n.model.GetComponent<CustomerAnimation>().CurrentState.type)
                {
                    case CustomerAnimation.AnimationType.WalkingForward:
                        n.model.GetComponent<CustomerAnimation>().SetAnimation(CustomerAnimation.AnimationType.IdleForward);
                        break;
                    case CustomerAnimation.AnimationType.WalkingBackward:
                        n.model.GetComponent<CustomerAnimation>().SetAnimation(CustomerAnimation.AnimationType.IdleBackward);
                        break;
                }
            }
        }
        
        // Remove all the finished walking npcs
        currentlyWalkingNpcs.RemoveAll(n => finishedWalkingNpcs.Contains(n));
    }
}
