/*
 * Bonus-level actor type that adds nothing to ActorControllerBase.
 */
using UnityEngine;

public class BonusLevelActor : ActorControllerBase
{
}
