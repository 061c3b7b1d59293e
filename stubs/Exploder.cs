// Stand-in for the Exploder asset's component, which Level only holds; not the asset's code.
using UnityEngine;

namespace Exploder
{
    public class ExploderObject : MonoBehaviour
    {
    }
}
