/*
 * Owns the single LevelManager and the stages of the current level. BuildLevel destroys the
 * previous copies, places fresh copies of the matching templates end to end, and exposes them
 * through Stages and the bounds-checked GetStage.
 */
using System.Collections.Generic;
using DataScripts;
using UnityEngine;

namespace LevelsVisuals
{
    /// <summary>
    /// Builds a level from its stage ids, end to end from this object's position. A Left or Right
    /// stage turns every stage after it by -90 or +90 degrees about y.
    /// </summary>
    public class LevelManager : MonoBehaviour
    {
        public static LevelManager Instance { get; private set; }

        public Level CurrentLevel { get; private set; }
        public List<StageScript> Stages { get; } = new List<StageScript>();
        public int StageCount => Stages.Count;

        private void Awake()
        {
            // The last LevelManager to wake becomes Instance, and OnDestroy clears it only if it
            // still points here.
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void BuildLevel(Level level)
        {
            foreach (var stage in Stages)
            {
                // The check skips stages already destroyed elsewhere. Destroy runs at the end of
                // the frame, so the old copies still exist for the rest of this one.
                if (stage)
                    Destroy(stage.gameObject);
            }
            Stages.Clear();
            // Set before any stage is placed, and StageCount starts at 0 here; BonusLoadingUi
            // therefore waits for both a bonus level and at least one stage.
            CurrentLevel = level;

            var position = transform.position;
            var rotation = transform.rotation;
            foreach (var id in level.obstacleIds)
            {
                // Finds the first template with this stageId. A missing id is logged and skipped,
                // and the next stage starts where the previous one ended.
                var prefab = GamePlayManager.Instance.stages.Find(s => s.stageId == id);
                if (!prefab)
                {
                    Debug.LogError($"No stage with id {id}");
                    continue;
                }

                GameObject copy = Instantiate(prefab.gameObject);
                copy.transform.position = position;
                copy.transform.rotation = rotation;
                copy.SetActive(true);
                var stage = copy.GetComponent<StageScript>();
                Stages.Add(stage);

                // Each stage starts at the previous one's EndPosition. A turn is applied only
                // after the turning stage itself is placed. Example: a Right stage followed by two
                // more turns both of those by +90 degrees; two Right stages in a row turn what
                // follows by 180.
                position = stage.EndPosition;
                if (stage.stageDirection == StageScript.StageDirection.Left)
                    rotation = Quaternion.AngleAxis(-90f, Vector3.up) * rotation;
                else if (stage.stageDirection == StageScript.StageDirection.Right)
                    rotation = Quaternion.AngleAxis(90f, Vector3.up) * rotation;
            }
        }

        public StageScript GetStage(int index)
        {
            // Out-of-range indexes such as -1 or StageCount give null instead of throwing.
            return index >= 0 && index < Stages.Count ? Stages[index] : null;
        }
    }
}
