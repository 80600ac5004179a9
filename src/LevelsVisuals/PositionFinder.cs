using System.Collections.Generic;
using DataScripts;
using UnityEngine;

namespace LevelsVisuals
{
    /// <summary>
    /// Moves the bonus level crowd while the touch is held and tells GamePlayManager how many made
    /// it once none is left running.
    /// </summary>
    public class PositionFinder : MonoBehaviour
    {
        public static PositionFinder instance;

        public BonusLevelCharactersController charactersController;
        public List<BonucActor> actors = new List<BonucActor>();

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            GamePlayManager.Instance.onLevelInitialized += OnLevelInitialized;
        }

        /// <summary>
        /// A bonus level takes every bonus actor to the start; a normal level hides them. Shown and
        /// typed here too, since BonusLevelCharactersController's handler may run after this one.
        /// </summary>
        private void OnLevelInitialized(Level level)
        {
            actors.Clear();
            bool bonus = level.levelType == LevelType.BonusLevel;
            foreach (ActorControllerBase actor in charactersController.allActors)
            {
                if (!bonus)
                {
                    actor.SetVisible(false);
                    continue;
                }

                actor.SetCharacterType(0);
                actor.SetVisible(true);
                actor.ResetToLevelStart();
                actors.Add(new BonucActor(actor.gameObject));
            }
        }

        public void OnTouchMoved()
        {
            foreach (BonucActor bonucActor in actors)
            {
                ActorControllerBase actor = bonucActor.actor;
                if (!IsRunning(bonucActor) || !actor.IsActive)
                {
                    continue;
                }

                bonucActor.playerState = BonucActor.ActorState.moving;
                actor.Move(actor.CurrentStage.EvaluateMovementVector(actor));
                if (actor.IsLevelCompleted)
                {
                    bonucActor.playerState = BonucActor.ActorState.success;
                }
            }

            CheckCompleted();
        }

        public void OnTouchEnded()
        {
            foreach (BonucActor bonucActor in actors)
            {
                if (bonucActor.playerState == BonucActor.ActorState.moving)
                {
                    bonucActor.actor.StopActor();
                    bonucActor.playerState = BonucActor.ActorState.waiting;
                }
            }

            CheckCompleted();
        }

        /// <summary>
        /// The furthest stage reached by an actor still alive, 0 when none is.
        /// </summary>
        public int GetCurrentStageIndex()
        {
            int index = 0;
            foreach (BonucActor bonucActor in actors)
            {
                if (bonucActor.playerState != BonucActor.ActorState.died)
                {
                    index = Mathf.Max(index, bonucActor.actor.CurrentStageIndex);
                }
            }

            return index;
        }

        public void SetDiePlayer(AnimController animController)
        {
            ActorControllerBase owner = animController.GetComponentInParent<ActorControllerBase>();
            BonucActor bonucActor = actors.Find(a => a.actor == owner);
            if (bonucActor == null || !IsRunning(bonucActor))
            {
                return;
            }

            bonucActor.playerState = BonucActor.ActorState.died;
            Debug.Log($"{owner.name} died");
            CheckCompleted();
        }

        private static bool IsRunning(BonucActor bonucActor)
        {
            return bonucActor.playerState == BonucActor.ActorState.waiting ||
                   bonucActor.playerState == BonucActor.ActorState.moving;
        }

        private void CheckCompleted()
        {
            if (actors.Count == 0 || !GamePlayManager.Instance.isGameStarted || actors.Exists(IsRunning))
            {
                return;
            }

            GamePlayManager.Instance.CompleteBonusLevel(actors.FindAll(a => a.playerState == BonucActor.ActorState.success).Count);
        }
    }
}
