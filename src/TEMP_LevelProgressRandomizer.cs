/*
 * Fills a level label, a progress slider and an "x / y" text with random values once at start. It
 * picks one of ten count ranges, draws a count inside it, and shows progress as the distance from
 * that range's start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TEMP_LevelProgressRandomizer : MonoBehaviour
{
    public Text levelText;
    public Slider progresSlider;
    public Text levelProgressText;

    private MinMaxLevel[] levels = new MinMaxLevel[]
    {
        new MinMaxLevel(0, 20),
        new MinMaxLevel(21, 51),
        new MinMaxLevel(52, 102),
        new MinMaxLevel(103, 203),
        new MinMaxLevel(204, 504),
        new MinMaxLevel(505, 1005),
        new MinMaxLevel(1006, 2006),
        new MinMaxLevel(2007, 5007),
        new MinMaxLevel(5008, 10008),
        new MinMaxLevel(10009, 20009),
    };

    private struct MinMaxLevel
    {
        public int minCount;
        public int maxCount;

        public MinMaxLevel(int min, int max)
        {
            minCount = min;
            maxCount = max;
        }
    }

    private void Start()
    {
        // Integer Random.Range excludes its upper bound, so +1 lets maxCount be drawn. Example:
        // index 1 (21 to 51) with count 36 shows level 2, progress 15 of 30, slider 0.5.
        int levelIndex = Random.Range(0, levels.Length), minMaxCount = Random.Range(levels[levelIndex].minCount, levels[levelIndex].maxCount + 1);
        int progress = minMaxCount - levels[levelIndex].minCount, maxProgress = levels[levelIndex].maxCount - levels[levelIndex].minCount;

        if (levelText != null)
        {
            levelText.text = (levelIndex + 1).ToString();
        }

        if (progresSlider != null)
        {
            progresSlider.value = (float)progress / (float)maxProgress;
        }

        if (levelProgressText != null)
        {
            // "N0" adds group separators and no decimals, following the current culture.
            levelProgressText.text = progress.ToString("N0") + " / " + maxProgress.ToString("N0");
        }
    }
}
