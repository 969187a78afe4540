/*
 * On touching anything tagged KillPlane the object is moved back to (0,27,0) rather than
 * destroyed.
 */
using UnityEngine;

public class CollectDestroy : MonoBehaviour
{
    void OnCollisionEnter (Collision collision)
    {
        if (collision.transform.tag == "KillPlane")
        {
            this.transform.position = new Vector3(0,27,0);
        }
    }
}
