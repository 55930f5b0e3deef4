/*
 * Shows a pop-up list of labelled values and reports the chosen key through a callback. Show
 * stores the header, list and callback, and leaves building to the next Update. Update then
 * instantiates one entry per item and reveals the container. An entry's press calls OnSelection,
 * which runs the callback and then Hide, which destroys the entries and deactivates the panel.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class ListSelectionUI : MonoBehaviour {
        public ListSelectionEntryUI selectionEntryPrefab;
        public RectTransform entryContainer;
        public TextMeshProUGUI headerLabel;

        /// <summary>
        /// Entries built so far. Show does not clear this list; only Hide destroys the entries and
        /// resets it.
        /// </summary>
        private List<ListSelectionEntryUI> selectionEntries = new List<ListSelectionEntryUI>();
        private Action<object> callback;
        private Dictionary<object, string> list = new Dictionary<object, string>();
        private bool loadListDelayed;
        
        public void Show(Dictionary<object, string> list, string headerLabelText, Action<object> callback) {
            this.headerLabel.text = headerLabelText;
            entryContainer.gameObject.SetActive(false);
            gameObject.SetActive(true);
            // Building waits for Update, and the container stays hidden until every entry exists.
            loadListDelayed = true;
            this.callback = callback;
            this.list = list;
        }

        public void Update() {
            if(loadListDelayed) {
                loadListDelayed = false;
                foreach(KeyValuePair<object, string> selection in list) {
                    ListSelectionEntryUI selectionEntry = Instantiate(selectionEntryPrefab, entryContainer);
                    // Forces unit local scale on each new entry whatever the prefab's scale.
                    selectionEntry.transform.localScale = Vector3.one;
                    selectionEntries.Add(selectionEntry);
                    selectionEntry.Initialize(selection, this);
                }
                entryContainer.gameObject.SetActive(true);
                gameObject.SetActive(true);
            }
        }

        public void Hide() {
            foreach(ListSelectionEntryUI selectionEntry in selectionEntries)
                Destroy(selectionEntry.gameObject);
            selectionEntries = new List<ListSelectionEntryUI>();
            gameObject.SetActive(false);
        }

        public void OnSelection(object obj) {
            // The callback runs before Hide, so the panel closes after every selection.
            callback(obj);
            Hide();
        }
    }
}
