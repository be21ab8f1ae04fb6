/*
 * Holds the saved records as serializable nested maps: game type, then level, then a list of
 * record items. Each game type and level has its own separate table.
 */
using System;
using System.Collections.Generic;

namespace Mul
{
    public enum GameType
    {
        GameMul, GameDiv
    }

    // ===========================================

    [Serializable]
    public struct RecordItemList
    {
        public List<RecordItem> TabItems { get; set; }
    }

    // ===========================================

    [Serializable]
    public struct RecordLevels
    {
        /// <summary>
        /// Keyed by level; fresh tables hold keys 4 to 9.
        /// </summary>
        public Dictionary<int, RecordItemList> TabLevels { get; set; }
    }

    // ===========================================

    [Serializable]
    public struct Records
    {
        public Dictionary<GameType, RecordLevels> TabAllRecords { get; set; }
    }
}
