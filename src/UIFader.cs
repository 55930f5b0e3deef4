/*
 * Waits fadeDelay seconds, then fades an Image's alpha and a CanvasGroup's alpha, whichever of
 * them exist, from 1 to 0 over fadeTime.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIFader: MonoBehaviour
{
    public float fadeDelay;
    public float fadeTime;

    private Image targetGraphic;
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        targetGraphic = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Start()
    {
        // The coroutine starts only when at least one target exists. The null checks inside handle
        // the case where only one of them exists.
        if (targetGraphic != null || canvasGroup != null)
            StartCoroutine(DoFade());
    }
   
    private IEnumerator DoFade()
    {
        // WaitForSeconds follows the time scale, so a zero time scale holds the fade at full
        // alpha.
        yield return new WaitForSeconds(fadeDelay);

        float timePassed = 0f;
        // The loop ends on a small alpha, so alpha is set to 0 after it; a zero fadeTime skips the loop.
        while (timePassed < fadeTime)
        {
            if (canvasGroup != null)
            {
                // Example: with fadeTime 2 and 0.5 seconds passed, alpha is 0.75.
                canvasGroup.alpha = 1f - timePassed / fadeTime;
            }
            if (targetGraphic != null)
            {
                Color newColor = new Color(targetGraphic.color.r, targetGraphic.color.g, targetGraphic.color.b, 1f - timePassed / fadeTime);
                targetGraphic.color = newColor;
            }

            yield return null;
            timePassed += Time.deltaTime;
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
        if (targetGraphic != null)
        {
            Color finalColor = targetGraphic.color;
            finalColor.a = 0f;
            targetGraphic.color = finalColor;
        }
    }
}
