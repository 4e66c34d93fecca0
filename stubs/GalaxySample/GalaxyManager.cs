// Stand-in for the GOG Galaxy SDK sample: GalaxyManager, the singleton that lives across scenes and holds the stats and achievements.
// No GOG client runs here, so achievements are kept in memory.
using UnityEngine;

public class GalaxyManager : MonoBehaviour
{
    public static GalaxyManager Instance { get; private set; }

    public GalaxyStatsAndAchievements StatsAndAchievements { get; private set; }

    private void Awake()
    {
        Instance = this;
        StatsAndAchievements = new GalaxyStatsAndAchievements();
        DontDestroyOnLoad(gameObject);
    }
}
