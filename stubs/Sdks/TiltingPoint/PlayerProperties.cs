// Stand-in for the TiltingPoint publisher SDK: PlayerProperties, the player's known properties as
// TiltingPointSDK.SetPlayerKnownProperty last set them.
using System.Collections.Generic;

namespace TiltingPoint
{
    public class PlayerProperties
    {
        public enum KnownProperties
        {
            InGameName,
            FirstName,
            LastName,
            Country,
            LanguageCode,
            FacebookId,
            GoogleplayId,
            GamecenterId
        }

        public Dictionary<KnownProperties, string> knownProperties { get; private set; }

        public PlayerProperties()
        {
            knownProperties = new Dictionary<KnownProperties, string>();
        }
    }
}
