// Stand-in for Endgame (ListView UI asset): the row type that ListViewItemMouseHoverEventArgs
// names. Nothing in the game uses it.
namespace Endgame
{
    public class ListViewItem
    {
    }
}
