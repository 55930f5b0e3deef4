using UnityEngine;

/// <summary>
/// Marks the flat blob-shadow mesh under a unit model. Renderers under it keep their own material
/// when a unit is team-coloured, and UnitVisualizer switches them off and on with the unit.
/// </summary>
public class BlobShadow : MonoBehaviour
{
}
