/*
 * Sizes this RectTransform once, in Start, to fill the gap between neighbouring rects.
 * Horizontally the gap runs from left's right edge to right's left edge; vertically from top's
 * bottom edge to bottom's top edge. Padding is added on each axis, and the pivot and a zero local
 * position place the rect. If either neighbour of an axis is missing, that axis stretches across
 * the whole parent instead, with anchors at 0 and 1 and a zero sizeDelta. GetBound finds each edge
 * from the neighbour's local position, size and pivot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINegativeSpaceFitter : MonoBehaviour
{
    private enum LocalBoundary
    {
        Left, Right, Top, Bottom
    }

    public RectTransform top;
    public RectTransform bottom;
    public RectTransform left;
    public RectTransform right;

    public Padding padding;

    private RectTransform trans;

    void Start()
    {
        trans = GetComponent<RectTransform>();

        // Make sure to set the anchors to center always
        trans.anchorMin = new Vector2(0.5f, 0.5f);
        trans.anchorMax = new Vector2(0.5f, 0.5f);

        float horLeft = 0f, horRight = 0f, verBot = 0f, verTop = 0f;

        // Get Horizontal width
        if (left != null && right != null)
        {
            horLeft = GetBound(left, LocalBoundary.Right);
            horRight = GetBound(right, LocalBoundary.Left);

            float sizeX = (Mathf.Abs(horRight - horLeft)) + padding.left + padding.right;
            trans.sizeDelta = new Vector2(sizeX, trans.sizeDelta.y);
            // Example: horLeft -150, horRight 50 and 10 padding per side give sizeX 220 and pivot
            // 160/220. With x at 0, the edges land at -160 and 60.
            trans.pivot = new Vector2((Mathf.Abs(horLeft) + padding.right) / sizeX, trans.pivot.y);
            trans.localPosition = new Vector3(0, trans.localPosition.y, trans.localPosition.z);
        }
        else
        {
            trans.anchorMin = new Vector2(0, trans.anchorMin.y);
            trans.anchorMax = new Vector2(1, trans.anchorMin.y);
            trans.sizeDelta = new Vector2(0, trans.sizeDelta.y);
        }

        // Get Vertical width
        if (bottom != null && top != null)
        {
            verTop = GetBound(top, LocalBoundary.Bottom);
            verBot = GetBound(bottom, LocalBoundary.Top);

            // Vertical counterpart: with verTop 100, verBot -50 and no padding, sizeY is 150, the
            // pivot is 50/150, and y at 0 puts the edges at -50 and 100.
            float sizeY = (Mathf.Abs(verBot - verTop)) + padding.top + padding.bottom;
            trans.sizeDelta = new Vector2(trans.sizeDelta.x, sizeY);
            trans.pivot = new Vector2(trans.pivot.x, (Mathf.Abs(verBot) + padding.bottom) / sizeY);
            trans.localPosition = new Vector3(trans.localPosition.x, 0, trans.localPosition.z);
        }
        else
        {
            trans.anchorMin = new Vector2(trans.anchorMin.x, 0);
            trans.anchorMax = new Vector2(trans.anchorMax.x, 1);
            trans.sizeDelta = new Vector2(trans.sizeDelta.x, 0);
        }
    }

    private float GetBound(RectTransform rectTransform, LocalBoundary bound)
    {
        Vector3[] cornerPositions = new Vector3[4];
        rectTransform.GetLocalCorners(cornerPositions);

        float result = 0f;
        for (int i = 0; i < cornerPositions.Length; i++)
        {
            switch (bound)
            {
                case LocalBoundary.Left:
                    // Example: localPosition.x 100, width 40 and pivot 0.5 give Left 80 and Right
                    // 120.
                    result = rectTransform.localPosition.x - (rectTransform.rect.width * rectTransform.pivot.x); break;
                case LocalBoundary.Right:
                    result = rectTransform.localPosition.x + (rectTransform.rect.width * (1f - rectTransform.pivot.x)); break;
                case LocalBoundary.Bottom:
                    result = rectTransform.localPosition.y - (rectTransform.rect.height * rectTransform.pivot.y); break;
                case LocalBoundary.Top:
                    result = rectTransform.localPosition.y + (rectTransform.rect.height * (1f - rectTransform.pivot.y)); break;
            }
        }

        return result;
    }
}
