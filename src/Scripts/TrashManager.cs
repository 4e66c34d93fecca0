/*
 * Tracks the trash colliders in the room and the clicks each one still needs, plays brush sounds,
 * and decides when a click clears a pile. Each collider is linked back to this manager in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrashManager : MonoBehaviour
{
    private AudioManager audioManager;
    public List<TrashCollider> trashColliders;
    private Dictionary<TrashCollider, int> trashCollidersClicksLeft;

    private const bool spawnTrash = false;
    private bool firstClicksToClean = true;
    private int minClicksToClean = 1;
    private int maxClicksToClean = 1;
    public int ClicksToClean
    {
        get
        {
            return Random.Range(minClicksToClean, maxClicksToClean);
        }
    }

    /// <summary>
    /// Every listed collider starts with zero clicks left and is given this manager, so its clicks
    /// reach TrashClicked.
    /// </summary>
    private void Awake()
    {
        trashCollidersClicksLeft = new Dictionary<TrashCollider, int>();
        audioManager = ManagerUtility.GetManager<AudioManager>();
        trashColliders.ForEach((TrashCollider tc) =>
        {
            trashCollidersClicksLeft.Add(tc, 0);
            tc.AssignManager(this);
        });
    }

    public void StartGame()
    {
        //Spawn initial trash
        int numberOfStartingTrash = 3;
        for (int i = 0; i < numberOfStartingTrash; i++) SpawnTrash();
    }

    /// <summary>
    /// Each click lowers the count. A pile clears when its count reaches exactly zero, or on the
    /// first click handled since this manager was created, whatever the count. A cleared pile's
    /// count is reset to zero.
    /// </summary>
    public void TrashClicked(TrashCollider colliderClicked)
    {
        trashCollidersClicksLeft[colliderClicked]--;

        if (trashCollidersClicksLeft[colliderClicked] == 0 || firstClicksToClean)
        {
            trashCollidersClicksLeft[colliderClicked] = 0;
            firstClicksToClean = false;
            audioManager.PlayGlobalSound("BrushFinish");
            colliderClicked.HandleClickDestroyed();
        }
        else
        {
            audioManager.PlayGlobalSound("BrushShort");
            colliderClicked.HandleClickNotDestroyed();
        }
    }

    public void StartNewTurn()
    {
        // Gives an 80% chance per turn: SpawnTrash runs when the draw in 0 to 1 falls below 0.8.
        float chanceToSpawn = 0.8f;
        float random = Random.Range(0f, 1f);
        if (random < chanceToSpawn) SpawnTrash();
    }

    private void SpawnTrash()
    {
    }
}
