/*
 * Pulses this object's scale and colour forever. Start joins a uniform scale tween toward
 * pulseSize with a colour tween for each Image, Text or TextMeshProUGUI found in Awake, so all of
 * them run together over pulseTime. After pulseDelay the sequence yoyos: with pulseSize 1.5 and
 * pulseTime 1, the object grows to 1.5 in one second and shrinks back in the next.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPulser : MonoBehaviour
{
	public float pulseSize = 1.5f;
	public Color pulseColor = Color.white;
	public float pulseTime = 1f;
	public float pulseDelay = 3f;
	public Ease pulseEase = Ease.Linear;
	
	private Sequence pulseSequence;
	private Tweener pulseTween;
	private Image pulseImage;
	private Text pulseText;
	private TextMeshProUGUI pulseTextMeshProUgui;

	private void Awake()
	{
		pulseImage = GetComponent<Image>();
		pulseText = GetComponent<Text>();
		pulseTextMeshProUgui = GetComponent<TextMeshProUGUI>();
	}

	private void Start()
	{
		pulseSequence = DOTween.Sequence();

		pulseTween = transform.DOScale(pulseSize, pulseTime);
		pulseSequence.Join(pulseTween);

		// Each graphic type is optional; a missing component adds no tween.
		if(pulseImage != null)
		{
			Tweener pulseColorTween = pulseImage.DOColor(pulseColor, pulseTime);
			pulseSequence.Join(pulseColorTween);
		}

		if(pulseText != null)
		{
			Tweener pulseColorTween = pulseText.DOColor(pulseColor, pulseTime);
			pulseSequence.Join(pulseColorTween);
		}

		if (pulseTextMeshProUgui != null)
		{
			Tweener pulseColorTween = pulseTextMeshProUgui.DOColor(pulseColor, pulseTime);
			pulseSequence.Join(pulseColorTween);
		}

		pulseSequence.SetDelay(pulseDelay);
		pulseSequence.SetLoops(-1, LoopType.Yoyo);
		pulseSequence.Play();
	}
}
