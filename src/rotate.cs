using UnityEngine;

/// <summary>
/// In FixedUpdate, Time.deltaTime is the fixed step, so each speed is in degrees per second.
/// </summary>
public class rotate : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void FixedUpdate()
    {
        transform.Rotate(speedX * Time.deltaTime, speedY * Time.deltaTime, speedZ * Time.deltaTime);
    }
    public float speedX = 10f;
    public float speedY = 10f;
    public float speedZ = 10f;
}
