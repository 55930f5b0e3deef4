// Stand-in for UltimateRope (Ultimate Rope Editor asset): the rope component, which only gets
// enabled and disabled.
using UnityEngine;

public class UltimateRope : MonoBehaviour
{
}
