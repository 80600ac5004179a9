/*
 * Abstract base for actor animation components. Awake collects the Animator and AnimController
 * from this object, takes the ActorControllerBase and Rigidbody from its parents, and turns on
 * root motion. Subclasses supply StartAnim and EndAnim. The ChangeAnim coroutine crossfades from
 * another fully weighted layer to this component's layerIndex. Move and Stop set the Animator's
 * "Forward" parameter to 1 or 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[System.Serializable]
public abstract class AnimationBase : MonoBehaviour
{

    [System.NonSerialized]
    public Animator anim;
    [System.NonSerialized]
    public Rigidbody rigid;
    [System.NonSerialized]
    public ActorControllerBase control;
    [System.NonSerialized]
    public AnimController animControl;

    /// <summary>
    /// NonSerialized, so the inspector cannot change it; the layer scan in ChangeAnim covers layers
    /// 0 to 9.
    /// </summary>
    [System.NonSerialized]
    public int totalIndexCount =10;
    public MoveType moveType;

    public float startDuration;
    public float endDuration;
    public float moveSpeed;
    public float forward;
    public int layerIndex;

    public bool isReady;

	public void Awake ()
    {
        control = GetComponentInParent<ActorControllerBase>();
        rigid = GetComponentInParent<Rigidbody>();
        anim = GetComponent<Animator>();
        animControl = GetComponent<AnimController>();
        anim.applyRootMotion = true;
	}

    public abstract void StartAnim();

    public abstract void EndAnim(bool resetForward);

    public IEnumerator ChangeAnim()
    {
        //기존 레이어를 찾아서 페이드 인/아웃
        int oldLayerIndex = -1;

        // Only a weight of exactly 1 counts as active, and the first such layer found is the one
        // faded out.
        for (int i = 0; i < totalIndexCount; i++)
            if (anim != null && anim.GetLayerWeight(i) == 1 && i != layerIndex)
            {
                oldLayerIndex = i;
                break;
            }

        // With no other full layer to fade from, this layer is set to full weight at once.
        if (oldLayerIndex == -1)
        {
            if (anim != null)
                anim.SetLayerWeight(layerIndex, 1);

            yield break;
        }

        float animTime = 0.5f;
        float animWeight = 0;
        // Over 0.5 seconds the weight rises 2 per second, about 0.033 per frame at 60 fps, so the
        // fade takes roughly 30 frames.
        float perSecondWeight = 1 / animTime;

        while (animTime > 0.0f)
        {
            anim.SetLayerWeight(layerIndex, animWeight);
            anim.SetLayerWeight(oldLayerIndex, 1 - animWeight);
            animWeight += perSecondWeight * Time.deltaTime;
            animTime -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The final values are set exactly, because the last weight written in the loop falls
        // short of 1.
        anim.SetLayerWeight(layerIndex, 1);
        anim.SetLayerWeight(oldLayerIndex, 0);
    }


    public virtual void Move()
    {
        forward = 1f;
        anim.SetFloat("Forward", forward);
    }

    public virtual void Stop()
    {
        forward = 0f;
        anim.SetFloat("Forward", forward);
    }
}
