/*
 * During gameplay, spawns a copy of toSpawn every frequencyToSpawn seconds at a random point
 * inside the box set by the two bound transforms. Each copy takes the rotation of
 * parentToSpawnUnder.
 */
using UnityEngine;

public class ObjectSpawner : MonoBehaviour
{
    public GameObject toSpawn;
    public float frequencyToSpawn;
    public Transform parentToSpawnUnder;
    [Space(20)]
    public Transform minSpawnBound;
    public Transform maxSpawnBound;


    float timer;

    void Update()
    {
        if (GameStateManager.gameState == GameStateManager.GameState.Gameplay)
        {
            timer += Time.deltaTime;

            if (timer >= frequencyToSpawn)
            {
                // Resetting to 0 drops any leftover time, so at most one object spawns per frame.
                timer = 0;
                Spawn();
            }
        }
    }

    void Spawn()
    {
        // Each axis is chosen independently between the two bounds' world positions.
        Vector3 spawnPoint = new Vector3(RandomUtility.Range(minSpawnBound.transform.position.x, maxSpawnBound.transform.position.x),
            RandomUtility.Range(minSpawnBound.transform.position.y, maxSpawnBound.transform.position.y),
            RandomUtility.Range(minSpawnBound.transform.position.z ,maxSpawnBound.transform.position.z));

        // The object is created under the min bound's parent and then moved under
        // parentToSpawnUnder.
        GameObject obj = Instantiate(toSpawn, spawnPoint, parentToSpawnUnder.rotation, minSpawnBound.transform.parent);
        obj.transform.parent = parentToSpawnUnder;
    }
}
