/*
 * Base list item that stores the data passed to SetupItemData.
 */
using UnityEngine;

public class VirtualListEntry : MonoBehaviour {
    public VirtualEntryData data;

    public virtual void SetupItemData(VirtualEntryData data) {
        this.data = data;
    }
}
