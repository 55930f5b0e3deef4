using System;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Bot emote personality class
    /// </summary>
    public class BotEmoteAI
    {
        // emote event constants needed by bot; a subset of all emote events
        private const int maxEmoteLimit = 10;
        /// <summary>
        /// Out of 1000, so 50 gives a 5% chance per event.
        /// </summary>
        private const int baseEmoteUseChance = 50;                  // per 1000 is probability of an emote actually playing after an event  
        private const long responseSilenceDuration = 9000;    // Increased from 5 second, because of the 2 second
        private const int millisecondWaitAfterPressingEmote = 500;
        private const int millisecondRandomWaitEmote = 4500;        // Math.Random: exclusive upper bound
        private const int millisecondRandomWaitEmoteBegin = 4250;   // Math.Random: exclusive upper bound

        // I/O variables
        private int emoteLimit;         // calculated at match begin, static through the match
        /// <summary>
        /// Every emote path checks emotesUsed against emoteLimit before sending, so the bot never
        /// exceeds its limit.
        /// </summary>
        private int emotesUsed;         // incremented as the match progresses

        //Personality switches and buffers
        private bool doMatchBegunEmote;
        private bool doMatchEndEmote;

        // Genetics
        private BotSmartyPants botAI;
        private EmoteEmotion[] happyEmotes = new EmoteEmotion[] { EmoteEmotion.Grin, EmoteEmotion.Laugh, EmoteEmotion.Tongue, EmoteEmotion.ThumbsUp };
        private EmoteEmotion[] upsetEmotes = new EmoteEmotion[] { EmoteEmotion.Angry, EmoteEmotion.Cry, EmoteEmotion.Meh };
        private EmoteEmotion[] battleCompleteEmotes = new EmoteEmotion[] { EmoteEmotion.Cry, EmoteEmotion.Grin, EmoteEmotion.Laugh, EmoteEmotion.ThumbsUp };
        private Random r = new Random();

        public BotEmoteAI() { }

        public void Initialize(BotSmartyPants bot)
        {

            // save the reference to the parent Bot
            botAI = bot;

            /*
             * sample equations to show calculation below...
             * [1] (for b = 0 (min)) 10.5d - (System.Math.Sqrt(0 * 8 + 1) / 2d) = 10,
             * [2] (for b = 66 (max)) 10.5d - (System.Math.Sqrt(66 * 8 + 1) / 2d) = 1.1967037627646316,
             * [3] (similar to [2], (using previous Math.Random implementation) 10.5d - (System.Math.Sqrt(65 * 8 + 1) / 2d) = 1.5665168452383749
             */
            int maxResultOfSquareRootTerm = 66;
            // Upper bound is exclusive, so the source ranges 0 to 65.
            int randomSourceInt = r.Next(0, maxResultOfSquareRootTerm);
            // Triangular mapping that favours higher limits: 0 gives 11, 1 gives 10, 65 gives 0
            // because ceil((sqrt(521)-1)/2) is 11.
            emoteLimit = 11 - (int)System.Math.Ceiling((System.Math.Sqrt(randomSourceInt * 8 + 1) - 1) / 2d);

            // Startup Emote generator
            if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
            {
                doMatchBegunEmote = true;
                emotesUsed++;
            }

            // End of Match Emote generator
            if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
            {
                doMatchEndEmote = true;
                emotesUsed++;
            }

        }

        public long GetNextRandomEmoteFrame()
        {
            // The millisecond delay is divided by baseEmoteUseChance, which equals 50, giving
            // frames at 50 ms each; a delay of 500 to 4999 ms becomes 10 to 99 frames ahead.
            return botAI.context.lockstepSimulation.SimulationFrame + (millisecondWaitAfterPressingEmote + r.Next(millisecondRandomWaitEmote)) / baseEmoteUseChance;
        }

        public void OnEmoteEvent(EmoteEvent ev, int eventId = 0)
        {
            switch (ev)
            {
                case EmoteEvent.DestroyedEnemyTower:
                    if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
                    {
                        botAI.LoadNextEmote((int)happyEmotes[r.Next(0, happyEmotes.Length)], GetNextRandomEmoteFrame());
                        emotesUsed++;
                    }
                    break;
                case EmoteEvent.EmoteReceived:
                    // Incoming emotes in the first 180 frames are ignored.
                    if (botAI.context.lockstepSimulation.SimulationFrame <= 180) break;
                    if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
                    {
                        switch ((EmoteEmotion)eventId)
                        {
                            case EmoteEmotion.Grin:
                            case EmoteEmotion.Laugh:
                            case EmoteEmotion.Tongue:
                            case EmoteEmotion.ThumbsUp:
                            case EmoteEmotion.Wink:
                            case EmoteEmotion.Cool:
                            case EmoteEmotion.Sleeping:
                            case EmoteEmotion.Meh:
                            case EmoteEmotion.Shocked:
                            case EmoteEmotion.Cry:
                            case EmoteEmotion.Angry:
                                // Every listed incoming emotion is answered from the happy set.
                                botAI.LoadNextEmote((int)happyEmotes[r.Next(0, happyEmotes.Length)], GetNextRandomEmoteFrame());
                                emotesUsed++;
                                break;


                            default:
                                break;
                        }
                    }
                    break;
                case EmoteEvent.LostOwnTower:
                    if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
                    {
                        botAI.LoadNextEmote((int)upsetEmotes[r.Next(0, upsetEmotes.Length)], GetNextRandomEmoteFrame());
                        emotesUsed++;
                    }
                    break;
                case EmoteEvent.MatchBegin:
                    if (doMatchBegunEmote)
                    {
                        // Same 50 ms-per-frame division as GetNextRandomEmoteFrame, without the
                        // fixed 500 ms wait.
                        var time = botAI.context.lockstepSimulation.SimulationFrame + r.Next(millisecondRandomWaitEmoteBegin) / baseEmoteUseChance;
                        botAI.LoadNextEmote((int)EmoteEmotion.Wink, time);
                    }
                    break;
                case EmoteEvent.MatchEnd:
                    if (doMatchEndEmote)  //this one will override an outgoing emote to finish 
                        botAI.LoadNextEmote((int)battleCompleteEmotes[r.Next(0, battleCompleteEmotes.Length - 1)], (long)botAI.context.lockstepSimulation.SimulationFrame + 1L);
                    break;
                default:
                    break;
            }
        }
    }
}
