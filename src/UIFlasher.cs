/*
 * Flashes the alpha of an Image and of a TextMeshProUGUI on the same object, whichever exist.
 * Alpha moves from beginningAlpha toward targetAlpha over flashDuration, then is set back to
 * beginningAlpha. When scriptEnabled is false, each OnEnable resets and starts a flash. Otherwise
 * callers call Reset, then Flash. isFlashing keeps Flash from starting a second coroutine while
 * one runs, and OnDisable stops any running flash.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class UIFlasher : MonoBehaviour
{
    public float flashDuration = 0.125f; // How long the object should flash before turning clear
    public bool scriptEnabled = true; // If we're enabling this externally, set this to true

    public float targetAlpha = 1f;
    /// <summary>
    /// The curve's value blends between the two alphas: 0 gives beginningAlpha and 1 gives
    /// targetAlpha.
    /// </summary>
    public AnimationCurve flashCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f); // The curve of the flash
    public bool useAnimCurve;
    public bool loop;
    public float beginningAlpha;

    private bool isFlashing;

    private Image flashTarget;
    private TextMeshProUGUI textTarget;

    private void Awake()
    {
        flashTarget = GetComponent<Image>();
        textTarget = GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        if (!scriptEnabled)
        {
            Reset();
            Flash();
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void Reset()
    {
        // The components are fetched again when still null, since Reset can run before Awake has
        // cached them.
        if (flashTarget == null)
            flashTarget = GetComponent<Image>();
        if (textTarget == null)
            textTarget = GetComponent<TextMeshProUGUI>();

        isFlashing = false;
        if (flashTarget != null)
        {
            Color newColor = new Color(flashTarget.color.r, flashTarget.color.g, flashTarget.color.b, beginningAlpha);
            flashTarget.color = newColor;
        }
        if (textTarget != null)
        {
            Color newColor = new Color(textTarget.color.r, textTarget.color.g, textTarget.color.b, beginningAlpha);
            textTarget.color = newColor;
        }
    }

    public void Flash()
    {
        if (!isFlashing)
        {
            StartCoroutine(BeginFlash());
            isFlashing = true;
        }
    }

    private IEnumerator BeginFlash()
    {
        float timePassed = 0f;
        while (timePassed < flashDuration)
        {
            float flashAlpha = targetAlpha;
            if (useAnimCurve)
            {
                // Example: beginningAlpha 0, targetAlpha 1 and the default linear curve give 0.5
                // halfway through.
                flashAlpha = beginningAlpha + (targetAlpha - beginningAlpha) * flashCurve.Evaluate(Mathf.Clamp01(timePassed / flashDuration));
            }
            else
            {
                // The sine rises from 0 to 1 and falls back, so the alpha peaks at targetAlpha
                // halfway. With 0.125 seconds, the peak is at 0.0625.
                flashAlpha = beginningAlpha + (targetAlpha - beginningAlpha) * Mathf.Sin(timePassed / flashDuration * Mathf.PI);
            }

            if (flashTarget != null)
            {
                Color newColor = new Color(flashTarget.color.r, flashTarget.color.g, flashTarget.color.b, flashAlpha);
                flashTarget.color = newColor;
            }
            if (textTarget != null)
            {
                Color newColor = new Color(textTarget.color.r, textTarget.color.g, textTarget.color.b, flashAlpha);
                textTarget.color = newColor;
            }

            yield return null;
            timePassed += Time.deltaTime;

            // With loop set, the timer never reaches flashDuration at the loop check, so the flash
            // repeats until the coroutine is stopped.
            if (timePassed >= flashDuration && loop)
            {
                timePassed = 0f;
            }
        }

        if (flashTarget != null)
        {
            Color newColor = new Color(flashTarget.color.r, flashTarget.color.g, flashTarget.color.b, beginningAlpha);
            flashTarget.color = newColor;
        }
        if (textTarget != null)
        {
            Color newColor = new Color(textTarget.color.r, textTarget.color.g, textTarget.color.b, beginningAlpha);
            textTarget.color = newColor;
        }
        isFlashing = false;
    }
}
