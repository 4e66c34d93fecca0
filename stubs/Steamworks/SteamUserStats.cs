// Stand-in for Steamworks.NET (Steam API): SteamUserStats. No Steam client runs here, so achievements are kept in memory:
// SetAchievement changes the local state, StoreStats stores it.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> achievements = new HashSet<string>();
        private static readonly HashSet<string> storedAchievements = new HashSet<string>();

        public static bool SetAchievement(string pchName)
        {
            achievements.Add(pchName);
            System.Console.WriteLine("Steam achievement set: " + pchName);
            return true;
        }

        public static bool StoreStats()
        {
            storedAchievements.Clear();
            storedAchievements.UnionWith(achievements);
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo)
            {
                achievements.Clear();
            }
            return true;
        }
    }
}
