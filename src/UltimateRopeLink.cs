using UnityEngine;

/// <summary>
/// Component that holds only the ExtensibleKinematic flag; as a public field on a MonoBehaviour,
/// Unity serializes it.
/// </summary>
public class UltimateRopeLink : MonoBehaviour
{
    /// <summary>
    /// Wether the rope is using kinematics (enable object extensibility) or not
    /// </summary>
    public bool ExtensibleKinematic;
}
