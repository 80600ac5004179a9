using UnityEngine;

/// <summary>
/// Fails the actor on this object when anything tagged "Obstacle" hits it, pushing it away from
/// the obstacle and up.
/// </summary>
public class ActorCollision : MonoBehaviour
{
    public float hitForce = 10f;

    private ActorControllerBase _actor;

    private void Start()
    {
        _actor = GetComponent<ActorControllerBase>();
        _actor.ColliderListener.onCollisionEnter += collision => OnHit(collision.gameObject);
        _actor.ColliderListener.onTriggerEnter += other => OnHit(other.gameObject);
    }

    private void OnHit(GameObject other)
    {
        if (!other.CompareTag("Obstacle"))
            return;

        var away = transform.position - other.transform.position;
        away.y = 0;
        if (away.sqrMagnitude < 0.0001f)
            away = -transform.forward;
        _actor.Fail(away.normalized * hitForce + Vector3.up * (hitForce * .5f));
    }
}
