/*
 * Component whose Start and Update methods are both empty.
 */
using UnityEngine;

public class End : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
