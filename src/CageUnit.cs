/*
 * Component that holds a reference to one bubble GameObject.
 */
using UnityEngine;

public class CageUnit : MonoBehaviour
{
    public GameObject bubble;
}
