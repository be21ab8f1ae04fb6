/*
 * Stores each player's name, last level and answer statistics, saved with BinaryFormatter to
 * stats.dat in the settings folder. Players are keyed by the upper-cased name, so names that
 * differ only in case share one entry. GetUserData fetches a player, or creates and saves one.
 * Callers change the returned copy and hand it back through UpdateUserData, which replaces the
 * entry and saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Mul
{
    [Serializable]
    public struct UserData
    {
        public string UserName { get; set; }
        public int[] LastLevel { get; set; }
        public LevelStats Stats { get; set; }
    }

    // ===========================================

    [Serializable]
    public struct UserList
    {
        public Dictionary<string, UserData> Users { get; set; }
    }

    // ===========================================

    [Serializable]
    public struct UserStats
    {
        public string LastUser { get; set; }
        public UserList Users { get; set; }
    }

    // ===========================================

    public class UsersTable
    {
        private readonly string _statsfilename = Path.Combine(App.SettingsPath, "stats.dat");
        public UserStats AllUserStats;

        /// <summary>
        /// Fresh state: a default last-user name and no players.
        /// </summary>
        private void SetDefault()
        {
            AllUserStats = new UserStats()
            {
                LastUser = "Игрок",
                Users = new UserList()
                {
                    Users = new Dictionary<string, UserData>()
                }
            };
        }

        /// <summary>
        /// A new player starts with LastLevel 4 and an 8x8 grid of zeros covering factors 2 through
        /// 9.
        /// </summary>
        private UserData CreateUser(string username)
        {
            return new UserData
            {
                LastLevel = new[] { 4 },
                Stats = new LevelStats()
                {
                    Statistics = new int[8, 8]
                },
                UserName = username
            };
        }

        public void Save()
        {
            try
            {
                using (var fstream = new FileStream(_statsfilename, FileMode.Create))
                {
                    var binFormat = new BinaryFormatter();
                    binFormat.Serialize(fstream, AllUserStats);
                }
            }
            catch (Exception) { Debug.WriteLine("Can't save statistics data"); }
        }

        /// <summary>
        /// Any read failure replaces the data with defaults and writes them, so a damaged file
        /// loses all players.
        /// </summary>
        public void Init()
        {
            try
            {
                using (var fstream = new FileStream(_statsfilename, FileMode.Open))
                {
                    var binFormat = new BinaryFormatter();
                    AllUserStats = (UserStats)binFormat.Deserialize(fstream);
                }
            }
            catch (System.Exception) { SetDefault(); Save(); }
        }

        /// <summary>
        /// UserData is a struct, so the caller gets a copy. The Statistics array inside it is
        /// shared with the stored entry, though, so edits to it show up in memory at once but reach
        /// disk only on the next Save.
        /// </summary>
        public UserData GetUserData(string username)
        {
            string key = username.ToUpper();
            if (!AllUserStats.Users.Users.ContainsKey(key))
            {
                // The stored UserName keeps the spelling first given; only the key is upper-cased.
                UserData userdata = CreateUser(username);
                AllUserStats.Users.Users.Add(key, userdata);
                Save();
                return userdata;
            }
            return AllUserStats.Users.Users[key];
        }

        /// <summary>
        /// Returns display names rather than keys, in dictionary order.
        /// </summary>
        public List<string> GetUserList()
        {
            List<string> ret = new List<string>();
            foreach (var u in AllUserStats.Users.Users)
            {
                ret.Add(u.Value.UserName);
            }
            return ret;
        }

        /// <summary>
        /// Adds the player if the upper-cased key is new; otherwise it overwrites the stored entry.
        /// </summary>
        public void UpdateUserData(UserData userdata)
        {
            string key = userdata.UserName.ToUpper();
            AllUserStats.Users.Users[key] = userdata;
            Save();
        }
    }

}
