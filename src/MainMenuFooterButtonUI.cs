/*
 * Animates a footer button between its normal and selected looks with DOTween. Selecting stretches
 * the button vertically and widens its layout width by buttonSelectedSize, while the icon is
 * scaled by the inverse; deselecting tweens everything back. MakeGold and MakeUnGold swap the
 * background material and highlight sprite. The selected flag decides whether the highlight stays
 * visible once gold is removed.
 */
using DG.Tweening;
using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuFooterButtonUI : MonoBehaviour {

    private Sequence unpopTweenSequence;
    public Image selectionHighlight;
    public Image icon;
    public Material grayscaleMat;

    /// <summary>
    /// The unselected preferred width, read in Awake; both directions start from it, so a
    /// LayoutElement must be present by Awake.
    /// </summary>
    private float initialPreferredWidth;
    
    private Image bgImage;

    public float buttonSelectedSize = 1.2f;
    public float buttonTweenDuration = 0.15f;
    public Ease buttonTweenEase = Ease.InOutBounce;
    bool selected;

    private void Awake() {
        bgImage = GetComponent<Image>();
        LayoutElement lElement = GetComponent<LayoutElement>();
        initialPreferredWidth = lElement.preferredWidth;
    }

    public void ActivateSelectionVisuals() {
        selectionHighlight.gameObject.SetActive(true);
        LayoutElement lElement = GetComponent<LayoutElement>();
        
        // Stops a sequence still running from an earlier call before new tweens start; the first
        // call creates the sequence.
        if(unpopTweenSequence != null) unpopTweenSequence.Kill();
        else unpopTweenSequence = DOTween.Sequence();

        // Snaps to the unselected state first, so the tween always starts from the same size.
        transform.localScale = new Vector3(transform.localScale.x, 1f, transform.localScale.z);
        lElement.preferredWidth = initialPreferredWidth;

        Tweener scaleTween = transform.DOScaleY(buttonSelectedSize, buttonTweenDuration).SetEase(buttonTweenEase);
        // The icon shrinks by the inverse factor to keep its on-screen height: with 1.2, button
        // 1.2 × icon 0.833 ≈ 1. Width goes, for example, from 100 to 120.
        Tweener iconTween = icon.transform.DOScaleY(1f / buttonSelectedSize, buttonTweenDuration).SetEase(buttonTweenEase);
        Tweener sizeTween = lElement.DOPreferredSize(new Vector2(lElement.preferredWidth * buttonSelectedSize, lElement.preferredHeight), buttonTweenDuration).SetEase(buttonTweenEase);

        selectionHighlight.sprite = SpriteManager.instance.selectionFooterButton;

        unpopTweenSequence.Join(scaleTween);
        unpopTweenSequence.Join(iconTween);
        unpopTweenSequence.Join(sizeTween);

        unpopTweenSequence.Play();

        selected = true;
    }

    public void DeactivateSelectionVisuals() {
        selectionHighlight.gameObject.SetActive(false);
        LayoutElement lElement = GetComponent<LayoutElement>();

        if(unpopTweenSequence != null) unpopTweenSequence.Kill();
        else unpopTweenSequence = DOTween.Sequence();

        // Snaps to the fully selected state, then tweens back; for example, width 120 / 1.2
        // returns to 100.
        transform.localScale = new Vector3(transform.localScale.x, buttonSelectedSize, transform.localScale.z);
        lElement.preferredWidth = initialPreferredWidth * buttonSelectedSize;

        Tweener scaleTween = transform.DOScaleY(1f, buttonTweenDuration).SetEase(buttonTweenEase);
        Tweener iconTween = icon.transform.DOScaleY(1f, buttonTweenDuration).SetEase(buttonTweenEase);
        Tweener sizeTween = lElement.DOPreferredSize(new Vector2(lElement.preferredWidth / buttonSelectedSize, lElement.preferredHeight), buttonTweenDuration).SetEase(buttonTweenEase);
   
        unpopTweenSequence.Join(scaleTween);
        unpopTweenSequence.Join(iconTween);
        unpopTweenSequence.Join(sizeTween);
        unpopTweenSequence.Play();

        selected = false;
    }
    
    public void MakeGold() {
        bgImage.material = grayscaleMat;
        selectionHighlight.gameObject.SetActive(true);
        selectionHighlight.sprite = SpriteManager.instance.goldFooterButton;
    }

    public void MakeUnGold() {
        // A null material restores the default UI material. The highlight stays visible only if
        // the button is selected.
        bgImage.material = null;
        selectionHighlight.sprite = SpriteManager.instance.selectionFooterButton;
        selectionHighlight.gameObject.SetActive(selected);
    }
}
