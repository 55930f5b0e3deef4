/*
 * Event data for a mouse hover over a list view item, exposing that item read-only as given to the
 * constructor.
 */
using System;

namespace Endgame
{
    public class ListViewItemMouseHoverEventArgs : EventArgs
    {
        private ListViewItem item;

        public ListViewItemMouseHoverEventArgs(ListViewItem item)
        {
            this.item = item;
        }

        public ListViewItem Item
        {
            get
            {
                return this.item;
            }
        }
    }
}
