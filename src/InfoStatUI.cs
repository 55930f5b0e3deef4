/*
 * Fills one stat row of an info panel with an icon, a localized title, a value and an optional
 * upgrade delta. Each Initialize call kills the previous flash sequence and builds a new paused,
 * endlessly looping one. The sequence is played and the flash shown only when an upgrade string is
 * given. Some stat keys tint the row's Image with damageStatColor, while most heal keys and
 * maxDamageIncrease return early and leave the color unchanged.
 */
using DG.Tweening;
using Dalvodor.Siege.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoStatUI : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI title;
    public TextMeshProUGUI value;
    public TextMeshProUGUI upgradeText;
    
    public RectTransform upgradeFlash;
    
    public RectTransform warriorStatsButton;

    private float tweenLength = 1f;

    private Sequence playTweenSequence;
    
    public Color damageStatColor;

    private void InitializeTween()
    {
        if (playTweenSequence != null)
        {
            playTweenSequence.Kill();
            playTweenSequence = null;
        }

        var statRT = GetComponent<RectTransform>();

        playTweenSequence = DOTween.Sequence();
        
        upgradeFlash.anchoredPosition = new Vector2(0f, upgradeFlash.anchoredPosition.y);
        // Slides the flash from x = 0 to 1.5375 times the row width (1.025 × 1.5) over three
        // quarters of tweenLength, which is 0.75 s at the default of 1.
        var flashSlide = upgradeFlash.DOAnchorPosX(statRT.sizeDelta.x * 1.025f * 1.5f, tweenLength * 3 / 4).SetEase(Ease.InSine);
        
        upgradeFlash.localScale = new Vector3(0f, upgradeFlash.localScale.y, upgradeFlash.localScale.z);
        // Grows the flash's X scale from zero to 2 in 0.375 s, running alongside the slide.
        var flashWidth = upgradeFlash.DOScaleX(2f, tweenLength * 3 / 8).SetEase(Ease.InSine);
        
        playTweenSequence.Join(flashSlide);
        playTweenSequence.Join(flashWidth);
        // Both joined tweens start together, so the pause follows the 0.75 s slide, and each loop
        // lasts 0.75 + 0.25 = 1 s.
        playTweenSequence.AppendInterval(tweenLength / 4);
        playTweenSequence.SetLoops(-1);
        // The sequence is held paused until Initialize finds a non-empty upgrade.
        playTweenSequence.Pause();
    }

    public void Initialize(string statKey, Sprite staticon, string valueText, string upgrade, bool isUnit)
    {
        InitializeTween();
        
        if (warriorStatsButton != null)
        {
            warriorStatsButton.gameObject.SetActive(false);
        }
        
        icon.sprite = staticon;

        title.text = I2.Loc.ScriptLocalization.Get(statKey);
        
        value.text = string.Format(valueText);
        
        upgradeFlash.gameObject.SetActive(false);
        
        if (!string.IsNullOrEmpty(upgrade))
        {
            playTweenSequence.Play();

            // A leading minus is kept as given, and anything else gets a plus, so "5" shows as
            // "+5" and "-3" stays "-3".
            if (upgrade[0] == '-')
                upgradeText.text = string.Format("{0}", upgrade);
            else
                upgradeText.text = string.Format("{0}", "+" + upgrade);
            
            upgradeFlash.gameObject.SetActive(true);

        }
        else
            upgradeText.text = string.Empty;
        
        // && binds tighter than ||, so "healAmount" returns here, while "healWindupDuration" falls
        // through and is tinted below, as is maxDamageIncrease excepted.
        if (statKey.ToLower().Contains("heal") && statKey != "healWindupDuration" || statKey == "maxDamageIncrease")
        {
            return;
        }
        
        if (statKey.ToLower().Contains("damage")
            || statKey == "splashRadius"
            || statKey == "lineLength"
            || statKey == "lineJumpDistance"
            || statKey == "spinTickDuration"
            || statKey == "weaponAppearDuration"
            || statKey.ToLower().Contains("maxspinattacks")
            || statKey.Contains("projectileSplashRadius")
            || statKey.Contains("hpPercentReduction")
            || statKey == "healWindupDuration"
            || statKey == "stormTotalDuration"
            || statKey == "manaPatchRadius"
            || statKey == "empowerMultiplier")
        {
            GetComponent<Image>().color = damageStatColor;
        }
        
    }

    public void OnWarriorStatsButtonClick()
    {
        // Hands this row's RectTransform to the info panel, which places the warrior stats popup
        // from it.
        GameMaster.instance.pmc.mainMenu.infoPanel.ShowWarriorStatsPopup(GetComponent<RectTransform>());
    }
}
