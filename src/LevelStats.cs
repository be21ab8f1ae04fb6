/*
 * Per-user answer statistics, indexed by factor minus 2 on each axis.
 */
using System;

namespace Mul
{
    [Serializable]
    public struct LevelStats
    {
        public int[,] Statistics { get; set; }
    }
}
