// Stand-in for the GOG Galaxy SDK sample: the stats and achievements of the signed-in user, kept in memory; an achievement set is printed.
using System.Collections.Generic;

public class GalaxyStatsAndAchievements
{
    private readonly HashSet<string> achievements = new HashSet<string>();

    public void SetAchievement(string achievementID)
    {
        achievements.Add(achievementID);
        System.Console.WriteLine("GOG achievement set: " + achievementID);
    }

    public void ResetStatsAndAchievements()
    {
        achievements.Clear();
    }
}
