using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Virtualised scrolling list: it keeps the data of every row, but only rows inside the
    /// viewport get a view. Views come from a pool per prefab, picked by the row's UiPrefabIndex,
    /// and are rebound with SetupItemData as the list scrolls. Rows are stacked down from the top
    /// of the content, each EntryHeight tall; rows whose data is not enabled take no space. The
    /// content is the scroll rect's content and moves up as the list scrolls down.
    /// </summary>
    public class VirtualListScroller : MonoBehaviour
    {
        public RectTransform viewport;
        public RectTransform content;
        public VirtualListEntry[] entryPrefabs;
        public float defaultEntryHeight = 100f;

        protected List<VirtualEntryData> entries = new List<VirtualEntryData>();

        /// <summary>
        /// The view of each row that has one, keyed by the row's data.
        /// </summary>
        protected Dictionary<VirtualEntryData, VirtualListEntry> boundViews = new Dictionary<VirtualEntryData, VirtualListEntry>();

        private Dictionary<int, List<VirtualListEntry>> freeViews = new Dictionary<int, List<VirtualListEntry>>();
        private bool rebindAll;
        private float lastScrollPosition = float.NaN;

        /// <summary>
        /// Appends the rows; callers clear the list first when they replace it.
        /// </summary>
        public void Initialize(List<VirtualEntryData> data)
        {
            this.entries.AddRange(data);
            this.RefreshList();
        }

        /// <summary>
        /// addToEnd puts the row below every other row, otherwise it goes on top.
        /// </summary>
        public void AddData(VirtualEntryData data, bool addToEnd)
        {
            if (addToEnd)
            {
                this.entries.Add(data);
            }
            else
            {
                this.entries.Insert(0, data);
            }
            this.RefreshList();
        }

        public void ClearContents()
        {
            this.ClearContents(new List<string>());
        }

        /// <summary>
        /// Drops every row and destroys the content's children, pooled views included, except the
        /// named ones, which belong to the scroller's own layout.
        /// </summary>
        public void ClearContents(List<string> childNamesToKeep)
        {
            this.entries.Clear();
            this.boundViews.Clear();
            this.freeViews.Clear();

            for (int i = this.content.childCount - 1; i >= 0; i--)
            {
                Transform child = this.content.GetChild(i);
                if (!childNamesToKeep.Contains(child.name))
                {
                    Destroy(child.gameObject);
                }
            }

            this.RefreshList();
        }

        /// <summary>
        /// Lays the rows out again at the end of the frame and rebinds every visible view, so
        /// changed row data shows.
        /// </summary>
        protected void RefreshList()
        {
            this.rebindAll = true;
        }

        /// <summary>
        /// Only a scroll or a change of the rows redoes the layout.
        /// </summary>
        protected virtual void LateUpdate()
        {
            float scrollPosition = this.content.anchoredPosition.y;
            if (!this.rebindAll && scrollPosition == this.lastScrollPosition)
            {
                return;
            }

            bool rebind = this.rebindAll;
            this.rebindAll = false;
            this.lastScrollPosition = scrollPosition;
            this.LayoutRows(scrollPosition, rebind);
        }

        private void LayoutRows(float scrollPosition, bool rebind)
        {
            float viewportHeight = this.viewport.rect.height;
            HashSet<VirtualEntryData> visibleRows = new HashSet<VirtualEntryData>();
            float rowTop = 0f;

            // A copy, because binding a view may remove rows from the list.
            foreach (VirtualEntryData entry in this.entries.ToArray())
            {
                if (!entry.enabled)
                {
                    continue;
                }

                float rowBottom = rowTop + entry.EntryHeight;
                if (rowBottom > scrollPosition && rowTop < scrollPosition + viewportHeight)
                {
                    visibleRows.Add(entry);

                    VirtualListEntry view;
                    bool alreadyBound = this.boundViews.TryGetValue(entry, out view);
                    if (!alreadyBound)
                    {
                        view = this.TakeView(entry.UiPrefabIndex);
                        this.boundViews.Add(entry, view);
                    }

                    view.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -rowTop);
                    if (!alreadyBound || rebind)
                    {
                        view.SetupItemData(entry);
                    }
                }
                rowTop = rowBottom;
            }

            // Views of rows that scrolled out of sight or were removed go back to their pool.
            foreach (VirtualEntryData entry in new List<VirtualEntryData>(this.boundViews.Keys))
            {
                if (!visibleRows.Contains(entry))
                {
                    this.ReleaseView(entry.UiPrefabIndex, this.boundViews[entry]);
                    this.boundViews.Remove(entry);
                }
            }

            // The content is as tall as all rows, so the scroll rect can reach every one of them.
            this.content.sizeDelta = new Vector2(this.content.sizeDelta.x, rowTop);
        }

        private VirtualListEntry TakeView(int prefabIndex)
        {
            List<VirtualListEntry> pool;
            if (this.freeViews.TryGetValue(prefabIndex, out pool) && pool.Count > 0)
            {
                VirtualListEntry pooledView = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                pooledView.gameObject.SetActive(true);
                return pooledView;
            }

            VirtualListEntry view = Instantiate(this.entryPrefabs[prefabIndex], this.content);
            view.transform.localScale = Vector3.one;
            return view;
        }

        private void ReleaseView(int prefabIndex, VirtualListEntry view)
        {
            if (view == null)
            {
                return;
            }

            view.gameObject.SetActive(false);
            if (!this.freeViews.ContainsKey(prefabIndex))
            {
                this.freeViews.Add(prefabIndex, new List<VirtualListEntry>());
            }
            this.freeViews[prefabIndex].Add(view);
        }
    }
}
