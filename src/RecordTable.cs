/*
 * Keeps top-ten score tables for each game type and level, saved with BinaryFormatter to
 * records.dat in the settings folder. Init loads the file; if that fails in any way, it builds
 * empty tables for levels 4 to 9 and writes them. Update inserts a score in descending order,
 * trims the table and saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Mul
{
    [Serializable]
    public struct RecordItem
    {
        public int Score { get; set; }
        public string Username { get; set; }
        public System.DateTime DateTime { get; set; }
    }

    // =========================================

    public class RecordTable
    {
        private const int maxtablesize = 10;
        private readonly string _recordsfilename = Path.Combine(App.SettingsPath, "records.dat");
        public Records AllRecords;

        private void SetDefault()
        {
            AllRecords = new Records() { TabAllRecords = new Dictionary<GameType, RecordLevels>() };
            foreach (GameType gt in new GameType[] { GameType.GameDiv, GameType.GameMul })
            {
                AllRecords.TabAllRecords.Add(gt, new RecordLevels() { TabLevels = new Dictionary<int, RecordItemList>() });
                for (int lv = 4; lv <= 9; lv++)
                    AllRecords.TabAllRecords[gt].TabLevels.Add(lv,
                        new RecordItemList() { TabItems = new List<RecordItem>() });
            }
        }

        public void Save()
        {
            try
            {
                using (var fstream = new FileStream(_recordsfilename, FileMode.Create))
                {
                    var binFormat = new BinaryFormatter();
                    binFormat.Serialize(fstream, AllRecords);
                }
            }
            catch (System.Exception) { Debug.WriteLine("Can't save records table"); }
        }

        public void Init()
        {
            // A missing, unreadable or mismatched file leads to fresh defaults, which overwrite
            // the file.
            try
            {
                using (var fstream = new FileStream(_recordsfilename, FileMode.Open))
                {
                    var binFormat = new BinaryFormatter();
                    AllRecords = (Records)binFormat.Deserialize(fstream);
                }
            }
            catch (System.Exception) { SetDefault(); Save(); }
        }

        /// <summary>
        /// Returns the index of the new entry, or -1 for a zero score, which is not stored. The
        /// level must be 4..9, the keys that SetDefault creates.
        /// </summary>
        public int Update(RecordItem newrecord, GameType gt, int level)
        {
            int insertedItemNo;
            if (newrecord.Score == 0) return -1;
            List<RecordItem> tab = AllRecords.TabAllRecords[gt].TabLevels[level].TabItems;
            for (insertedItemNo = 0; insertedItemNo < tab.Count; ++insertedItemNo)
            {
                // Stops at the first score that is not above the new one, so ties go ahead of
                // older entries. In 10, 7, 7, 3, a new 7 lands at index 1.
                if (tab[insertedItemNo].Score <= newrecord.Score) break;
            }
            tab.Insert(insertedItemNo, newrecord);
            // If ten higher scores already exist, the entry is inserted at 10, cut off again, and
            // 10 is returned.
            if (tab.Count > maxtablesize)
                tab.RemoveRange(maxtablesize, tab.Count - maxtablesize);
            Save();
            return insertedItemNo;
        }
    }

}
