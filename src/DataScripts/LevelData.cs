/*
 * A ScriptableObject that builds and stores three pools of 100 random levels: two-stage,
 * three-stage, and a mix where each level has two or three stages. GenerateLevelData reads the
 * stage list from GamePlayManager.Instance, so that list must be filled before it runs. Each
 * level's stage ids are drawn by AddStageUntilLevelLengthCompleted, which calls
 * GetNewStageIdForLevel once per stage, and are then reordered by ShuffleStagesInLevel.
 * GeneratedLevels hands out one pool, chosen by FirebaseController.StageCountInLevel.
 */
using System;
using System.Collections.Generic;
using ToolScripts.Extensions;
using UnityEngine;

namespace DataScripts
{
    [CreateAssetMenu(fileName = "LevelData", menuName = "Level/CreateData", order = 1)]
    public class LevelData : ScriptableObject
    {
        public List<Level> GeneratedLevels
        {
            get
            {
                // Returns a new list that holds the same Level objects, so callers can reorder or
                // remove entries without touching the stored pool. Any count other than 2 or 3
                // selects the mixed pool.
                return new List<Level>(FirebaseController.StageCountInLevel == 2
                    ? generatedLevelsWith2Stages
                    : FirebaseController.StageCountInLevel == 3
                        ? generatedLevelsWith3Stages
                        : generatedLevelsWith2and3Stages);
            }
        }

        [SerializeField] private List<Level> generatedLevelsWith2Stages = default;
        [SerializeField] private List<Level> generatedLevelsWith3Stages = default;
        [SerializeField] private List<Level> generatedLevelsWith2and3Stages = default;

        public void GenerateLevelData()
        {
            Debug.Log("Generating Level Data");
            generatedLevelsWith2Stages = new List<Level>();
            generatedLevelsWith3Stages = new List<Level>();
            generatedLevelsWith2and3Stages = new List<Level>();

            StagesStruct stages = new StagesStruct();
            stages.allStages = GamePlayManager.Instance.stages;
            // Each iteration adds one level to every pool, so level ids 0 to 99 appear once in
            // each of the three pools.
            for (int levelCounter = 0; levelCounter < 100; levelCounter++)
            {
                int levelId = levelCounter;

                Debug.Log("--------New Level Data Creating--------");
                List<int> obstacles = AddStageUntilLevelLengthCompleted(2);
                ShuffleStagesInLevel(obstacles, ref stages);
                generatedLevelsWith2Stages.Add(new Level {levelId = levelId, obstacleIds = obstacles});

                obstacles = AddStageUntilLevelLengthCompleted(3);
                ShuffleStagesInLevel(obstacles, ref stages);
                generatedLevelsWith3Stages.Add(new Level {levelId = levelId, obstacleIds = obstacles});

                // The integer Random.Range excludes its upper bound, so it returns 0 or 1 and
                // gives an even chance of 3 or 2 stages.
                var stageCount = UnityEngine.Random.Range(0, 2) == 0 ? 3 : 2;
                obstacles = AddStageUntilLevelLengthCompleted(stageCount);
                ShuffleStagesInLevel(obstacles, ref stages);
                generatedLevelsWith2and3Stages.Add(new Level {levelId = levelId, obstacleIds = obstacles});

                Debug.Log("\n --------END OF LEVEL--------");
            }
        }

        /// <summary>
        /// Keeps drawing random stages until one is Straight or turns differently from the last
        /// turn. The loop ends only if the stage list has such a stage. lastStageDirection is
        /// updated only by turns, so a Straight stage between two turns does not allow them to
        /// match.
        /// </summary>
        private static int GetNewStageIdForLevel(ref StageScript.StageDirection lastStageDirection)
        {
            List<StageScript> allStages = GamePlayManager.Instance.stages;
            int id;
            StageScript.StageDirection stageDirection;
            do
            {
                StageScript stage = allStages.RandomItem();
                id = stage.stageId;
                stageDirection = stage.stageDirection;
            } while (stageDirection != StageScript.StageDirection.Straight && lastStageDirection == stageDirection);

            if (stageDirection != StageScript.StageDirection.Straight)
            {
                lastStageDirection = stageDirection;
            }

            return id;
        }

        private static List<int> AddStageUntilLevelLengthCompleted(int stageCount)
        {
            var obstacleIds = new List<int>();
            int loopCount = 0;
            // Starting at Straight puts no limit on the first stage.
            StageScript.StageDirection lastStageDirection = StageScript.StageDirection.Straight;
            while (loopCount < stageCount)
            {
                int stageId = GetNewStageIdForLevel(ref lastStageDirection);

                obstacleIds.Add(stageId);

                loopCount++;
            }

            return obstacleIds;
        }

        /// <summary>
        /// For the first min(Count / 2, 2) positions, swaps the id at position i with the first
        /// later id whose stage has the same direction. For example, with [A(Left), B(Straight),
        /// C(Left)] only i = 0 is checked, and C is swapped to give [C, B, A]. Swapped stages
        /// always share a direction, so the level's direction sequence does not change.
        /// </summary>
        private static void ShuffleStagesInLevel(List<int> obstacleIds, ref StagesStruct stages)
        {
            for (int i = 0; i < obstacleIds.Count / 2 && i < 2; i++)
            {
                var obstacle = stages.allStages.Find(stg => stg.stageId == obstacleIds[i]);
                for (int j = i + 1; j < obstacleIds.Count; j++)
                {
                    var other = stages.allStages.Find(stg => stg.stageId == obstacleIds[j]);
                    if (obstacle.stageDirection == other.stageDirection)
                    {
                        obstacleIds[i] = other.stageId;
                        obstacleIds[j] = obstacle.stageId;
                        break;
                    }
                }
            }
        }

        private struct StagesStruct
        {
            public List<StageScript> allStages;
        }
    }
}
