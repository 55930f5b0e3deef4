/*
 * One row in a ListSelectionUI list. It shows an item's label and tints its background by the
 * prefix of the item's key. When pressed, it hands that key back to the list that built it.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class ListSelectionEntryUI : MonoBehaviour {
        public TextMeshProUGUI selectionText;
        public Image background;
        public Color genericColor;
        public Color continentColor;
        public Color countryColor;

        private ListSelectionUI selectionUI;
        private object selectionValue;

        public void Initialize(KeyValuePair<object, string> selectionItem, ListSelectionUI selectionUI) {
            this.selectionUI = selectionUI;
            this.selectionValue = selectionItem.Key;
            selectionText.text = selectionItem.Value;

            // Keys must be strings or this cast throws. The "_" prefix is tested first, so
            // "Country_X" gets countryColor. A key with none of the three prefixes keeps the
            // prefab's background color.
            string key = (string)selectionItem.Key;
            if(key.StartsWith("_"))
                background.color = genericColor;
            else if(key.StartsWith("Continent_"))
                background.color = continentColor;
            else if(key.StartsWith("Country_"))
                background.color = countryColor;
        }

        public void OnButtonPress() {
            selectionUI.OnSelection(selectionValue);
        }
    }
}
