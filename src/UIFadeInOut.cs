/*
 * Pulses an Image's alpha between 0 and 1 every frame, keeping its colour channels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFadeInOut: MonoBehaviour
{
    public float speed = 10f; // Speed to alpha in and out

    private Image targetGraphic;

    private void Awake()
    {
        targetGraphic = GetComponent<Image>();
    }

    private void Update()
    {
        // Halving the sine and adding 0.5 maps it to 0..1. At speed 10, one cycle takes about 1.97
        // seconds.
        float sinResult = (Mathf.Sin(Time.time / Mathf.PI * speed) / 2f) + 0.5f;
        Color newColor = new Color(targetGraphic.color.r, targetGraphic.color.g, targetGraphic.color.b, sinResult);
        targetGraphic.color = newColor;
    }
}
