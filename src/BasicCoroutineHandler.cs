/*
 * Runs callbacks after a delay or once per frame on one persistent coroutine host. It keeps a
 * single static Instance, and later copies destroy their own GameObject.
 */
using UnityEngine;
using System.Collections;
using System;

public class BasicCoroutineHandler : MonoBehaviour
{
    public static BasicCoroutineHandler Instance { get; private set; }

    private void Awake()
    {
        // The first handler to wake keeps Instance, and every later one removes itself.
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void WaitForFixedUpdate(Action callback)
    {
        StartCoroutine(WaitingCoroutines(new WaitForFixedUpdate(), callback));
    }

    public void WaitForSeconds(float time, Action callback)
    {
        StartCoroutine(WaitingCoroutines(new WaitForSeconds(time), callback));
    }

    public void WaitForEndOfFrame(Action callback)
    {
        StartCoroutine(WaitingCoroutines(new WaitForEndOfFrame(), callback));
    }

    IEnumerator WaitingCoroutines<T>(T yieldType, Action callback) where T : YieldInstruction
    {
        yield return yieldType;
        callback?.Invoke();
    }

    /// <summary>
    /// Always waits one frame before the first check, then accumulates deltaTime and loops while
    /// the callback returns true.
    /// </summary>
    private IEnumerator UpdateWhile(CustomUpdateDelegate callback, Action onCompletedCallback = null)
    {
        float timeElapsed = 0f;

        do
        {
            yield return null;
            timeElapsed += Time.deltaTime;
        } while (callback(timeElapsed));

        onCompletedCallback?.Invoke();
    }
    public void WaitUntil(CustomWaitDelegate callback, Action onCompletedCallback = null)
    {
        // Inverts the condition, so the loop ends on the first frame where callback returns true,
        // at the earliest one frame after the call.
        StartCoroutine(UpdateWhile(time => !callback(), () => { onCompletedCallback?.Invoke(); }));
    }
    public void UpdateForSeconds(float sec, Action<float> callback, Action onCompletedCallback = null)
    {
        // Elapsed time is clamped before it is passed on. With sec 1, a frame at 1.02 s reports 1
        // and ends the loop.
        StartCoroutine(UpdateWhile(timeElapsed =>
        {
            callback(Mathf.Clamp(timeElapsed, 0, sec));
            return timeElapsed < sec;
        }, onCompletedCallback));
    }
}
