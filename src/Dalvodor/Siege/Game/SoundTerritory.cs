/*
 * Switches a territory's looping sound between battle clips and ambience according to how many
 * units are attacking. Each change goes to an AudioCleanUp component, which crossfades to the new
 * clip on its mixer group. Start caches the source's clip and that component, so it must run
 * before either ChooseSound overload; callers set unitsAttacking and then call ChooseSound.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Dalvodor.Siege.Game
{
    public class SoundTerritory : MonoBehaviour
    {
        public AudioSource mySource;
        public AudioClip smallBattle;
        public AudioClip smallMove;
        public AudioClip medBattle;
        public AudioClip medMove;
        public AudioClip largeBattle;
        public AudioClip largeMove;
        public AudioClip seigeBattle;
        public AudioClip ambience;
        public int smallBattleThreshold;
        public int medBattleThreshold;
        public int largeBattleThreshold;
        public int smallMoveThreshold;
        public int medMoveThreshold;
        public int largeMoveThreshold;
        public AudioMixerGroup smallBattleMixer;
        public AudioMixerGroup medBattleMixer;
        public AudioMixerGroup largeBattleMixer;
        public AudioMixerGroup smallMoveMixer;
        public AudioMixerGroup medMoveMixer;
        public AudioMixerGroup largeMoveMixer;
        public AudioMixerGroup ambienceMixer;
        public float zStart { get; set; }
        public float zEnd { get; set; }

        public int unitsAttacking { get; set; }
        public int unitsMoving { get; set; }

        private AudioClip playing;
        private AudioClip clipPlaying2;
        private AudioClip clipToPlayNext;
        private AudioMixerGroup mixerGroupToUseNext;
        private AudioCleanUp audioUtility;

        void Start()
        {
            playing = mySource.clip;
            audioUtility = GetComponent<AudioCleanUp>();
        }

        /// <summary>
        /// Thresholds are checked from largest down using strict greater-than. Example: with small
        /// 5, medium 15 and large 30, 20 attackers pick medBattle, exactly 15 picks smallBattle,
        /// and 5 or fewer fall back to ambience.
        /// </summary>
        public void ChooseSound()
        {
            //attacking 
            //gets the clip and the mixer group we want to play along with it
            if (unitsAttacking > largeBattleThreshold)
            {
                clipToPlayNext = largeBattle;
                mixerGroupToUseNext = largeBattleMixer;
            }
            else if (unitsAttacking > medBattleThreshold)
            {
                clipToPlayNext = medBattle;
                mixerGroupToUseNext = medBattleMixer;
            }
            else if (unitsAttacking > smallBattleThreshold)
            {
                clipToPlayNext = smallBattle;
                mixerGroupToUseNext = smallBattleMixer;
            }
            else
            {
                clipToPlayNext = ambience;
                mixerGroupToUseNext = ambienceMixer;
            }
            //actually does the playing and everything if it's not already playing
            if (playing != clipToPlayNext)
            {
                audioUtility.Crossfade(clipToPlayNext, mixerGroupToUseNext);
                playing = audioUtility.activeSource.clip;
            }
        }

        /// <summary>
        /// pass in true if you want to play a crossfade back to the ambiance clip
        /// </summary>
        public void ChooseSound(bool shouldCrossfadeOff)
        {
            //default to ambiance
            clipToPlayNext = ambience;
            mixerGroupToUseNext = ambienceMixer;
            // When the flag is false nothing is played, though the next clip and mixer fields are
            // still reset to ambience.
            if (shouldCrossfadeOff && playing != clipToPlayNext)
            {
                audioUtility.Crossfade(clipToPlayNext, mixerGroupToUseNext);
                playing = audioUtility.activeSource.clip;
            }
        }
    }
}
