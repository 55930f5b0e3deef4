/*
 * Shows a confirmation popup for buying a gold package and hands the confirmed purchase to the
 * shop. Show fills in the package sprite, the localized texts and the cost, plays a scale pop-in
 * and a background fade, and then opens the popup through its PopupHandler. It keeps the package
 * index so that PurchaseClick can pass that same index to ShopUI.PurchaseGold.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class PurchaseCoinsPopup : MonoBehaviour
    {
        public ShopUI shop;
        public Image goldImage;
        public TextMeshProUGUI goldCostText;
        public TextMeshProUGUI purchaseText;
        public TextMeshProUGUI rewardText;
        public PopupHandler disabler;

        public Image container;
        public AnimationCurve popInAnimCurve;
        public float popInDuration;
        public float fadeInDuration;

        public Image blackBackground;

        int goldItemIndex;

        /// <summary>
        /// index picks both the sprite in goldPackageSprites and, later, the package that is
        /// bought, so it must be valid for both.
        /// </summary>
        public void Show(GoldStoreItemId item, int cost, int goldReward, int index, bool canAfford)
        {
            goldItemIndex = index;

            goldImage.sprite = SpriteManager.instance.goldPackageSprites[index];
            // The enum value becomes its name with "_Name" appended, and that string is the
            // localization key for the package title.
            purchaseText.text = string.Format(ScriptLocalization.Get("GoldPurchaseConfirm"), ScriptLocalization.Get(item + "_Name"));
            rewardText.text = string.Format(ScriptLocalization.Get("GoldPurchaseConfirmAward"), goldReward.ToString("N0"));
            goldCostText.text = cost.ToString("N0");
            goldCostText.color = canAfford ? shop.canAffordColor : shop.cantAffordColor;

            // Scale is reset to 0.1 before tweening to 1, so each opening plays the pop-in from
            // the same starting size.
            container.GetComponent<RectTransform>().localScale = new Vector3(0.1f, 0.1f, 0.1f);
            container.GetComponent<RectTransform>().DOScale(1f, popInDuration).SetEase(popInAnimCurve);

            Color tempColor = blackBackground.color;
            tempColor.a = 0f;
            blackBackground.color = tempColor;

            blackBackground.DOFade(0.75f, fadeInDuration).SetEase(Ease.OutQuint);

            disabler.Show();
        }

        public void PurchaseClick()
        {
            // The popup is hidden before the purchase call, so it is already closing while ShopUI
            // handles the purchase.
            Hide();
            shop.PurchaseGold(goldItemIndex);
        }

        public void Hide()
        {
            disabler.Hide();
        }
    }
}
