/*
 * Drives a character's Animator and ragdoll. It holds one animation component per move type and
 * swaps the active one through the ChangeAnim coroutine. It moves the parent actor while the
 * active animation reports forward progress, and switches to ragdoll physics when a force is
 * applied. Move is the per-step entry point: if the requested move type differs from the active
 * animation's, it only starts a switch and returns, so movement resumes once the new animation is
 * ready. ResetAnim and ReSpawnPlayer return animator parameters, layer weights, rigidbodies and
 * the ragdoll to a starting state.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using DataScripts;
using LevelsVisuals;

public class AnimController : MonoBehaviour
{
  /// <summary>
  /// ChangeAnim sets this only after a switch completes, while StartDance and ReSpawnPlayer set it
  /// at once, so during a transition it can differ from currentAnim.moveType.
  /// </summary>
  public MoveType currentMoveType;
  /// <summary>
  /// Looked up by moveType with Find, which takes the first match; Awake starts entry 0 as the
  /// initial animation.
  /// </summary>
  [SerializeField] private List<AnimationBase> anims = new();

  private Animator anim;
  private RagdollUtility ragdollUtility;
  public Rigidbody pelvis;
  private Vector3 ragdollStartPosition;
  private Vector3 pelvisLocalPosition;

  [SerializeField]
  private bool isRagdollActive;
  public AnimationBase currentAnim;
  public Vector3 currentDirection = Vector3.forward;
  private Rigidbody rigid;
  [SerializeField] private Rigidbody innerRigid;
  [SerializeField] private CapsuleCollider innerCapsule;
  private ActorControllerBase actor;
  private Vector3 _lastMovementDirection;
  private bool isStopping;
  /// <summary>
  /// UpdateLayer zeroes layers 0 to 9 before giving one layer full weight.
  /// </summary>
  private const int LAYERCOUNT = 10;

  private void Awake()
  {
    currentAnim = anims[0];
    currentAnim.StartAnim();

    ragdollUtility = GetComponent<RagdollUtility>();
    anim = GetComponent<Animator>();
    rigid = GetComponentInParent<Rigidbody>();
    actor = GetComponentInParent<ActorControllerBase>();
    // Cached so DisableRagdoll can put the pelvis back where it sat before the ragdoll moved it.
    pelvisLocalPosition = pelvis.transform.localPosition;

  }

  void Update()
  {
    // Stop only raises the flag, and currentAnim.Stop is called every frame until the next
    // accepted Move clears it.
    if (isStopping)
    {
      currentAnim.Stop();
    }
  }

  #region MoveSystemFunctions

  public void Move(MovementData movementData, ActorControllerBase actor)
  {
    // Moves are dropped while the active animation is still starting, during ragdoll, or while
    // dancing.
    if (!currentAnim.isReady || isRagdollActive || currentMoveType == MoveType.dance)
    {
      return;
    }

    // On a type mismatch this call starts the switch with the normalized direction and changes no
    // position.
    if (movementData.MoveType != currentAnim.moveType)
    {
      SetMoveType(movementData.MoveType, movementData.MoveDistance.normalized);
      return;
    }

    isStopping = false;

    currentAnim.Move();
    // The position advances only while the animation's forward value is positive, and MoveDistance
    // is added as given.
    if (currentAnim.forward > 0)
    {
      actor.transform.position += movementData.MoveDistance;
      // For climbUp and rope the facing stays on the last direction stored by other move types, so
      // a vertical movement vector never turns the body.
      if (movementData.MoveType == MoveType.climbUp || movementData.MoveType == MoveType.rope )
      {
        actor.transform.forward = _lastMovementDirection;
      }
      else
      {
        actor.transform.forward = movementData.MoveDirection;
        _lastMovementDirection = movementData.MoveDirection;
      }
       
    }
  }

  public void SetTurn(Vector3 lookPosition)
  {
    // Builds a turn value in [-1, 1] from the horizontal angle to the target; its sign comes from
    // the cross product. Examples: a target dead ahead gives dot 1 and turn 0. A target directly
    // to the right gives cross.y +1 and dot 0, so 1 * 4.75 is clamped to 1. At dot 0.9 the turn is
    // 0.1 * 4.75 = 0.475. The value saturates once dot falls to about 0.79.
    Vector3 look2Direction = (lookPosition - transform.position);
    float dotVertical = DotVertical(transform.forward, look2Direction);
    int crossSign = Vector3.Cross(transform.forward, look2Direction).y > 0 ? 1 : -1;

    if (crossSign == -1)
    {
      dotVertical = (1 - dotVertical);
      dotVertical *= -1;
    }
    else
    {
      dotVertical = (1 - dotVertical);
    }

    dotVertical *= 4.75f;
    dotVertical = Mathf.Clamp(dotVertical, -1, 1);

    // Eases toward the target rather than jumping to it; at 60 fps each call closes about 3% of
    // the gap.
    dotVertical = Mathf.Lerp(anim.GetFloat("Turn"), dotVertical, Time.deltaTime * 2);
    anim.SetFloat("Turn", dotVertical);
  }

  /// <summary>
  /// Returns the cosine of the angle between a and b in the XZ plane, ignoring height.
  /// </summary>
  float DotVertical(Vector3 a, Vector3 b)
  {
    Vector2 a_vec = new(a.x, a.z);
    Vector2 b_vec = new Vector2(b.x, b.z).normalized;
    return Vector2.Dot(a_vec.normalized, b_vec);
  }

  #endregion

  public void AddRagdollForce(Vector3 force)
  {
    // Only the first hit starts the ragdoll, and later hits are ignored until DisableRagdoll
    // clears the flag; in a bonus level the death is reported to PositionFinder first.
    if (!isRagdollActive)
    {
      if (LevelManager.Instance.CurrentLevel.levelType == LevelType.BonusLevel)
        PositionFinder.instance.SetDiePlayer(this);

      isRagdollActive = true;
      EnableRagdoll(force);
    }
  }

  void EnableRagdoll(Vector3 force)
  {
    SetInnerState(false);
    ragdollStartPosition = transform.position;
    pelvis.gameObject.SetActive(true);
    ragdollUtility.EnableRagdoll();
    // VelocityChange ignores the pelvis mass, so the pelvis gains 55% of the force vector as
    // velocity.
    pelvis.AddForce(force * .55f, ForceMode.VelocityChange);

    StartCoroutine(DisableRigids());
  }

  IEnumerator DisableRigids()
  {
    // In a bonus level the pelvis is hidden after 4 seconds unless the actor was respawned; other
    // levels keep it until reset.
    yield return new WaitForSeconds(4);
    if (isRagdollActive && LevelManager.Instance.CurrentLevel.levelType == LevelType.BonusLevel)
      pelvis.gameObject.SetActive(false);
  }

  public void UpdateForward(float forward)
  {
    anim.SetFloat("Forward", forward);
  }

  void DisableRagdoll()
  {
    // Resets the inner body through CharacterBase, then restores the pelvis before the ragdoll is
    // turned off.
    GetComponent<CharacterBase>().ResetPlayer();
    pelvis.gameObject.SetActive(true);
    pelvis.transform.localPosition = pelvisLocalPosition;
    ragdollUtility.DisableRagdoll();
    isRagdollActive = false;
  }

  public void SetInnerState(bool state)
  {
    // true enables the inner collider and makes the inner body dynamic; false disables the
    // collider and makes the body kinematic.
    innerCapsule.enabled = state;
    innerRigid.isKinematic = !state;
  }

  #region AnimTriggerFunctions

  public void Stop()
  {
    isStopping = true;
  }

  public void StartDance(int danceId)
  {
    // currentMoveType is set before the switch runs, so Move is blocked at once, and repeat calls
    // while dancing do nothing.
    if (currentMoveType != MoveType.dance)
    {
      currentMoveType = MoveType.dance;
      anim.SetFloat("DanceId", danceId);
      StartCoroutine(ChangeAnim(MoveType.dance));
    }
  }

  public void StartLoseDance()
  {
    // The int overload excludes the maximum, so the ID falls in 15 to 19.
    int danceId = Random.Range(15, 20);
    StartDance(danceId);
  }

  #endregion

  public void ResetAnim()
  {
    UpdateLayer(0);
    // Stops any pending switch or DisableRigids timer first. SetMoveType then starts a fresh
    // switch to run. Because DisableRagdoll runs only afterwards, a ChangeAnim started during
    // ragdoll sees isRagdollActive still true and skips the end wait.
    StopAllCoroutines();
    ResetRigid();
    anim.SetFloat("DanceId", -1);
    anim.SetFloat("Forward", 0);
    anim.SetFloat("Turn", 0);
    ResetBoolVariables();
    anim.SetTrigger("Finish");
    SetMoveType(MoveType.run, Vector3.forward);
    DisableRagdoll();
    SetInnerState(true);
  }

  public void ReSpawnPlayer(MoveType moveType)
  {
    DisableRagdoll();
    ResetRigid();
    // Switches without the coroutine and forces isReady, so Move works on the very next call; run
    // goes through the Finish trigger and other types play Idle on layer 0.
    currentAnim = anims.Find(a => a.moveType == moveType);
    currentMoveType = moveType;
    UpdateLayer(currentAnim.layerIndex);
    currentAnim.isReady = true;
    anim.SetFloat("DanceId", -1);
    anim.SetFloat("Forward", 0);
    anim.SetFloat("Turn", 0);
    SetInnerState(true);
    if (moveType == MoveType.run)
    {
      ResetBoolVariables();
      anim.SetTrigger("Finish");
    }
    else
    {
      anim.Play("Idle", 0);
    }
  }

  void ResetRigid()
  {
    // Stops the parent body and makes it kinematic; this does nothing if no parent Rigidbody was
    // found.
    if (rigid != null)
    {
      rigid.velocity = Vector3.zero;
      rigid.angularVelocity = Vector3.zero;
      rigid.isKinematic = true;
    }
  }

  void ResetBoolVariables()
  {
    anim.SetBool("IsForwardClimb", false);
    anim.SetBool("IsUpClimb", false);
    anim.SetBool("OnRope", false);
    anim.SetBool("StartSwing", false);
    anim.SetBool("OnSwing", false);
    anim.SetBool("IsFalling", false);
    anim.SetBool("OnZipline", false);
    anim.SetBool("OnRamp", false);
    anim.SetBool("OnLadder", false);
  }

  void UpdateLayer(int activeLayerIndex)
  {
    for (int i = 0; i < LAYERCOUNT; i++)
    {
      anim.SetLayerWeight(i, 0);
    }

    anim.SetLayerWeight(activeLayerIndex, 1);
  }

  public void SetMoveType(MoveType newMoveType, Vector3 moveDirection)
  {
    StartCoroutine(ChangeAnim(newMoveType));
    // The direction is stored at once, but the animation swap completes later in ChangeAnim.
    currentDirection = moveDirection;
  }

  public float GetAnimForward()
  {
    // Reports 0 while the active animation is not ready.
    if (currentAnim.isReady)
    {
      return currentAnim.forward;
    }
    else
    {
      return 0;
    }
  }

  public float GetForward()
  {
    return anim.GetFloat("Forward");
  }

  #region Coroutines

  IEnumerator ChangeAnim(MoveType newMoveType)
  {
    // The old animation ends with resetForward false only when switching to swing.
    bool resetForward = !(newMoveType == MoveType.swing);

    // During ragdoll the old animation is not ended and there is no wait, so the swap happens at
    // once.
    if (!isRagdollActive)
    {
      currentAnim.EndAnim(resetForward);

      yield return new WaitForSeconds(currentAnim.endDuration);
    }

    currentAnim = anims.Find(a => a.moveType == newMoveType);
    currentAnim.StartAnim();
    // Polls every frame, and currentMoveType keeps its old value until the new animation reports
    // ready.
    yield return new WaitUntil(() => currentAnim.isReady);
    currentMoveType = newMoveType;
  }

  #endregion
}
