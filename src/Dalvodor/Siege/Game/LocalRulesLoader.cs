/*
 * Holds local ruleset JSON assets and exposes the most recently awakened loader through a static
 * field. Each call to LocalChallengesPayload parses the challenge JSON again and returns a payload
 * with a fixed hash string.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class LocalRulesLoader : MonoBehaviour
    {
        public static LocalRulesLoader instance;

        public TextAsset localMetaRulesJson;
        public TextAsset localBattleRulesJson;
        public TextAsset localChallengeRulesJson;

        public CurrentChallengesPayload LocalChallengesPayload()
        {
            var cr = JsonConvert.DeserializeObject<ChallengesRuleset>(localChallengeRulesJson.text);

            var ccp = new CurrentChallengesPayload{
                Challenges = cr.Challenges,
                challengeRulesHash = "temp"};

            return ccp;
        }

        void Awake()
        {
            instance = this;
        }
    }
}
