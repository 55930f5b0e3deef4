/*
 * Runs a rendering benchmark scene. It spawns a grid of copies of a chosen template unit and shows
 * the average frame time and fps in UI texts. Start sizes the sample buffers and places the first
 * layout. Update keeps a sliding window of frame times and also averages fps over fixed blocks of
 * frames. The dropdown handlers change the unit index or count and call PlaceUnits, which destroys
 * the previous copies, hides every template, and then either shows one template alone or fills a
 * grid with its copies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitTestManager : MonoBehaviour {

    public GameObject[] testUnits;
    public int frameTimeSampleSize = 10;
    public int fpsSampleSize = 30;
    public Text avgFrameTime;
    public Text frameRate;
    public Dropdown unitDropdown;
    public Dropdown unitCountDropdown;
    public Dropdown unitMaterialDropdown;

    int currentUnitCount = 1;
    private float[] sampleFrames;
    private float[] fpsSampleFrames;
    private int framesSampled;
    private int currentUnitIndex;

    List<GameObject> currentUnits = new List<GameObject>();

    float rowWidth = 2.0f;
    float columnWidth = 2.0f;

    // Use this for initialization
    void Start () {
        // A non-positive window size falls back to 10, since it sizes the array and divides the
        // average.
        if(frameTimeSampleSize <= 0)
            frameTimeSampleSize = 10;
        sampleFrames = new float[frameTimeSampleSize];
        for(int i = 0; i < frameTimeSampleSize; i++)
            sampleFrames[i] = 0f;
        fpsSampleFrames = new float[fpsSampleSize];
        for(int i = 0; i < fpsSampleSize; i++)
            fpsSampleFrames[i] = 0f;
        framesSampled = 0;

        PlaceUnits();
    }
    
    // Update is called once per frame
    void Update () {

        // Shifts the window left and puts the newest frame time last. Until the window fills, the
        // leading zeros pull the mean down: after 3 frames with a size of 10, the mean is their
        // sum divided by 10.
        for(int i = 0; i < frameTimeSampleSize; i++) {
            if(i == frameTimeSampleSize-1)
                sampleFrames[i] = Time.deltaTime;
            else
                sampleFrames[i] = sampleFrames[i+1];
        }

        // Holds the sum of the window, which is divided by the window size below to give the mean.
        float onePercentLow = 0f;

        for(int i = 0; i < frameTimeSampleSize; i++) {
            onePercentLow += sampleFrames[i];
        }

        avgFrameTime.text = (onePercentLow / (float)frameTimeSampleSize).ToString();

        // Collects instantaneous fps readings into a block and shows their mean once the block is
        // full, then starts over; with a size of 30 the text changes every 30 frames.
        fpsSampleFrames[framesSampled] = 1.0f/Time.deltaTime;
        framesSampled++;
        if(framesSampled == fpsSampleSize) {
            float avgFps = 0f;
            for(int i = 0; i < fpsSampleSize; i++) {
                avgFps += fpsSampleFrames[i];
            }
            float fps = avgFps / fpsSampleSize;
            frameRate.text = fps.ToString();
            framesSampled = 0;
        }

    }

    public void SetUnits() {
        currentUnitIndex = unitDropdown.value;
        PlaceUnits();
    }

    public void SetUnitCount() {
        // Maps the dropdown index to a unit count; any other index keeps the previous count but
        // still re-places units.
        switch(unitCountDropdown.value) {
            case 0: currentUnitCount = 1; break;
            case 1: currentUnitCount = 10; break;
            case 2: currentUnitCount = 50; break;
            case 3: currentUnitCount = 100; break;
            case 4: currentUnitCount = 200; break;
            case 5: currentUnitCount = 400; break;
        }
        PlaceUnits();
    }

    public void PlaceUnits() {
        // Wipe-out any previous ones
        if(currentUnits.Count > 0) {
            // Destroys every copy from the last layout before building a new one.
            for(int i = currentUnits.Count-1; i >= 0; i--) {
                Destroy(currentUnits[i]);
            }
            currentUnits.Clear();
        }

        HideTemplates();
        // With a count of 1, the active template itself is the only unit shown.
        testUnits[currentUnitIndex].SetActive(true);
        if(currentUnitCount > 1) {
            GameObject template = testUnits[currentUnitIndex];
            float columnStart = 0;
            float rowStart = testUnits[currentUnitIndex].transform.position.y;
            float rowStartZ = -10f;
            int rows = 1;

            // Each row holds 10 units along z, from z = -10 in steps of 2, and there are count/10
            // rows along x. For 50, that is 5 rows at x = -4, -2, 0, 2, 4; for 400, it is 40 rows
            // from -22 to 26.75 in steps of 1.25.
            if(currentUnitCount == 50) {
                rows = 5;
                rowWidth = 2.0f;
                columnStart = -4f;
            }

            if(currentUnitCount == 100) {
                rows = 10;
                rowWidth = 2.0f;
                columnStart = -8f;
            }

            if(currentUnitCount == 200) {
                rows = 20;
                rowWidth = 1.75f;
                columnStart = -14f;
            }

            if(currentUnitCount == 400) {
                rows = 40;
                rowWidth = 1.25f;
                columnStart = -22f;
            }

            for(int j = 0; j < rows; j++) {
                float column = columnStart+j*rowWidth;
                for(int i = 0; i < 10; i++) {
                    Vector3 pos = new Vector3(column, rowStart, rowStartZ+(i*columnWidth));
                    // The template is active while it is copied, so the copies start active.
                    GameObject unit = Instantiate(template, pos, template.transform.rotation);
                    currentUnits.Add(unit);
                }
            }
            // The template is hidden again so only the copies remain visible.
            testUnits[currentUnitIndex].SetActive(false);
        }
    }

    private void HideTemplates() {
        for(int i = 0; i < testUnits.Length; i++) {
            testUnits[i].SetActive(false);
        }
    }

    public void SetUnitMaterials() {
    }
}
