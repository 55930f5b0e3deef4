/*
 * Counts down as HH:MM:SS from a random number of seconds, between minSeconds and maxSeconds,
 * picked once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIClockTextCounter : MonoBehaviour
{
  
   public int maxSeconds = 60*60*24;
   public int minSeconds = 60*60;
   Text clockText;
   float rSeconds;

   void Awake()
   {
      clockText = GetComponent<Text>();
      rSeconds = UnityEngine.Random.Range(minSeconds, maxSeconds);
   }
   void Update()
   {
      // Example: rSeconds 3725 at Time.time 0 shows 01:02:05.
      clockText.text = string.Format("{0}:{1}:{2}",((int)((rSeconds-Time.time)/60/60)).ToString("00"), ((int)(((rSeconds-Time.time)/60) % 60)).ToString("00"), ((int)(rSeconds-Time.time) % 60).ToString("00"));
   }
}
