/*
 * Switches the card-placement overlay between two modes. One mode shows the blue and red half
 * zones; the other shows a single whole-map zone whose fill and border colors say whether the card
 * can be played. TurnOnWholeMap hides the halves and colors the whole map. UpdateWholeMapColor can
 * also be called alone to recolor it while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class CardPlayableZone : MonoBehaviour
    {
        [Header("Half Zone")]
        public RectTransform blueSide;
        public RectTransform redSide;

        [Header("Full Zone")]
        public RectTransform wholeMap;
        public Image wholeMapBorder;
        public Image wholeMapFill;

        public Color wholeMapPlayableColor;
        public Color wholeMapUnlayableColor;

        public Color wholeMapPlayableBorderColor;
        public Color wholeMapUnlayableBorderColor;

        public void TurnOnWholeMap(bool isPlayable)
        {
            blueSide.gameObject.SetActive(false);
            redSide.gameObject.SetActive(false);
            wholeMap.gameObject.SetActive(true);
            UpdateWholeMapColor(isPlayable);
        }

        public void UpdateWholeMapColor(bool isPlayable)
        {
            // The border and the fill always switch together to the playable or the unplayable
            // pair.
            wholeMapBorder.color = isPlayable ? wholeMapPlayableBorderColor : wholeMapUnlayableBorderColor;
            wholeMapFill.color = isPlayable ? wholeMapPlayableColor : wholeMapUnlayableColor;
        }

        /// <summary>
        /// Shows both halves and hides the whole map; its colors are left as they were.
        /// </summary>
        public void TurnOnZoneRestriction()
        {
            blueSide.gameObject.SetActive(true);
            redSide.gameObject.SetActive(true);
            wholeMap.gameObject.SetActive(false);
        }
    }
}
