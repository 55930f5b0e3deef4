using UnityEngine;

public class ToggleUIButton : MonoBehaviour
{
    // this script can be used to show/hide the UI.
    public GameObject toggle;

    /// <summary>
    /// Flips the object's own active flag; an inactive parent still keeps it hidden.
    /// </summary>
    public void ToggleUI()
    {
        toggle.SetActive(!toggle.activeSelf);
    }
}
