/*
 * Card panel UI that holds references to its border, art and text fields and can slide itself out
 * of view.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using Dalvodor.Siege.Game;

public class SimpleCardDisplayUI : MonoBehaviour
{
    public Image border;
    public Image art;
    public Text title;
    public Text description;
    public Text manaCost;
    DG.Tweening.Tweener offScreen;

    public void InitializeValues(Card card)
    {
    }

    public void TweenOffScreen()
    {

        // Moves the anchored x position 1500 units right of where it is now, over a quarter
        // second.
        offScreen = GetComponent<RectTransform>().DOAnchorPosX(1500, 0.25f).SetRelative();
        offScreen.Play();
    }
}
