// Stand-in for com.adjust.sdk (Adjust SDK): AdjustAttribution, the install attribution that
// TiltingPointSDK.OnAttributionChanged hands on (the stand-in SDK never raises it).
namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string trackerToken { get; set; }
        public string trackerName { get; set; }
        public string network { get; set; }
        public string campaign { get; set; }
        public string adgroup { get; set; }
        public string creative { get; set; }
        public string clickLabel { get; set; }
    }
}
