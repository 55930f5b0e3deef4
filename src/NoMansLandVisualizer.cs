/*
 * Holds a ground mesh and publishes the most recently awakened instance through the static
 * instance field.
 */
using UnityEngine;

public class NoMansLandVisualizer : MonoBehaviour
{
    public MeshRenderer groundMesh;

    public static NoMansLandVisualizer instance;

    void Awake() 
    {
        instance = this;
    }

    public void SetRedSideBlend(Texture2D blendTex)
    {
    }

    public void SetBlueSideBlend(Texture2D blendTex)
    {
    }
}
