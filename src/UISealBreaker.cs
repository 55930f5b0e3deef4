/*
 * Breaks a four-piece seal. BreakSeal pushes the north, west, east and south pieces outward and
 * fades their images to alpha 0, all at once over explosionDuration. Every piece needs an Image
 * component for the fade step.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UISealBreaker : MonoBehaviour
{
	public RectTransform northPiece, westPiece, eastPiece, southPiece;
	public float explosionRadius = 100f;
	public float explosionDuration = 0.25f;
	
	/// <summary>
	/// Kept only as references to the tweens most recently started by BreakSeal.
	/// </summary>
	private Tweener northTween, westTween, eastTween, southTween, northAlphaTween, westAlphaTween, eastAlphaTween, southAlphaTween;
	
	public void BreakSeal()
	{
		// Every piece moves relatively outward in its own direction by the same amount, so with radius 100
		// each piece ends 100 units away from where it started.
		northTween = northPiece.DOAnchorPosY(explosionRadius, explosionDuration).SetRelative();
		westTween = westPiece.DOAnchorPosX(-explosionRadius, explosionDuration).SetRelative();
		eastTween = eastPiece.DOAnchorPosX(explosionRadius, explosionDuration).SetRelative();
		southTween = southPiece.DOAnchorPosY(-explosionRadius, explosionDuration).SetRelative();
		northTween.Play();
		westTween.Play();
		eastTween.Play();
		southTween.Play();

		// The fades share the move duration, so each piece is invisible exactly when it stops
		// moving.
		northAlphaTween = northPiece.GetComponent<Image>().DOFade(0, explosionDuration);
		westAlphaTween = westPiece.GetComponent<Image>().DOFade(0, explosionDuration);
		eastAlphaTween = eastPiece.GetComponent<Image>().DOFade(0, explosionDuration);
		southAlphaTween = southPiece.GetComponent<Image>().DOFade(0, explosionDuration);
		northAlphaTween.Play();
		westAlphaTween.Play();
		eastAlphaTween.Play();
		southAlphaTween.Play();
		
	}
}
