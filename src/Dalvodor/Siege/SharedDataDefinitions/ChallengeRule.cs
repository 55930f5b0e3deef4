/*
 * Configures one challenge event: its id, gem fee, active window, localized texts keyed by
 * lowercase language code, win and loss caps, reward rules and override decks. The constructor
 * fills placeholder defaults, so a fresh instance has non-null collections. The Get* lookups fall
 * back to "en" when a language is missing or empty. MaxGoldAward and MaxCardsAward compute the top
 * reward by applying the chest rule at MaxWins.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChallengeRule
    {
		public ChallengeRule()
		{
			Id =  "CHALLENGE_1";
            // Seeds twelve language keys; only "en" holds text, so the lookups below fall back to
            // it for every other code.
            DisplayName = new Dictionary<String, String>
            {
                { "en",     "Challenge Name"},
                { "es",     String.Empty},
                { "id",     String.Empty},
                { "de",     String.Empty},
                { "fr",     String.Empty},
                { "it",     String.Empty},
                { "pt-br",  String.Empty},
                { "ru",     String.Empty},
                { "ko",     String.Empty},
                { "ja",     String.Empty},
                { "zh-cn",  String.Empty},
                { "zh-tw",  String.Empty}
            };

            SubTitle = new Dictionary<String, String>
            {
                { "en",     "Subtitle"},
                { "es",     String.Empty},
                { "id",     String.Empty},
                { "de",     String.Empty},
                { "fr",     String.Empty},
                { "it",     String.Empty},
                { "pt-br",  String.Empty},
                { "ru",     String.Empty},
                { "ko",     String.Empty},
                { "ja",     String.Empty},
                { "zh-cn",  String.Empty},
                { "zh-tw",  String.Empty}
            };

 
            Description = new Dictionary<String, String>
            {
                { "en",     "Description"},
                { "es",     String.Empty},
                { "id",     String.Empty},
                { "de",     String.Empty},
                { "fr",     String.Empty},
                { "it",     String.Empty},
                { "pt-br",  String.Empty},
                { "ru",     String.Empty},
                { "ko",     String.Empty},
                { "ja",     String.Empty},
                { "zh-cn",  String.Empty},
                { "zh-tw",  String.Empty}

            };

			// MinValue and MaxValue leave the window open at both ends.
			StartDate = DateTime.MinValue;
			EndDate = DateTime.MaxValue;
			MaxLosses = 3;
			MaxWins = 12;

            ChestContents = new ChestContentsRarityRule();
            OneTimeRewards = new List<OneTimeChallengeRewardRule>();
            // Five rarity constants, all starting at 0.
            ChestContents.RarityConstant = new float[5];

            overrideDecks = new List<ChallengeDeck>();
		}

		public string Id { get; set; }
		public int GemEntryFee { get; set; }
		public bool FirstEntryFree { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public bool DisplayUpcomingCountdown { get; set; }
		public Dictionary<string, string> DisplayName { get; set; }
        public Dictionary<string, string> SubTitle { get; set; }
        public Dictionary<string, string> Description { get; set; }
		public int MaxLosses { get; set; }
		public int MaxWins { get; set; }
		public ChestContentsRarityRule ChestContents { get; set; }
		public List<OneTimeChallengeRewardRule> OneTimeRewards { get; set; } 
        public bool isStandard { get; set; }
        public string customBattleRulesetSuffix { get; set;}

        public List<ChallengeDeck> overrideDecks { get; set; }
        
		/// <summary>
		/// Adds an empty entry for each listed code that is missing and never overwrites existing
		/// text. DisplayName, SubTitle and Description must be non-null.
		/// </summary>
		public void FillOutLanguages()
		{
			var languages = new List<string>()
			{
				"en", "es", "id", "fr", "id", "pt-br", "ru", "ko", "ja", "zh-cn", "zh-tw"
			};

            foreach (var language in languages)
            {
                if (!DisplayName.ContainsKey(language))
                {
                    DisplayName.Add(language, String.Empty);
                }

                if (!SubTitle.ContainsKey(language))
                {
                    SubTitle.Add(language, String.Empty);
                }

                if (!Description.ContainsKey(language))
                {
                    Description.Add(language, String.Empty);
                }
            }      
		}

        /// <summary>
        /// Lowercases first, so "PT-BR" finds "pt-br". If "en" itself is absent, the indexer below
        /// throws KeyNotFoundException. A null languageCode throws on ToLower.
        /// </summary>
        public string GetDisplayName(string languageCode)
        {
            var lang = languageCode.ToLower();
            
            if (!DisplayName.ContainsKey(lang) || string.IsNullOrEmpty(DisplayName[lang]))
            {
                lang = "en";
            }
            return DisplayName[lang];
        }

        public string GetSubtitle(string languageCode)
        {
	        var lang = languageCode.ToLower();
            
            if (!SubTitle.ContainsKey(lang) || string.IsNullOrEmpty(SubTitle[lang]))
            {
                lang = "en";
            }
            return SubTitle[lang];
        }

        public string GetDescription(string languageCode)
        {
            var lang = languageCode.ToLower();
            
            if (!Description.ContainsKey(lang) || string.IsNullOrEmpty(Description[lang]))
            {
                lang = "en";
            }
            return Description[lang];
        }
        
        /// <summary>
        /// Example: GoldMinBase 100, GoldMinPerTier 50 and the default MaxWins 12 give 100 + 12 *
        /// 50 = 700. ChestContents must be non-null.
        /// </summary>
        public int MaxGoldAward()
        {
            return ChestContents.GoldMinBase + (MaxWins * ChestContents.GoldMinPerTier);
        }

        /// <summary>
        /// Same formula with card counts. Example: base 10, per tier 2, MaxWins 12 gives 34.
        /// </summary>
        public int MaxCardsAward()
        {
            return ChestContents.CardCountBase + (MaxWins * ChestContents.CardCountPerTier);
        }
    }
}
