/*
 * Tests the save layer by starting App on a private temporary config folder and reading back
 * records.dat and stats.dat. The cases cover defaults on an empty folder, ranking and trimming of
 * records, case-insensitive profile lookup, and replacing damaged files. Each test calls Start
 * again to reload App's static tables from disk, which checks what survived a restart.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Mul.Tests
{
    /// <summary>
    /// One class, so that the tests, which share App's static tables, run one after another.
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Mono takes ApplicationData from XDG_CONFIG_HOME, and App.SettingsPath is read once, so
        /// the variable is set here, before any test method touches App.
        /// </summary>
        static DataLayerTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",
                Path.Combine(Path.GetTempPath(), "mul-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Starts the program as App does, on an empty save folder when fresh is set.
        /// </summary>
        private static void Start(bool fresh)
        {
            // Fails unless the save folder is inside the temporary folder, so the delete below can
            // only touch test data.
            Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), App.SettingsPath);
            if (fresh && Directory.Exists(App.SettingsPath))
            {
                Directory.Delete(App.SettingsPath, true);
            }
            // A new App reloads AppRecordsTable and AppUsersTable from the save folder, which is
            // how Start(false) imitates a restart.
            new App();
        }

        private static string SaveFile(string name)
        {
            return Path.Combine(App.SettingsPath, name);
        }

        private static RecordItem Record(int score, string name)
        {
            return new RecordItem { Score = score, Username = name, DateTime = DateTime.Now };
        }

        private static string[] Names(GameType gt, int level)
        {
            // Each entry is "score name" in stored order, so comparing arrays checks both ranking
            // and contents.
            return App.AppRecordsTable.AllRecords.TabAllRecords[gt].TabLevels[level].TabItems
                .Select(r => r.Score + " " + r.Username).ToArray();
        }

        [Fact]
        public void StartOnEmptyFolderWritesDefaults()
        {
            Start(true);
            Assert.True(File.Exists(SaveFile("records.dat")));
            Assert.True(File.Exists(SaveFile("stats.dat")));
            foreach (GameType gt in new[] { GameType.GameMul, GameType.GameDiv })
            {
                Assert.Equal(new[] { 4, 5, 6, 7, 8, 9 },
                    App.AppRecordsTable.AllRecords.TabAllRecords[gt].TabLevels.Keys.OrderBy(l => l));
                Assert.All(App.AppRecordsTable.AllRecords.TabAllRecords[gt].TabLevels.Values,
                    list => Assert.Empty(list.TabItems));
            }
            // The default last player has no saved profile, so the player list is empty.
            Assert.Equal("Игрок", App.AppUsersTable.AllUserStats.LastUser);
            Assert.Empty(App.AppUsersTable.GetUserList());
        }

        [Fact]
        public void RecordsRankAndSurviveRestart()
        {
            Start(true);
            RecordTable table = App.AppRecordsTable;
            // A zero score is not stored, and the rank -1 reports that.
            Assert.Equal(-1, table.Update(Record(0, "zero"), GameType.GameMul, 4));
            Assert.Equal(0, table.Update(Record(7, "a"), GameType.GameMul, 4));
            // 9 goes above the 7 from a, taking rank 0.
            Assert.Equal(0, table.Update(Record(9, "b"), GameType.GameMul, 4));
            // c ties with a at 7 and goes above it, so the newer of a tie ranks first.
            Assert.Equal(1, table.Update(Record(7, "c"), GameType.GameMul, 4));
            for (int i = 3; i < 10; i++)
            {
                // Each score of 2 takes rank 3, above the earlier 2s, filling the table to ten: 9,
                // 7 c, 7 a, then d9 down to d3.
                Assert.Equal(3, table.Update(Record(2, "d" + i), GameType.GameMul, 4));
            }
            // An eleventh record below the others is ranked past the table and dropped.
            Assert.Equal(10, table.Update(Record(1, "e"), GameType.GameMul, 4));
            // A tie with the last goes above it and pushes the oldest of the tie out.
            Assert.Equal(3, table.Update(Record(2, "f"), GameType.GameMul, 4));
            // f sits at rank 3 and d3, the oldest 2, is gone.
            string[] expected = { "9 b", "7 c", "7 a", "2 f", "2 d9", "2 d8", "2 d7", "2 d6", "2 d5", "2 d4" };
            Assert.Equal(expected, Names(GameType.GameMul, 4));
            // Division records stay empty, so each game type has its own table.
            Assert.Empty(Names(GameType.GameDiv, 4));

            Start(false);
            Assert.Equal(expected, Names(GameType.GameMul, 4));
        }

        [Fact]
        public void ProfilesAreSharedByCaseAndSurviveRestart()
        {
            Start(true);
            UserData user = App.AppUsersTable.GetUserData("Маша");
            // A new profile starts at level 4 with 8 by 8 statistics.
            Assert.Equal(new[] { 4 }, user.LastLevel);
            Assert.Equal(8, user.Stats.Statistics.GetLength(0));
            Assert.Equal(8, user.Stats.Statistics.GetLength(1));
            // As the start screen and the game change a profile and hand it back.
            user.LastLevel[0] = 7;
            user.Stats.Statistics[1, 2] = 3;
            App.AppUsersTable.AllUserStats.LastUser = user.UserName;
            App.AppUsersTable.UpdateUserData(user);

            Start(false);
            // The lookup ignores letter case and returns the profile under the spelling it was
            // first saved with.
            UserData again = App.AppUsersTable.GetUserData("мАША");
            Assert.Equal("Маша", again.UserName);
            Assert.Equal(7, again.LastLevel[0]);
            Assert.Equal(3, again.Stats.Statistics[1, 2]);
            Assert.Equal(new[] { "Маша" }, App.AppUsersTable.GetUserList());
            Assert.Equal("Маша", App.AppUsersTable.AllUserStats.LastUser);
        }

        [Fact]
        public void DamagedFilesAreReplacedByDefaults()
        {
            Start(true);
            App.AppRecordsTable.Update(Record(5, "a"), GameType.GameMul, 4);
            App.AppUsersTable.GetUserData("Маша");
            // Overwrites both files with text that is not valid save data.
            File.WriteAllText(SaveFile("records.dat"), "damaged");
            File.WriteAllText(SaveFile("stats.dat"), "damaged");

            Start(false);
            Assert.Empty(Names(GameType.GameMul, 4));
            Assert.Empty(App.AppUsersTable.GetUserList());
            Assert.Equal("Игрок", App.AppUsersTable.AllUserStats.LastUser);
            // The defaults were also written back to disk over the damaged files.
            Assert.NotEqual("damaged", File.ReadAllText(SaveFile("records.dat")));
            Assert.NotEqual("damaged", File.ReadAllText(SaveFile("stats.dat")));
        }
    }
}
