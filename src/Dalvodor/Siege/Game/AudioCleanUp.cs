/*
 * Keeps one sound object's AudioSource in step with the shared AudioManager. Start copies the
 * manager's sfx volume and 3D settings, and Update then follows its pause flag, playback speed and
 * sfx volume every frame. Once the object has no parent it is marked dead, its volume shrinks
 * frame by frame after a short delay, and the GameObject destroys itself when silent. When
 * shouldCrossfade is set, Start adds a second AudioSource, Crossfade starts a new clip silently on
 * one source, and Update ramps the two volumes over crossfadeLength before stopping the outgoing
 * one.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Dalvodor.Siege.Game
{
    public class AudioCleanUp : MonoBehaviour
    {
        /// <summary>
        /// The AudioSource already on this GameObject, found in Start; the second source is added
        /// by Start only when shouldCrossfade is true.
        /// </summary>
        AudioSource audioSource1;
        AudioSource audioSource2;

        /// <summary>
        /// isDead is set once, when the object is first found unparented; timeOfDeath marks that
        /// moment and currentVolume is the fade multiplier applied over sfxVolume.
        /// </summary>
        bool isDead = false;
        float timeOfDeath = 0.0f;
        float currentVolume = 0.0f;
        bool destroyAudioSource = false;
        public float pauseBeforeDestruction = 0.65f;

        /// <summary>
        /// With 3D sound on, true makes Start copy the manager's distance range, spread and doppler
        /// level onto the source.
        /// </summary>
        public bool automatic3DSoundSettings = true;
        /// <summary>
        /// True keeps the object from being marked dead when unparented, so it neither fades nor
        /// destroys itself.
        /// </summary>
        public bool shouldIgnoreDestruction = false;
        /// <summary>
        /// Must be set before Start runs, because that is the only place the second source is
        /// created.
        /// </summary>
        public bool shouldCrossfade = false;
        public float crossfadeLength = 1.0f;

        public AudioSource activeSource { get; set; }
        float currentVolume1 = 0.0f;
        float currentVolume2 = 0.0f;
        float timeSinceCrossFadeStart = 0.0f;
        /// <summary>
        /// True while a crossfade is in progress; the two flags below give its direction, and
        /// Update clears this flag and the direction flag when the ramp ends.
        /// </summary>
        bool switchAudioClip = false;
        bool switchToAudioSource1 = false;
        bool switchToAudioSource2 = false;

        float currentSpeed = 1.0f;

        [HideInInspector]
        public bool overrideGlobal3DSoundSettings = false;
        /// <summary>
        /// Records that the manager's pause has been applied, so Pause and UnPause run once per
        /// change of AudioManager.shouldPause rather than every frame.
        /// </summary>
        bool hasPaused = false;

        void Start()
        {
            audioSource1 = GetComponent<AudioSource>();
            // With no manager yet, every setting below is skipped and no second source is added,
            // so a crossfading object then stays idle in Update.
            if(AudioManager.instance == null)
            {
                return;
            }
            audioSource1.volume = AudioManager.instance.sfxVolume;
            if (AudioManager.instance.use3DSound && !overrideGlobal3DSoundSettings)
            {
                audioSource1.spatialBlend = 1.0f;
                if (automatic3DSoundSettings)
                {
                    audioSource1.minDistance = AudioManager.instance.minDistance;
                    audioSource1.maxDistance = AudioManager.instance.maxDistance;
                    audioSource1.spread = AudioManager.instance.spread;
                    audioSource1.dopplerLevel = AudioManager.instance.dopplerEffect;
                }         
            }
            else if(!overrideGlobal3DSoundSettings)
            {
                audioSource1.spatialBlend = 0.0f;
            }

            // The second source copies routing, looping and spatial values from the first after
            // the 3D block, so a clip crossfaded in is placed and mixed the same way.
            if(shouldCrossfade)
            {
                audioSource2 = gameObject.AddComponent<AudioSource>();
                audioSource2.volume = AudioManager.instance.sfxVolume;
                audioSource2.outputAudioMixerGroup = audioSource1.outputAudioMixerGroup;
                audioSource2.loop = audioSource1.loop;
                audioSource2.spatialBlend = audioSource1.spatialBlend;

                audioSource2.minDistance = audioSource1.minDistance;
                audioSource2.maxDistance = audioSource1.maxDistance;
                audioSource2.spread = audioSource1.spread;
                audioSource2.dopplerLevel = audioSource1.dopplerLevel;
            }
        }

        void Update()
        {
            // Nothing runs until Start has found the sources, and a crossfading object whose
            // second source was never created is skipped every frame.
            if(AudioManager.instance == null || audioSource1 == null || (shouldCrossfade && audioSource2 == null))
            {
                return;
            }

            if(AudioManager.instance.shouldPause && !hasPaused)
            {
                PauseAudio(true);
                hasPaused = true;
            }
            else if(!AudioManager.instance.shouldPause && hasPaused)
            {
                PauseAudio(false);
                hasPaused = false;
            }

            // For example, when the manager's speed goes from 1 to 0.5, each existing source gets
            // pitch 0.5 once and currentSpeed becomes 0.5.
            if(!Mathf.Approximately(AudioManager.instance.playbackSpeed, currentSpeed))
            {
                ChangeAudioSpeed(AudioManager.instance.playbackSpeed);
                currentSpeed = AudioManager.instance.playbackSpeed;
            }

            if (transform.parent == null && !isDead && !shouldIgnoreDestruction)
            {
                isDead = true;
                timeOfDeath = Time.time;
            }

            if (isDead)
            {
                // Each frame after the delay the multiplier becomes v * 15/16 - 0.01, so 0.5 gives
                // 0.45875; once that would be zero or less it is clamped to 0 and destruction is
                // flagged.
                if(Time.time - timeOfDeath > 0.65f)
                {
                    if (currentVolume * 15.0f / 16.0f - 0.01f > 0.0f)
                    {
                        currentVolume = currentVolume * 15.0f / 16.0f - 0.01f;
                    }
                    else if (currentVolume * 15.0f / 16.0f - 0.01f <= 0.0f)
                    {
                        currentVolume = 0.0f;
                        destroyAudioSource = true;
                    }

                    audioSource1.volume = currentVolume * AudioManager.instance.sfxVolume;
                }                
            }

            if(!isDead)
            {
                audioSource1.volume = AudioManager.instance.sfxVolume;
            }

            // A live object is never destroyed here, even at zero sfxVolume, because
            // destroyAudioSource is only raised by the fade.
            if (Mathf.Approximately(audioSource1.volume, 0) && destroyAudioSource == true)
            {
                Destroy(this.gameObject);
            }

            // This block runs after the volume steps above, so during a crossfade its volumes
            // replace the ones set earlier in the same frame.
            if (switchAudioClip)
            {
                if(switchToAudioSource1)
                {
                    // Linear ramp from elapsed time over crossfadeLength: with crossfadeLength 1
                    // and 0.25 s elapsed, the incoming source plays at 0.25 and the outgoing at
                    // 0.75, each times sfxVolume.
                    currentVolume1 = (Time.time - timeSinceCrossFadeStart) / crossfadeLength;
                    currentVolume2 = 1 - (Time.time - timeSinceCrossFadeStart) / crossfadeLength;

                    if(currentVolume1 < 1.0f)
                    {
                        audioSource1.volume = currentVolume1 * AudioManager.instance.sfxVolume;
                        audioSource2.volume = currentVolume2 * AudioManager.instance.sfxVolume;
                    }
                    else if(currentVolume1 >= 1.0f)
                    {
                        // At the end of the ramp the incoming source goes to full sfx volume and
                        // the outgoing one is stopped and its clip cleared.
                        audioSource1.volume = AudioManager.instance.sfxVolume;
                        audioSource2.volume = 0.0f;

                        switchToAudioSource1 = false;
                        switchAudioClip = false;
                        audioSource2.Stop();
                        audioSource2.clip = null;
                    }
                }
                else if(switchToAudioSource2)
                {
                    currentVolume1 = 1 - (Time.time - timeSinceCrossFadeStart) / crossfadeLength;
                    currentVolume2 = (Time.time - timeSinceCrossFadeStart) / crossfadeLength;

                    if (currentVolume2 < 1.0f)
                    {
                        audioSource1.volume = currentVolume1 * AudioManager.instance.sfxVolume;
                        audioSource2.volume = currentVolume2 * AudioManager.instance.sfxVolume;
                    }
                    else if (currentVolume2 >= 1.0f)
                    {
                        audioSource1.volume = 0.0f;
                        audioSource2.volume = AudioManager.instance.sfxVolume;

                        switchToAudioSource2 = false;
                        switchAudioClip = false;
                        audioSource1.Stop();
                        audioSource1.clip = null;
                    }
                }
            }
            else
            {
                if (audioSource1.isPlaying)
                {
                    audioSource1.volume = AudioManager.instance.sfxVolume;
                }
                else if (audioSource2 != null)
                {
                    if(audioSource2.isPlaying)
                    {
                        audioSource2.volume = AudioManager.instance.sfxVolume;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the clip at volume 0 on the second source when the first is playing, otherwise on
        /// the first, and leaves the ramp to Update; returns at once unless both sources exist.
        /// </summary>
        public void Crossfade(AudioClip newAudioClip)
        {
            if (audioSource1 == null || audioSource2 == null)
            {
                return;
            }

            if (audioSource1.isPlaying)
            {
                audioSource2.clip = newAudioClip;
                audioSource2.volume = 0.0f;
                audioSource2.Play();
                activeSource = audioSource2;

                timeSinceCrossFadeStart = Time.time;

                switchToAudioSource2 = true;
                switchAudioClip = true;
            }
            else
            {
                audioSource1.clip = newAudioClip;
                audioSource1.volume = 0.0f;
                audioSource1.Play();
                activeSource = audioSource1;

                timeSinceCrossFadeStart = Time.time;

                switchToAudioSource1 = true;
                switchAudioClip = true;
            }
        }

        /// <summary>
        /// Same as Crossfade(AudioClip), and also routes the incoming source to newAudioMixer; the
        /// outgoing source keeps its mixer group.
        /// </summary>
        public void Crossfade(AudioClip newAudioClip, AudioMixerGroup newAudioMixer)
        {
            if (audioSource1 == null || audioSource2 == null)
            {
                return;
            }

            if (audioSource1.isPlaying)
            {
                audioSource2.clip = newAudioClip;
                audioSource2.volume = 0.0f;
                audioSource2.outputAudioMixerGroup = newAudioMixer;
                audioSource2.Play();
                activeSource = audioSource2;

                timeSinceCrossFadeStart = Time.time;

                switchToAudioSource2 = true;
                switchAudioClip = true;
            }
            else
            {
                audioSource1.clip = newAudioClip;
                audioSource1.volume = 0.0f;
                audioSource1.outputAudioMixerGroup = newAudioMixer;
                audioSource1.Play();
                activeSource = audioSource1;

                timeSinceCrossFadeStart = Time.time;

                switchToAudioSource1 = true;
                switchAudioClip = true;
            }
        }

        /// <summary>
        /// Pitch changes playback speed and pitch together; it is set on each source that exists.
        /// </summary>
        private void ChangeAudioSpeed(float playbackSpeed)
        {
            if(audioSource1 != null)
            {
                audioSource1.pitch = playbackSpeed;
            }
            if(audioSource2 != null)
            {
                audioSource2.pitch = playbackSpeed;
            }
            if(activeSource != null)
            {
                activeSource.pitch = playbackSpeed;
            }
        }

        /// <summary>
        /// Pausing also mutes each existing source, and resuming unpauses and unmutes them.
        /// </summary>
        private void PauseAudio(bool pauseAudio)
        {
            if(pauseAudio)
            {
                if(audioSource1 != null)
                {
                    audioSource1.Pause();
                    audioSource1.mute = true;
                }
                if(audioSource2 != null)
                {
                    audioSource2.Pause();
                    audioSource2.mute = true;
                }
                if(activeSource != null)
                {
                    activeSource.Pause();
                    activeSource.mute = true;
                }
            }
            else
            {
                if(audioSource1 != null)
                {
                    audioSource1.UnPause();
                    audioSource1.mute = false;
                }
                if(audioSource2 != null)
                {
                    audioSource2.UnPause();
                    audioSource2.mute = false;
                }
                if(activeSource != null)
                {
                    activeSource.UnPause();
                    activeSource.mute = false;
                }
            }
        }
    }
}
