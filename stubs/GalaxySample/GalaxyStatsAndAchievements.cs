// Stand-in for the GOG Galaxy SDK sample: the stats and achievements of the signed-in user, kept in memory.
using System.Collections.Generic;

public class GalaxyStatsAndAchievements
{
    private readonly HashSet<string> achievements = new HashSet<string>();

    public void SetAchievement(string achievementID)
    {
        achievements.Add(achievementID);
    }

    public void ResetStatsAndAchievements()
    {
        achievements.Clear();
    }
}
