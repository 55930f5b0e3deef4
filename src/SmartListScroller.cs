using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

public class LeaderboardEntryData
{
    public LeaderboardView lbViewType;
    public string name;
    public int victoryPoints;
    public string Id;
    public int rank;
    public Sprite image;
}

public class SmartListScroller : MonoBehaviour
{
    public LeaderboardEntryUI leaderboardEntryUIPrefab;

    // Top and bottom extra entries needed for wrap around
    public int extraLeaderboardUIEntryCount;
    public float itemHeight;

    public ScrollRect scrollRect;
    private List<LeaderboardEntryData> leaderboardData;
    private List<LeaderboardEntryUI> leaderboardEntryUIs;
    private int lastKnownFirstItemIndex = -1;

    void Awake()
    {
        this.leaderboardEntryUIs = new List<LeaderboardEntryUI>();
    }

    /// <summary>
    /// Gets the index of the element displayed at the top of the visible region
    /// </summary>
    /// <value>The index of the first shown item.</value>
    private int FirstShownItemIndex
    {
        get
        {
            if (this.leaderboardData == null)
            {
                return 0;
            }

            // Content y grows as the list scrolls up, so y divided by row height is the top row
            // index; for example y 250 with height 50 gives row 5, then minus half the extra
            // count.
            var first = Mathf.Max(0, (int)(this.scrollRect.content.localPosition.y / this.itemHeight));
            first = Mathf.Max(0, first - (this.extraLeaderboardUIEntryCount / 2));

            return first;
        }
    }

    /// <summary>
    /// Gets the index of the element displayed at the bottom of the visible region
    /// </summary>
    /// <value>The index of the last shown item.</value>
    private int LastShownItemIndex
    {
        get
        {
            if (this.leaderboardData == null)
            {
                return 0;
            }

            // Clamped to the last data index so short lists never read past the end.
            var last = Mathf.Min(this.FirstShownItemIndex + this.VisibleNumberItemsRequired - 1, this.leaderboardData.Count - 1);
            last = Mathf.Min(this.leaderboardData.Count - 1, last + (this.extraLeaderboardUIEntryCount / 2));

            return last;
        }
    }

    /// <summary>
    /// Gets the required number of items to cover the visible region completely
    /// + the extra ones needed for wrap around
    /// </summary>
    /// <value>The number of visible item required.</value>
    private int VisibleNumberItemsRequired
    {
        get
        {
            if (this.leaderboardData == null)
            {
                return 0;
            }

            // Whole rows that fit the viewport plus twice the extra count; for example a 500 high
            // viewport, 50 high rows and 2 extras gives 10 + 4 = 14, capped at the data count.
            var count = Mathf.RoundToInt(this.scrollRect.viewport.rect.height) / Mathf.RoundToInt(this.itemHeight) + this.extraLeaderboardUIEntryCount * 2;
            count = Mathf.Min(count, this.leaderboardData.Count);

            return count;
        }
    }

    public void ClearContents()
    {
        // Resetting to -1 forces the next DisplayNeededItems call to redraw even if the scroll
        // position is unchanged.
        this.lastKnownFirstItemIndex = -1;

        // Be aware we currently make the assumption that
        // the leaderboards are the only things being put as direct children.
        foreach (Transform t in this.scrollRect.content)
        {
            // Destroy is deferred to the end of the frame, so iterating the children while
            // destroying them does not disturb the loop.
            Destroy(t.gameObject);
        }

        this.leaderboardEntryUIs.Clear();
    }

    public void Initialize(List<LeaderboardEntryData> data, Dalvodor.Siege.Game.BattleScreenUI bScreen)
    {
        this.ClearContents();
        this.leaderboardData = data;
        // Rows must exist before DisplayNeededItems, and data must be assigned first because the
        // row count depends on it.
        this.SetupLeaderboardEntryUIs(bScreen);
        // we set the content's height to the sum of all items' height
        scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.CalculateContenteight());
        this.DisplayNeededItems();
    }

    public void OnScroll(Vector2 pos)
    {
        this.DisplayNeededItems();
    }

    /// <summary>
    /// The main loop which decides
    /// what should be displayed
    /// </summary>
    private void DisplayNeededItems()
    {
        int leaderboardUIIndex = 0;

        // Rows are only rebound when the top index changes, so scrolling within one row does no
        // work.
        if (this.lastKnownFirstItemIndex != this.FirstShownItemIndex)
        {
            this.lastKnownFirstItemIndex = this.FirstShownItemIndex;
            // Pooled rows are reused in order from the top, each being moved to the slot of data
            // index i.
            for (var i = this.FirstShownItemIndex; i <= this.LastShownItemIndex; i++)
            {
                // If there are less LeaderboardUI entities
                // than we need, this will avoid crashing.
                if (leaderboardUIIndex > this.leaderboardEntryUIs.Count - 1)
                {
                    continue;
                }

                var rectTransform = this.leaderboardEntryUIs[leaderboardUIIndex].GetComponent<RectTransform>();
                this.leaderboardEntryUIs[leaderboardUIIndex].SetupItemData(this.leaderboardData[i], i);

                // Here we multiplay the height by the index of the item
                // We don't want to get negative values so we set pivot to (0,1)
                rectTransform.localPosition = new Vector2(0, (-1f * (i * this.itemHeight)) - (this.itemHeight / 2f));
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.itemHeight);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.scrollRect.viewport.rect.width);

                leaderboardUIIndex++;
            }
        }
    }

    private void SetupLeaderboardEntryUIs(Dalvodor.Siege.Game.BattleScreenUI battleScreen)
    {
        // Trims the pool to the needed count; trimmed rows stay in the hierarchy since
        // ClearContents already destroyed the old ones.
        while (this.leaderboardEntryUIs.Count > this.VisibleNumberItemsRequired)
        {
            this.leaderboardEntryUIs.RemoveAt(this.leaderboardEntryUIs.Count - 1);
        }

        while (this.leaderboardEntryUIs.Count < this.VisibleNumberItemsRequired)
        {
            var newUI = Instantiate(leaderboardEntryUIPrefab);
            this.leaderboardEntryUIs.Add(newUI);
            newUI.GetComponent<RectTransform>().SetParent(scrollRect.content);
            newUI.GetComponent<RectTransform>().localScale = Vector3.one;
            // Position is reset here and set properly once DisplayNeededItems binds data.
            newUI.GetComponent<RectTransform>().localPosition = Vector3.zero;
            newUI.BattleScreenUi = battleScreen;
        }

    }

    private float CalculateContenteight()
    {
        var count = this.leaderboardData.Count;
        // Total height lets the ScrollRect scroll over every row even though only a few row
        // objects exist.
        return count * this.itemHeight;
    }
}
