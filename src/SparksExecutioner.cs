/*
 * Destroys its own GameObject Lifetime seconds after Start, one second by default.
 */
using UnityEngine;

public class SparksExecutioner : MonoBehaviour
{
    public float Lifetime = 1f;

    void Start()
    {
        Invoke("Kill", Lifetime);
    }

    void Kill()
    {
        GameObject.Destroy(gameObject);
    }
}
