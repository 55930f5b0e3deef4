using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a list of panels plus size, top and bottom offsets set in the inspector, defaulting to -80
/// and 60.
/// </summary>
public class IphoneXCanvasFixer : MonoBehaviour
{
    public List<RectTransform> panelsToShorten;
    public float widthOrHeight;
    public float top = -80;
    public float bottom = 60;

    private void Awake()
    {

    }
}
