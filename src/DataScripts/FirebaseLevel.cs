/*
 * Serializable level records: each Level holds a level type, an id and an ordered list of obstacle
 * ids, and FirebaseLevels wraps such a list, starting it empty.
 */
using System;
using System.Collections.Generic;

namespace DataScripts
{
    [Serializable]
    public class FirebaseLevels
    {
        public List<Level> levels;

        public FirebaseLevels()
        {
            levels = new List<Level>();
        }
    }

    [Serializable]
    public class Level
    {
        public LevelType levelType;
        public int levelId = -1000000;
        public List<int> obstacleIds = new List<int>();
    }
}
