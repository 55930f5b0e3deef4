/*
 * Deactivates its GameObject on Awake when disableOnAwake is set. It does so at once, or after
 * disableOnAwakeDelay seconds if that is positive.
 */
using UnityEngine;
using System.Collections;

public class UIDisabler : MonoBehaviour
{
    public bool disableOnAwake;
    public float disableOnAwakeDelay;
    // Use this for initialization
    void Awake()
    {
        // activeInHierarchy also counts the parents, so nothing happens while any ancestor is
        // inactive.
        if (IsActive() && disableOnAwake && disableOnAwakeDelay > 0)
        {
            StartCoroutine(DisableInSeconds(disableOnAwakeDelay));
        }
        else if (IsActive() && disableOnAwake)
        {
            DisableObject();
        }
    }

    IEnumerator DisableInSeconds(float seconds)
    {
        float timePassed = 0f;
        // Time is added only after each yielded frame. Because it uses Time.deltaTime, the wait
        // follows the time scale.
        while (timePassed < seconds)
        {
            yield return null;
            timePassed += Time.deltaTime;
        }
        
        DisableObject();
    }

    public void DisableObject()
    {
        this.gameObject.SetActive(false);
    }

    public void EnableObject()
    {
        this.gameObject.SetActive(true);
    }
    public bool IsActive()
    {
        return this.gameObject.activeInHierarchy;
    }
}
