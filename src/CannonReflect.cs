/*
 * When this body hits an object without a Rigidbody, its velocity is reset to 3 up plus 3 along
 * its forward.
 */
using UnityEngine;

public class CannonReflect : MonoBehaviour
{
    private Rigidbody rigid;
    void Awake()
    {
      rigid = GetComponent<Rigidbody>();
    }

      private void OnCollisionEnter(Collision collision)
      {
        if (collision.gameObject.GetComponent<Rigidbody>() == null)
        {
          rigid.velocity = Vector3.up * 3 + transform.forward * 3;
        }
      }
}
