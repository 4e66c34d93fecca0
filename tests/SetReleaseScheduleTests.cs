/*
 * Drives SetReleaseManagers over three sets and two release nights. The sets are swapped into the
 * static CardLibraryManager.GlobalSetList, and each night is stepped through by hand. After each
 * step the test checks the next set, the next and previous release days, and the latest released
 * sets. The real global list is restored in finally, because it is static and would otherwise
 * carry these sets into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // The release nights come in order; each releases the first unreleased set of the game's set order.
    public class SetReleaseScheduleTests
    {
        static Types.Set Set(int id)
        {
            // The card list is empty, since only the ids are ordered and released.
            return new Types.Set { id = id, name = "Set " + id, cards = new List<int>() };
        }

        [Fact]
        public void ReleasesFollowTheSetOrderAndTheNightsInTurn()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.Reset(dataPath);
            List<Types.Set> librarySets = CardLibraryManager.GlobalSetList;
            CardLibraryManager.GlobalSetList = new List<Types.Set> { Set(0), Set(1), Set(2) };
            try
            {
                var schedule = new GameObject("SetReleaseManagers").AddComponent<SetReleaseManagers>();
                schedule.setReleases = new List<SetReleaseManagers.SetRelease>
                {
                    new SetReleaseManagers.SetRelease { day = 5 },
                    new SetReleaseManagers.SetRelease { day = 12 },
                };
                // The order 2, 0, 1 differs from the list order 0, 1, 2, so set 2 coming first
                // shows that the schedule follows the set order rather than the library's.
                schedule.SetSetOrder(new List<int> { 2, 0, 1 });

                Assert.Equal(2, schedule.GetNextSetToRelease().id);
                Assert.Equal(5, schedule.GetNextSetReleaseDay());
                // Before any night has passed, the previous release day is 0.
                Assert.Equal(0, schedule.GetPreviousSetReleaseDay());

                // A release night releases the set and moves on to the next night
                CardLibraryManager.ReleaseSet(schedule.GetNextSetToRelease().id);
                schedule.NextSetReleaseIndex++;

                Assert.Equal(0, schedule.GetNextSetToRelease().id);
                Assert.Equal(12, schedule.GetNextSetReleaseDay());
                Assert.Equal(5, schedule.GetPreviousSetReleaseDay());
                // Set 2 is the only released set, so it is the single latest one.
                Assert.Equal(2, schedule.GetNLatestReleasedSets(1)[0].id);

                CardLibraryManager.ReleaseSet(schedule.GetNextSetToRelease().id);
                schedule.NextSetReleaseIndex++;

                // Set 1 is still unreleased, but no night is left for it
                Assert.Null(schedule.GetNextSetToRelease());
                // Once no night is left, the next release day is int.MinValue rather than a day
                // number.
                Assert.Equal(int.MinValue, schedule.GetNextSetReleaseDay());
                Assert.Equal(12, schedule.GetPreviousSetReleaseDay());
                // The latest sets come newest first: set 0, released on the second night, before
                // set 2.
                Assert.Equal(new[] { 0, 2 }, schedule.GetNLatestReleasedSets(2).ConvertAll(s => s.id));
            }
            finally
            {
                CardLibraryManager.GlobalSetList = librarySets;
            }
        }
    }
}
