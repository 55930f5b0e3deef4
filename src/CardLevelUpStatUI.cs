/*
 * Shows one stat row of a card level-up screen, going from the old value to the new one. Awake
 * caches the RectTransforms. Initialize fills in the icon, the localized title, the starting value
 * and the signed upgrade text, stores the end value, resets scales and builds a paused tween
 * sequence. ShowStat reveals the row and then either plays that sequence or shows the upgrade text
 * at once. Initialize must run before ShowStat, because the sequence only exists after Initialize.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Dalvodor.Siege.Game;
using TMPro;

public class CardLevelUpStatUI : MonoBehaviour
{
    public Image icon;
	public TextMeshProUGUI title;
	public TextMeshProUGUI value;
	public TextMeshProUGUI upgradeText;
	public GameObject revealer;

	Sequence playTweenSequence;

	string newValue;

	RectTransform thisRect;
	RectTransform valueTextRect;
	RectTransform upgradeTextRect;

	void Awake()
	{
		thisRect = GetComponent<RectTransform>();
		upgradeTextRect = upgradeText.GetComponent<RectTransform>();
		valueTextRect = value.GetComponent<RectTransform>();
	}

    void InitializeTween()
    {
		// Kills any earlier sequence so that a second Initialize doesn't leave two sequences
		// punching the same rects.
		if (playTweenSequence != null)
        {
			playTweenSequence.Kill();
			playTweenSequence = null;
        }

		playTweenSequence = DOTween.Sequence();
		// The punch is X-only, so the row stretches horizontally.
		var objectPunch = thisRect.DOPunchScale(new Vector3(0.2f, 0, 0), 0.3f, 10, 1f);
		var valueObjPunch = upgradeText.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.25f, 0.25f), 0.3f, 10, 1f).OnPlay(() =>
		{
			upgradeText.gameObject.SetActive(true);
		});
		// The 0.1 s delay swaps the value text to the new value just after the upgrade text
		// appears.
		var valueTextPunch = value.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.25f, 0.25f), 0.3f, 10, 1f).SetDelay(0.1f).OnPlay(()=> 
		{
			value.text = newValue;
		});

		playTweenSequence.Join(objectPunch);
		// Order: the row punches, then a 0.25 s pause, then the upgrade text and value text punch
		// together.
		playTweenSequence.AppendInterval(0.25f);
		playTweenSequence.Append(valueObjPunch);
		playTweenSequence.Join(valueTextPunch);

		// Stays paused until ShowStat plays it.
		playTweenSequence.Pause();
    }

	public void Initialize(string statKey, Sprite staticon, string startValue, string upgradeValue, string endValue)
	{
		thisRect.localScale = Vector3.one;
		icon.sprite = staticon;
		title.text = ScriptLocalization.Get(statKey);
		value.text = startValue;
		valueTextRect.localScale = Vector3.one;
		newValue = endValue;
		// Reads the first character, so upgradeValue needs at least one. "-2" is kept as "-2"; "5"
		// becomes "+5".
		if (upgradeValue[0] == '-')
        {
			upgradeText.text = string.Format("{0}", upgradeValue);
		}
		else
        {
			upgradeText.text = string.Format("{0}", "+" + upgradeValue);
		}
		
		// Hidden until the tween's OnPlay or ShowStat(false) turns it on.
		upgradeText.gameObject.SetActive(false);
		upgradeTextRect.localScale = Vector3.one;
		InitializeTween();
	}

	public void ShowStat(bool playAnim = true)
    {
		revealer.SetActive(true);
		if(playAnim)
        {
			playTweenSequence.Play();
		}
		else
        {
			// Without the animation, only the upgrade text is shown here.
			upgradeText.gameObject.SetActive(true);
		}
		
    }
}
