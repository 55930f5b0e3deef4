/*
 * Fills the label with the localized UnlockClans text, inserting 3 into its placeholder, on Start
 * and whenever RefreshUI is called.
 */
using UnityEngine;
using TMPro;
using Dalvodor.Siege.Game;

public class LockedClanLabel : MonoBehaviour {
    
    public TextMeshProUGUI label;
	// Use this for initialization

	void Start () {
        RefreshUI();
	}

    public void RefreshUI() {
        label.text = string.Format(I2.Loc.ScriptLocalization.Get("UnlockClans"), 3);
    }
}
