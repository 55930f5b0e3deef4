/// The clan icon selction entry for selection our clan icon in our clan option ui.
/// 

using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Button for one option in the clan creation options grid. The stored index goes to the icon,
    /// border or background setter, depending on which handler the button invokes.
    /// </summary>
    public class ClanIconSelectionEntry : MonoBehaviour
    {
        private int selectionIndex;
        public Image icon;

        private ClanCreationOptionsUI clanOptions;

        /// <summary>
        /// Must be called before any press handler, or clanOptions is null.
        /// </summary>
        public void Initialize(ClanCreationOptionsUI clanOptions, int index)
        {
            this.clanOptions = clanOptions;
            this.selectionIndex = index;
        }

        public void OnPress()
        {
            clanOptions.SetClanIcon(selectionIndex);
        }

        public void OnPressBorder() 
        {
            clanOptions.SetClanBorder(selectionIndex);
        }

        public void OnPressBackground()
        {
            clanOptions.SetClanBackground(selectionIndex);
        }
    }
}
