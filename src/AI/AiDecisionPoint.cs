/*
 * Marks a trigger box on a stage where the AI must time its crossing against the stage's animation
 * clock. It holds the windows of animation time in which moving is proper. Its two
 * IsCurrentTimeProper overloads test the current time against the nearest window, shifted by the
 * actor's speed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AI
{
    public class AiDecisionPoint : MonoBehaviour
    {
        /// <summary>
        /// Each entry is one window, with x as its start and y as its end. At least one entry is
        /// needed, since an empty list gives index -1.
        /// </summary>
        public List<Vector2> properTimeIntervalToMove;
        public bool actorCanWaitHere;
        public bool actorCanMakeComboHere;

        private StageScript _stage;

        /// <summary>
        /// The depth of the collider along z. AIController divides it by the actor's speed.
        /// </summary>
        [NonSerialized] public float Length;

        public StageScript GetStage()
        {
            return _stage;
        }

        private void Awake()
        {
            _stage = GetComponentInParent<StageScript>();
            Length = GetComponent<BoxCollider>().size.z;
        }

        /// <summary>
        /// For example, window (1.0, 1.4) at speed 0 has centre 1.2 and interval 0.2. At AiPower 50
        /// a correct move needs distance &lt; 0.19. A mistake needs distance between 0.2825 and
        /// 0.475, which is outside the window (maxMistake 0.275). It also needs the power roll:
        /// with exponent 1 that passes (2 + 50) / 100 = 52% of calls.
        /// </summary>
        public bool IsCurrentTimeProper(float characterForwardSpeed, bool makeMistake, bool instantly)
        {
            var timeOnAnim = _stage.GetCurrentAnimTime();

            var properPoint = properTimeIntervalToMove[GetClosestTimeIntervalIndex()] + Vector2.one * 0.04f * characterForwardSpeed;
            var interval = (properPoint.y - properPoint.x) * 0.5f;
            var mistakeValue = interval * (0.9f + 0.1f * (GamePlayManager.AiPower / 100f));
            var maxMistake =  0.35f * (1f - (GamePlayManager.AiPower / 100f)) + 0.1f;

            var distance = Mathf.Abs(timeOnAnim - (properPoint.x + properPoint.y) * .5f);

            var aiMovePossibility = UnityEngine.Random.Range(0f, Mathf.Pow(100f, FirebaseController.MathpowerOfAiPower)) < (Mathf.Pow(100f, FirebaseController.MathpowerOfAiPower)/ 50f + Mathf.Pow(GamePlayManager.AiPower, FirebaseController.MathpowerOfAiPower)); 


            if (instantly)
                return distance < interval;
            if (!aiMovePossibility)
                return false;
            if (!makeMistake && distance < mistakeValue)
                return true;
            if (makeMistake && distance > interval + maxMistake*0.3f && distance < interval + maxMistake)
                return true;
            return false;
        }
        

        /// <summary>
        /// The window is widened by mistakeRate, and each frame succeeds with probability (1 - d/m)
        /// · dt / m. For example, interval 0.2 and rate 0.1 give m = 0.22; at the centre with dt
        /// 0.02 that is about 9% per frame. Beyond m it never succeeds.
        /// </summary>
        public bool IsCurrentTimeProper(float characterForwardSpeed, bool instantly, float mistakeRate = .1f)
        {
            var timeOnAnim = _stage.GetCurrentAnimTime();

            var properPoint = properTimeIntervalToMove[GetClosestTimeIntervalIndex()] + Vector2.one * 0.04f * characterForwardSpeed;
            var interval = (properPoint.y - properPoint.x) * 0.5f;
            var distance = Mathf.Abs(timeOnAnim - (properPoint.x + properPoint.y) * .5f);
            var mistakeValue = interval * (1f + mistakeRate);

            if (instantly)
                return distance < interval;

            var framesInInterval = mistakeValue / Time.deltaTime;//how many frames fit into the interval
            var distanceRatio = 1 - distance / mistakeValue;
            return UnityEngine.Random.Range(0f, 1f) < (distanceRatio / framesInInterval);
        }

        /// <summary>
        /// Returns the window that contains the current time. Otherwise it returns the window with
        /// the nearest edge: the start of a later window or the end of an earlier one.
        /// </summary>
        private int GetClosestTimeIntervalIndex()
        {
            var time = _stage.GetCurrentAnimTime();
            var distance = 10000f;
            var closest = -1;
            for (var index = 0; index < properTimeIntervalToMove.Count; index++)
            {
                var timeInterval = properTimeIntervalToMove[index];
                if (timeInterval.x > time)
                {
                    var newDistance = timeInterval.x - time;
                    if (newDistance < distance)
                    {
                        distance = newDistance;
                        closest = index;
                    }
                }
                else if (timeInterval.y < time)
                {
                    var newDistance = time - timeInterval.y;
                    if (newDistance < distance)
                    {
                        distance = newDistance;
                        closest = index;
                    }
                }
                else return index;
            }

            return closest;
        }
    }
}
