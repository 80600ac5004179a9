/*
 * Drives the bonus-level crowd from touch input. Each level initialization rebuilds the list of
 * BonusActor wrappers from the controller's actors. OnTouchMoved steps every running actor along
 * its stage and flags it as a success once its level is completed. OnTouchEnded puts movers back
 * to waiting, and SetDiePlayer marks deaths reported from an AnimController. Each of these ends in
 * CheckCompleted, the single place where the success count is handed to GamePlayManager.
 */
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
        /// <summary>
        /// Set in Awake, so it is null until this component wakes, and with several PositionFinders
        /// it points at the last one to wake.
        /// </summary>
        public static PositionFinder instance;

        public BonusLevelCharactersController charactersController;
        /// <summary>
        /// Rebuilt on every level initialization and left empty on normal levels, which keeps
        /// CheckCompleted from ever reporting there.
        /// </summary>
        public List<BonusActor> actors = new List<BonusActor>();

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // Subscribed in Start, which runs after every Awake in the scene.
            GamePlayManager.Instance.onLevelInitialized += OnLevelInitialized;
        }

        /// <summary>
        /// A bonus level takes every bonus actor to the start; a normal level hides them. Shown and
        /// typed here too, since BonusLevelCharactersController's handler may run after this one.
        /// </summary>
        private void OnLevelInitialized(Level level)
        {
            // Cleared first so wrappers from the previous level never carry over, even when the
            // new level is not a bonus level.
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
                actors.Add(new BonusActor(actor.gameObject));
            }
        }

        public void OnTouchMoved()
        {
            foreach (BonusActor bonusActor in actors)
            {
                ActorControllerBase actor = bonusActor.actor;
                // Actors that have died or succeeded, or that are inactive, are skipped. The state
                // comes from the wrapper and IsActive from the actor itself.
                if (!IsRunning(bonusActor) || !actor.IsActive)
                {
                    continue;
                }

                // Marked as moving before the step so OnTouchEnded can find and stop it. An actor
                // that completes the level on this step becomes a success at once and is no longer
                // stopped on release.
                bonusActor.playerState = BonusActor.ActorState.moving;
                // The step comes from the actor's current stage and is scaled by Time.deltaTime,
                // so one call per frame moves it at the stage's speed.
                actor.Move(actor.CurrentStage.EvaluateMovementVector(actor));
                if (actor.IsLevelCompleted)
                {
                    bonusActor.playerState = BonusActor.ActorState.success;
                }
            }

            // Runs after the whole loop, so the frame in which the last runner succeeds is the one
            // that can complete the level.
            CheckCompleted();
        }

        public void OnTouchEnded()
        {
            foreach (BonusActor bonusActor in actors)
            {
                // Only movers are stopped. Waiting, succeeded and dead wrappers are left alone, so
                // a release never undoes a success or a death.
                if (bonusActor.playerState == BonusActor.ActorState.moving)
                {
                    bonusActor.actor.StopActor();
                    bonusActor.playerState = BonusActor.ActorState.waiting;
                }
            }

            // Nothing above leaves the running states, so this call can only report when every
            // wrapper had already finished while the game was not yet started.
            CheckCompleted();
        }

        /// <summary>
        /// The furthest stage reached by an actor still alive, 0 when none is.
        /// </summary>
        public int GetCurrentStageIndex()
        {
            // Example: alive at stage 2, dead at stage 5 and succeeded at stage 3 gives 3. The
            // dead one is ignored even though it got furthest.
            int index = 0;
            foreach (BonusActor bonusActor in actors)
            {
                if (bonusActor.playerState != BonusActor.ActorState.died)
                {
                    index = Mathf.Max(index, bonusActor.actor.CurrentStageIndex);
                }
            }

            return index;
        }

        public void SetDiePlayer(AnimController animController)
        {
            // The death is reported by an AnimController, so the owning actor is found by walking
            // up from it, and the wrapper is matched by reference.
            ActorControllerBase owner = animController.GetComponentInParent<ActorControllerBase>();
            BonusActor bonusActor = actors.Find(a => a.actor == owner);
            // Ignored for actors outside this level's crowd (always the case on a normal level,
            // where the list is empty) and for actors that already succeeded or died. A repeated
            // report therefore changes nothing, and a success cannot turn into a death.
            if (bonusActor == null || !IsRunning(bonusActor))
            {
                return;
            }

            bonusActor.playerState = BonusActor.ActorState.died;
            Debug.Log($"{owner.name} died");
            CheckCompleted();
        }

        private static bool IsRunning(BonusActor bonusActor)
        {
            return bonusActor.playerState == BonusActor.ActorState.waiting ||
                   bonusActor.playerState == BonusActor.ActorState.moving;
        }

        private void CheckCompleted()
        {
            // Three early exits: no wrappers, the game has not started, or some wrapper is still
            // waiting or moving.
            if (actors.Count == 0 || !GamePlayManager.Instance.isGameStarted || actors.Exists(IsRunning))
            {
                return;
            }

            // Example: five wrappers with three successes and two deaths report 3.
            GamePlayManager.Instance.CompleteBonusLevel(actors.FindAll(a => a.playerState == BonusActor.ActorState.success).Count);
        }
    }
}
