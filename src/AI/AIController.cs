/*
 * Drives one AI opponent along the current stage and makes it pause at decision points until the
 * stage's animation timing lets it pass. Update moves the actor each frame unless
 * `_waitingObstacle` is set. Entering a trigger tagged AiDecisionPoint schedules a stop at a
 * random moment inside that point. The stop starts one of two waiting coroutines, which clear the
 * point and resume movement. Respawn and level start reset this shared state, and the skin and
 * character pickers draw from a static pool of textures so that opponents avoid repeating one
 * another.
 */
using DataScripts;
using GameUI;
using System.Collections.Generic;
using ToolScripts.Extensions;
using UnityEngine;
using System.Collections;
using Anims;
using ToolScripts.ColliderBridge;

namespace AI
{
    public class AIController : ActorControllerBase
    {
        #region Private Variables
        /// <summary>
        /// Points already passed in this level. HandleDecisionPoint ignores any point in this list.
        /// Respawn removes the current stage's points so that they trigger again, and level
        /// initialization clears the whole list.
        /// </summary>
        private readonly List<AiDecisionPoint> _completedDecisionPoints = new List<AiDecisionPoint>();
        /// <summary>
        /// While true, Update does not move the actor. It is set when the actor stops at a point
        /// and cleared when the point is passed, on respawn or on level initialization.
        /// </summary>
        private bool _waitingObstacle;
        /// <summary>
        /// Non-null while a point is being handled, which blocks any new decision point trigger.
        /// Setting it to null also ends the waits in both coroutines.
        /// </summary>
        private AiDecisionPoint _currentDecisionPoint;

        /// <summary>
        /// Static, so every AIController shares it, and two opponents avoid wearing the same
        /// texture at once.
        /// </summary>
        private static readonly List<Texture> TexturesInUse = new List<Texture>();
        public static float MinAiMistakeRate = .1f;
        public static float DefaultAiMistakeRate = 0.1f;

        public List<Texture> colors;
        public List<Texture> skins;
        private Texture _currentSkin;

        /// <summary>
        /// Rolled once per decision point in HandleDecisionPoint and passed to IsCurrentTimeProper
        /// through CheckDecisionPoint.
        /// </summary>
        private bool _aiWillMakeMistake;
        private float _aiMistakeRate;
        /// <summary>
        /// Used only by WaitObstacleFormerMethod, as the mistake rate for the second
        /// IsCurrentTimeProper overload.
        /// </summary>
        private float _formerAiMistakeRate;
        #endregion
        public Material defaultMaterial;
        public Material transparentMaterial;
        protected override void Start()
        {
            base.Start();
            // Copying the texture keeps the current skin visible when SetOpacity switches to the
            // transparent material.
            if (transparentMaterial)
            {
                transparentMaterial.mainTexture = defaultMaterial.mainTexture;
            }

            // Reacts only to objects tagged AiDecisionPoint, and only while no other point is
            // pending.
            ColliderListener.onTriggerEnter += other =>
            {
                if (!other.CompareTag("AiDecisionPoint") || _currentDecisionPoint) return;
                var aiDecisionPoint = other.GetComponent<AiDecisionPoint>();
                HandleDecisionPoint(aiDecisionPoint);
            };

            // Resets per-level state when a level loads. StopAllCoroutines ends any WaitObstacle
            // coroutine still running on this component.
            GamePlayManager.Instance.onLevelInitialized += delegate (Level a)
            {
                _completedDecisionPoints.Clear();
                StopAllCoroutines();
                IsLevelCompleted = false;
                _waitingObstacle = false;
            };

            // Chance of a mistake per decision point, from the remote rates. With their defaults
            // (0.1 and 0.2), AiPower 50 gives (1 - 0.5) * 0.1 + 0.2 = 0.25, and AiPower 100 gives
            // the floor of 0.2.
            _aiMistakeRate = (1 - GamePlayManager.AiPower / 100f) * FirebaseController.DefaultAiMistakeRate + FirebaseController.MinAiMistakeRate;
            // For example, AiPower 80 gives 0.2.
            _formerAiMistakeRate = (1 - GamePlayManager.AiPower / 100f);

            // After each failed stage both rates are halved, for example 0.25 becomes 0.125.
            // Repeated failures keep halving them until a completed stage recomputes them.
            onStageFailed += (_) =>
            {
                _aiMistakeRate *= 0.5f;
                _formerAiMistakeRate *= 0.5f;
            };
            onStageCompleted += (_) =>
            {
                _aiMistakeRate = (1 - GamePlayManager.AiPower / 100f) * FirebaseController.DefaultAiMistakeRate + FirebaseController.MinAiMistakeRate;
                _formerAiMistakeRate = (1 - GamePlayManager.AiPower / 100f);
                Debug.Log($"Ai Mistake Rate = {_aiMistakeRate}, Default Mistake Rate = {FirebaseController.DefaultAiMistakeRate}, MinAiMistakeRate = {FirebaseController.MinAiMistakeRate}");
            };
        }

        /// <summary>
        /// Any value below 1 selects the transparent material. The value itself is not applied as
        /// an alpha.
        /// </summary>
        public void SetOpacity(float value)
        {
            SelectedCharacter.meshRenderer.sharedMaterial = value < 1 ? transparentMaterial : defaultMaterial;
        }
        
        private void Update()
        {
            if (GamePlayManager.Instance.isGameStarted && !IsLevelCompleted && !_waitingObstacle && IsActive)
            {
                var moveDatum = CurrentStage.EvaluateMovementVector(this);
                Move(moveDatum);
            }
        }
        
        /// <summary>
        /// The stop time is drawn from 0 up to the time needed to cross the point's collider depth
        /// at the current speed. For example, length 4 at speed 8 gives 0.5 s. A speed near zero
        /// gives 0, so the stop happens at once.
        /// </summary>
        private void HandleDecisionPoint(AiDecisionPoint decisionPoint)
        {
            if (!_completedDecisionPoints.Contains(decisionPoint))
            {
                _currentDecisionPoint = decisionPoint;
                
                float length = decisionPoint.Length; 
                float speed = CurrentStage.CalculateSpeedForActor(this);
                float time = Mathf.Approximately(speed, 0f) ? 0f : length / speed;
                _aiWillMakeMistake = Random.value < _aiMistakeRate;

                BasicCoroutineHandler.Instance.WaitForSeconds(Random.Range(0, time), () =>
                {
                    // Respawn may have cleared the point during the delay, in which case the stop
                    // is abandoned.
                    if (!_currentDecisionPoint) 
                        return;
                    
                    _waitingObstacle = true;
                    StopActor();
                    StartCoroutine(FirebaseController.UseFormerAiSystem ? WaitObstacleFormerMethod() : WaitObstacle());
                });
            }
        }

        /// <summary>
        /// The actor can skip waiting altogether if three things hold: a roll of 0 to 99 is below
        /// AiPowerCoefficient times AiPower, the point allows combos, and the strict window check
        /// passes right now.
        /// </summary>
        private IEnumerator WaitObstacle()
        {
            bool jump = Random.Range(0, 100) < FirebaseController.AiPowerCoefficient * GamePlayManager.AiPower &&
                        _currentDecisionPoint.actorCanMakeComboHere && !CheckDecisionPoint(true);

            bool waitHere = _currentDecisionPoint.actorCanWaitHere;

            if (jump)
            {
                _waitingObstacle = false;
                _completedDecisionPoints.Add(_currentDecisionPoint);
                _currentDecisionPoint = null;
            }
            else
            {
                // Returning here leaves `_waitingObstacle` true, so the actor stays stopped until
                // a respawn or a new level resets it.
                if (!IsActive)
                    yield break;

                var type = CurrentStage.GetAnimationDataForDistance(CurrentDistanceInStage).moveType;
                if (type == MoveType.swing)
                    yield return new WaitUntil(() => SelectedCharacter.GetComponent<SwingAnim>().isReady);

                // Points where the actor cannot wait use the strict window check. The others use
                // the probabilistic check, which can include deliberate mistakes.
                yield return new WaitUntil(() => !CheckDecisionPoint(!waitHere));

                if (IsActive)
                {
                    if (type == MoveType.swing)
                        JumpToSwing();

                    _waitingObstacle = false;
                    _completedDecisionPoints.Add(_currentDecisionPoint);
                    _currentDecisionPoint = null;
                }
            }
        }

        /// <summary>
        /// Pauses for a random 0.25 to 0.5 s where waiting is allowed. It then polls the second
        /// IsCurrentTimeProper overload every frame, using `_formerAiMistakeRate`.
        /// </summary>
        private IEnumerator WaitObstacleFormerMethod()
        {
            if (_currentDecisionPoint.actorCanWaitHere)
            {
                yield return new WaitForSeconds(Random.Range(.25f, .5f));
            }

            if (!IsActive)
                yield break;

            if (CurrentStage.GetAnimationDataForDistance(CurrentDistanceInStage).moveType == MoveType.swing)
            {
                var swingAnim = SelectedCharacter.GetComponent<SwingAnim>();
                while (!swingAnim.isReady) yield return 0;
            }

            while (_currentDecisionPoint != null && !_currentDecisionPoint.IsCurrentTimeProper(
                       SelectedCharacter.animController.GetAnimForward(),
                       !_currentDecisionPoint.actorCanWaitHere, _formerAiMistakeRate)) yield return 0;

            if (IsActive)
            {
                if (CurrentStage.GetAnimationDataForDistance(CurrentDistanceInStage).moveType == MoveType.swing)
                    JumpToSwing();

                _waitingObstacle = false;
                _completedDecisionPoints.Add(_currentDecisionPoint);
                _currentDecisionPoint = null;
            }
        }

        /// <summary>
        /// Returns true while the timing is not proper, so callers wait on it. With no current
        /// point it returns false, which lets any wait end.
        /// </summary>
        private bool CheckDecisionPoint(bool instantly)
        {
            if (_currentDecisionPoint == null)
                return false;

            return !_currentDecisionPoint.IsCurrentTimeProper(SelectedCharacter.animController.GetAnimForward(), _aiWillMakeMistake, instantly);
        }


        /// <summary>
        /// Destroyed points are removed first, so that GetStage is never called on them. Points
        /// from the current stage are then removed so the actor meets them again, and `i--` keeps
        /// the index on the element that shifted into slot i.
        /// </summary>
        protected override void Respawn()
        {
            base.Respawn();
            _completedDecisionPoints.RemoveAll(decisionPoint => decisionPoint == null);
            for (var i = 0; i < _completedDecisionPoints.Count; i++)
            {
                var stage = _completedDecisionPoints[i].GetStage();
                if (stage == CurrentStage)
                {
                    _completedDecisionPoints.RemoveAt(i);
                    i--;
                }

            }

            _currentDecisionPoint = null;
            _waitingObstacle = false;
            
            // Stages that make the actor walk in the middle show it with the transparent material.
            SetOpacity(CurrentStage.actorMustWalkInMiddle ? .5f : 1f);
        }

        public void GenerateRandomSkin()
        {
            // Chooses skins with a chance of GetSeasonalChance() percent, e.g. 20 means rolls 0 to 19.
            // At 0 it always uses colors.
            var useSkins = GetSeasonalChance() > Random.Range(0, 100);
            
            // Releasing its own texture first stops the opponent from blocking itself and lets it
            // pick the same texture again.
            if (_currentSkin) TexturesInUse.Remove(_currentSkin);
            // Retries until the texture is used neither by another opponent nor as the player's
            // current shirt. When the list holds no such texture, the last pick is kept.
            do
            {
                if (useSkins)
                    _currentSkin = skins.RandomItem();
                else
                    _currentSkin = colors.RandomItem();
            } while (!IsTextureAvailableToUse(_currentSkin) && (useSkins ? skins : colors).Exists(IsTextureAvailableToUse));

            TexturesInUse.Add(_currentSkin);
            SetCharacterTexture(_currentSkin);
            if (transparentMaterial)
            {
                transparentMaterial.mainTexture = defaultMaterial.mainTexture;
            }
        }

        public void GenerateRandomAnimation()
        {
            // The integer overload of Random.Range excludes the maximum, so the index is 0 to 9.
            SetAnimation(Random.Range(0, 10));
        }

        public void GenerateRandomCharType()
        {
            var newCharRate = Random.Range(0, 100);
            // Character id 0 is used unless the roll falls below the seasonal chance, in which
            // case a random character's id is used.
            var charId = newCharRate < GetSeasonalChance() ? characters.RandomItem().characterId : 0;
            SetCharacterType(charId);
        }

        /// <summary>
        /// A texture is unavailable if it is the player's current shirt or is held by any opponent.
        /// </summary>
        private static bool IsTextureAvailableToUse(Texture texture)
        {
            if (texture == StoreManager.Instance.ShirtInUse())
                return false;
            
            return !TexturesInUse.Contains(texture);
        }

        /// <summary>
        /// Seasons below 3 give 0, season 3 gives 10, 4 gives 15, 5 gives 20, and 6 or later gives
        /// 25.
        /// </summary>
        private static int GetSeasonalChance()
        {
            int season = SeasonManager.CurrentSeason;
            if (season < 3)
                return 0;
            if (season < 4)
                return 10;
            if (season < 5)
                return 15;
            if (season < 6)
                return 20;
            return 25;
        }
    }
}
