/*
 * Serializable record that pairs a bonus-level player object with its state and with its
 * ActorCollision and ActorControllerBase components, looked up once in the constructor.
 */
using System;
using UnityEngine;

    [Serializable]
    public class BonusActor
    {
        public enum ActorState
        {
            waiting,
            moving,
            success,
            finished,
            died,
            dancing
        }

        public ActorState playerState;
        public GameObject player;
        public ActorCollision actorCollision;
        public ActorControllerBase actor;
        /// <summary>
        /// The constructor leaves this at Vector3.zero.
        /// </summary>
        public Vector3 targetPosition;
        public BonusActor(GameObject player)
        {
            this.player = player;
            playerState = ActorState.waiting;
            actorCollision = player.GetComponent<ActorCollision>();
            actor = player.GetComponent<ActorControllerBase>();
        }
    }
