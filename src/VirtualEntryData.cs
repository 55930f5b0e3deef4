/*
 * Per-entry record for a virtual list: height, prefab index, unique id.
 */
using System;

public class VirtualEntryData {

    public bool enabled = true;

    public System.Guid id = System.Guid.NewGuid();
    public float EntryHeight;
    public int UiPrefabIndex;

}
