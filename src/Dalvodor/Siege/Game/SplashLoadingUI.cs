using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Loading bar that appears and gets progressively bigger with every Async load that is currently happening.
	/// </summary>
    public class SplashLoadingUI : MonoBehaviour
    {
		public static SplashLoadingUI instance;
		public Slider loadSlider;
		public TextMeshProUGUI percentText;
		public Canvas disablerObject;
		public List<AsyncOperation> asyncLoads{ get; set; }
		public bool stayActive{ get; set; }
		public bool tempHide{ get; set; }
		private string[] percentStrings;
		private float lastPercent;
		private int loads;
		private float totalProgress;
		private float percent;

		void Awake()
		{
			if(instance != null)
			{
				Destroy(gameObject);
				return;
			}
			instance = this;

			// Cached "0%".."100%" strings so per-frame updates don't allocate; any index computed
			// from a 0..1 fraction rounds into 0..100.
			percentStrings = new string[101];
			for(int i = 0; i <= 100; ++i)
			{
				percentStrings[i] = i.ToString() + "%";
			}
			
			DontDestroyOnLoad(gameObject);
			asyncLoads = new List<AsyncOperation>();
		}

		public void ShowInitialLoad(float loadPercent)
		{
			if(tempHide) return;

			stayActive = true;
			disablerObject.enabled = true;
			loadSlider.value = loadPercent;
			// loadPercent must stay within 0..1; a value above 1.005 or below -0.005 indexes
			// outside the table.
			percentText.text = percentStrings[Mathf.RoundToInt(loadPercent * 100)];
			lastPercent = loadPercent;
		}

		public void DoneInitialLoad()
		{
			disablerObject.enabled = false;
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Only do anything if we're displayed.
			if(!disablerObject.enabled) return;

			// If we're temporarily hidden, always disappear.
			if(tempHide)
			{
				disablerObject.enabled = false;
				return;
			}

			// Compute some stuff.
			loads = 0;
			totalProgress = 0.0f;
			for( int i = 0; i < asyncLoads.Count; ++i )
			{
				if( asyncLoads[i] == null || asyncLoads[i].isDone ) continue;
				loads += 1;
				totalProgress += asyncLoads[i].progress;
			}
			// Once every tracked load is finished or null, the list is emptied so finished
			// operations aren't rescanned each frame.
			if(asyncLoads.Count > 0 && loads == 0)
			{
				asyncLoads.Clear();
			}
			
			if( loads > 0 )
			{
				// Turn on, and adjust size.
				disablerObject.enabled = true;
				// Half the summed progress of running loads is added on top of the last
				// initial-load value, capped at 99% so the bar never reads complete while loads
				// remain. Example: lastPercent 0.5 with two loads at 0.4 and 0.6 gives 0.5 + 1.0/2
				// = 1.0, shown as 99%.
				percent = Mathf.Min(lastPercent + (totalProgress / 2.0f), 0.99f);
				// The slider never moves backwards, even when a load finishes and drops out of the
				// sum.
				loadSlider.value = Mathf.Max(loadSlider.value, percent);
				percentText.text = percentStrings[Mathf.RoundToInt(percent * 100)];
			}
			else
			{
				// Turn off the disabler object if there's nothing happening right now.
				if(!stayActive)
				{
					disablerObject.enabled = false;
				}
			}
		}
	}
}
