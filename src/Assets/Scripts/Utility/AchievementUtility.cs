/*
 * Keeps a fixed table of achievements, each tied to one AchievementCondition, and turns a reached
 * condition into an unlock. Initialize localises the display text once. CompleteAchievement finds
 * the matching entry and sets its in-memory achieved flag. Only in the Release environment does it
 * then forward the entry's apiName to Steam and GOG, each call inside its own try/catch so a
 * failure on one platform does not stop the other. The table and flags are static and shared by
 * all callers for the session, and ResetUserStats clears the platform records without touching
 * those flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

public static class AchievementUtility
{
    /// <summary>
    /// Makes Initialize localise the table at most once; because Localise needs the localisation
    /// utility ready, Initialize inherits that ordering requirement.
    /// </summary>
    private static bool initialized = false;

    public static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        LocaliseAchievements();
        
        initialized = true;
    }

    /// <summary>
    /// Holds 19 entries, one per AchievementCondition value. CompleteAchievement takes the first
    /// entry with a matching condition, so a condition listed twice would only ever unlock the
    /// first. DebugUnlockNextAchievement walks this list order, not the enum order. apiName is the
    /// key sent to the platforms, while name and description serve as localisation lookup keys.
    /// </summary>
    static private List<Achievement> achievements = new List<Achievement>()
    {
        new Achievement()
        {
            apiName = "TheBigBooks",
            name = "The Big Books",
            description = "Collect the Legendary Card 'Knowledge'",
            condition = AchievementCondition.LegendaryKnowledge
        },
        new Achievement()
        {
            apiName = "TheBigGallahs",
            name = "The Big Gallahs",
            description = "Collect the Legendary Card 'Friendship'",
            condition = AchievementCondition.LegendaryFriendship
        },
        new Achievement()
        {
            apiName = "TheBigSapphireRing",
            name = "The Big Sapphire Ring",
            description = "Collect the Legendary Card 'Vanity'",
            condition = AchievementCondition.LegendaryVanity
        },
        new Achievement()
        {
            apiName = "TheBigBanana",
            name = "The Big Banana",
            description = "Collect the Legendary Card 'Hunger'",
            condition = AchievementCondition.LegendaryHunger
        },
        new Achievement()
        {
            apiName = "TheBigThumbsUp",
            name = "The Big Thumbs Up",
            description = "Collect the Legendary Card 'Fairness'",
            condition = AchievementCondition.LegendaryFairness
        },
        new Achievement()
        {
            apiName = "TheBigDice",
            name = "The Big Dice",
            description = "Collect the Legendary Card 'Karma'",
            condition = AchievementCondition.LegendaryKarma
        },
        new Achievement()
        {
            apiName = "TheBigDeckChair",
            name = "The Big Deck Chair",
            description = "Read 100 news events",
            condition = AchievementCondition.ReadNewsEvents
        },
        new Achievement()
        {
            apiName = "TheBigGoldNugget",
            name = "The Big Gold Nugget",
            description = "Fill your binder with shiny cards",
            condition = AchievementCondition.BinderShinies
        },
        new Achievement()
        {
            apiName = "TheBigBogan",
            name = "The Big Bogan",
            description = "Run your store into the ground",
            condition = AchievementCondition.FailState
        },
        new Achievement()
        {
            apiName = "TheBigHand",
            name = "The Big Hand",
            description = "Have 50 cards in inventory",
            condition = AchievementCondition.CardsInInventory
        },
        new Achievement()
        {
            apiName = "TheBigSanta",
            name = "The Big Santa",
            description = "Sell 30 cards in a clearance sale",
            condition = AchievementCondition.SellCardsInClearance
        },
        new Achievement()
        {
            apiName = "TheBigBeerCan",
            name = "The Big Beer Can",
            description = "Get a new door",
            condition = AchievementCondition.NewDoor
        },
        new Achievement()
        {
            apiName = "TheBigBull",
            name = "The Big Bull",
            description = "Make a 300% profit on a card",
            condition = AchievementCondition.BigProfits
        },
        new Achievement()
        {
            apiName = "TheBigTeddyBear",
            name = "The Big Teddy Bear",
            description = "Max your store's reputation",
            condition = AchievementCondition.MaxReputation
        },
        new Achievement()
        {
            apiName = "TheBigHeadphones",
            name = "The Big Headphones",
            description = "https://playlist.example/secret-soundtrack Discover the secret KK soundtrack",
            condition = AchievementCondition.SecretPlaylist
        },
        new Achievement()
        {
            apiName = "TheBigPowerfulOwl",
            name = "The Big Powerful Owl",
            description = "Collect all 6 Legendary Cards",
            condition = AchievementCondition.AllLegendaries
        },
        new Achievement()
        {
            apiName = "TheBigBananas",
            name = "The Big Bananas",
            description = "Reach the end of Card Game Island",
            condition = AchievementCondition.CgiVictory
        },
        new Achievement()
        {
            apiName = "TheBigKnight",
            name = "The Big Knight",
            description = "Reach the end of Card Game Island using all Legendaries",
            condition = AchievementCondition.CgiVictoryAllLegendaries
        },
        new Achievement()
        {
            apiName = "TheBigCheese",
            name = "The Big Cheese",
            description = "Reach a King of Games Rank Streak of 7 or more",
            condition = AchievementCondition.RankStreak
        },
    };

    [Serializable]
    public class Achievement
    {
        /// <summary>
        /// Passed unchanged to SetAchievement on both Steam and GOG.
        /// </summary>
        public string apiName;
        /// <summary>
        /// name and description keep the source text; Localise writes the translated copies into
        /// the localised fields.
        /// </summary>
        public string name;
        public string description;
        /// <summary>
        /// Starts false; within this class it is only ever set, never cleared, even by
        /// ResetUserStats.
        /// </summary>
        public bool achieved;
        public AchievementCondition condition;
        public string localisedName;
        public string localisedDescription;

        /// CALL ONCE AFTER LOCALISATION UTILITY HAS INITIALISED
        public void Localise()
        {
            // Both fields are overwritten on each call, so a repeated call just repeats the
            // lookup.
            localisedName = LocalisationUtility.GetLocalisation(name);
            localisedDescription = LocalisationUtility.GetLocalisation(description);
        }
    }
    
    public enum AchievementCondition
    {
        LegendaryKnowledge,
        LegendaryFriendship,
        LegendaryVanity,
        LegendaryHunger,
        LegendaryFairness,
        LegendaryKarma,
        ReadNewsEvents,
        BinderShinies,
        FailState,
        CardsInInventory,
        SellCardsInClearance,
        NewDoor,
        BigProfits,
        MaxReputation,
        SecretPlaylist,
        AllLegendaries,
        RankStreak,
        CgiVictory,
        CgiVictoryAllLegendaries
    }
    
    /// <summary>
    /// Reached only through Initialize, behind the initialized flag.
    /// </summary>
    private static void LocaliseAchievements()
    {
        foreach (var a in achievements)
        {
            a.Localise();
        }
    }

    /// <summary>
    /// The flag is set before any platform call. So the entry counts as achieved locally in
    /// non-Release environments and even when both platform calls fail.
    /// </summary>
    public static void CompleteAchievement(AchievementCondition condition)
    {
        // Returns the first entry in table order whose condition matches; each condition appears
        // once in the table.
        var matchingAchievement = achievements.FirstOrDefault(a => a.condition == condition);
        if (matchingAchievement == null)
        {
            Debug.LogError("Achievement not found for condition: " + condition);
        }
        
        matchingAchievement.achieved = true;

        // Only the Release environment reports to the platforms; elsewhere only the in-memory flag
        // changes.
        if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Release)
        {
            CompleteSteamAchievement(matchingAchievement);
            CompleteGogAchievement(matchingAchievement.apiName);
        }
    }

    private static bool gogAchievementsInitialized = false;

    /// <summary>
    /// Sends only SetAchievement to GOG; unlike the Steam path there is no separate store call
    /// here.
    /// </summary>
    private static void CompleteGogAchievement(string apiKey)
    {
        try
        {
            GalaxyManager.Instance.StatsAndAchievements.SetAchievement(apiKey);
        }
        catch (Exception e)
        {
            // Failures are logged only outside debug builds; in a debug build the exception is
            // caught and dropped silently.
            if (!Debug.isDebugBuild)
            {
                Debug.LogError("Failed to log achievement to GOG: " + apiKey + " , " + e.Message);
            }
        }
    }

    private static void CompleteSteamAchievement(Achievement matchingAchievement)
    {
        try
        {
            // SetAchievement changes the local Steam state and StoreStats then submits it, so
            // dropping the second call would leave the unlock unsent.
            SteamUserStats.SetAchievement(matchingAchievement.apiName);
            SteamUserStats.StoreStats();
        }
        catch (Exception e)
        {
            if (!Debug.isDebugBuild)
            {
                // Logs the condition rather than the apiName that the GOG path logs.
                Debug.LogError("Failed to log achievement to steam: " + matchingAchievement.condition + " , " + e.Message);
            }
        }
    }

    //Used for debugging achievements/steam integration
    public static void DebugUnlockNextAchievement()
    {
        // Picks the first not-yet-achieved entry in table order, e.g. TheBigBooks in a fresh
        // session, and does nothing once every flag is set. It goes through CompleteAchievement,
        // so the platforms are only touched in Release.
        var matchingAchievement = achievements.FirstOrDefault(a => a.achieved == false);
        if (matchingAchievement != null)
        {
            CompleteAchievement(matchingAchievement.condition);
        }
    }

    /// <summary>
    /// Resets Steam first, then GOG; each step catches its own exceptions, so a Steam failure still
    /// lets the GOG reset run.
    /// </summary>
    public static void ResetUserStats()
    {
        ResetSteamStats();
        ResetGogStats();
    }

    private static void ResetGogStats()
    {
        try
        {
            GalaxyManager.Instance.StatsAndAchievements.ResetStatsAndAchievements();
        }
        catch (Exception e)
        {
            // Reset failures go to the plain log in every build type, unlike the unlock paths.
            Debug.Log("Failed to reset GOG stats: " + e);
        }
    }

    private static void ResetSteamStats()
    {
        try
        {
            // The true argument asks Steam to clear achievements along with stats; StoreStats then
            // commits the reset.
            SteamUserStats.ResetAllStats(true);
            SteamUserStats.StoreStats();
        }
        catch (Exception e)
        {
            Debug.Log("Failed to reset Steam stats: " + e);
        }
    }
}
