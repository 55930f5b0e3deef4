/*
 * Central audio hub: it owns a name-to-clip dictionary, two music sources, a UI source and a
 * victory-cheer source, and publishes sfx volume, pause, playback speed and 3D settings that each
 * AudioCleanUp reads every frame. Music changes crossfade between the two looping sources in
 * Update, and card audio briefly ducks sfx, music and UI volume with a DOTween sequence. Spatial
 * one-shots are queued by Play3DAudio, ordered by listener distance with some repeats of a clip
 * trimmed, then played and cleared once per frame in LateUpdate. Awake must run before the
 * dictionary or unit collections are used, and Start before music, UI or volume calls, since it
 * creates those sources.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections;

namespace Dalvodor.Siege.Game {
	public class AudioManager : MonoBehaviour {
		public static AudioManager instance;
		
		/// <summary>
		/// Keyed by AudioIndex.description; FindAudioClipByName reads it and the two fill methods
		/// write it.
		/// </summary>
		private Dictionary<string, AudioClip> audioClipDictionary = new Dictionary<string, AudioClip>();

		[HideInInspector]
		public List<AudioIndexList> audioIndexList = new List<AudioIndexList>();

		/// <summary>
		/// Must be assigned before Start, which sets its volume; PlayCardAudio plays through it and
		/// ducks everything else.
		/// </summary>
		public AudioSource cardAudioSource;

        /// <summary>
        /// When true, Play3DAudio appends each request as it arrives, without distance ordering or
        /// trimming.
        /// </summary>
        public bool ByPass3DAudioOptimizations;

		/// <summary>
		/// Loaded from PlayerPrefs in Awake, read every frame by each AudioCleanUp, and tweened
		/// down and back by MuteNonCardAudio.
		/// </summary>
		public float sfxVolume = 1;
		[HideInInspector]
		public float musicVolume = 1;
		AudioSource musicAudioSource1;
		AudioSource musicAudioSource2;
		AudioSource uiAudioSource;
		AudioSource victoryCheerAudioSource;

		public float crossfadeLength;
		float timeSinceCrossFadeStart;
		public AudioMixerGroup musicMixer;

		bool switchToMusicSource1;
		bool switchToMusicSource2;
		bool switchMusicClip;

		float currentVolume1;
		float currentVolume2;

		public string mainMenuMusic;
		public string inGameMusic;
		public string victoryMusic;
		public string defeatMusic;

		public string victoryCheer;
		public bool playingVictoryCheer { get; set; }
		public bool use3DSound;

		public List<UnitVisualizer> units { get; set; }

		public float minDistance = 5f;
		public float maxDistance = 500f;
		[Range(0, 360)]
		public float spread = 180f;
		[Range(0, 5)]
		public float dopplerEffect = 1f;

		/// <summary>
		/// Fraction of normal volume used while card audio plays: 0.25 with a saved sfx volume of
		/// 0.8 ducks sfx to 0.2.
		/// </summary>
		public float cardMuteLevel = 0.25f;
		public AnimationCurve cardMuteCurveIn;
		public AnimationCurve cardMuteCurveOut;
		private Sequence cardMuteSequence;

		public float playbackSpeed = 1f;

		/// <summary>
		/// Names of spawn clips still playing for player 0 and player 1, used to keep one player's
		/// identical spawn sounds from overlapping.
		/// </summary>
		List<string> p1ActiveSpawnSounds = new List<string>();
		List<string> p2ActiveSpawnSounds = new List<string>();

		public List<AudioSourceGroup> filledAudioGroups { get; set; }
		public Dictionary<int, AudioSourceGroup> p1UnfilledAudioGroups { get; set; }
		public Dictionary<int, AudioSourceGroup> p2UnfilledAudioGroups { get; set; }

        /// <summary>
        /// Requests queued during the frame and drained by LateUpdate; ordered nearest-first unless
        /// ByPass3DAudioOptimizations is set.
        /// </summary>
        List<AudioRequest> audioRequests = new List<AudioRequest>(100);

        class AudioRequest
        {
            public AudioClip Clip;

            public AudioSource Source;

            public float distanceToCamera;

            public AudioRequest(AudioClip clip, AudioSource source, float distanceToCamera)
            {
                Clip = clip;
                Source = source;
                this.distanceToCamera = distanceToCamera;
            }

            /// <summary>
            /// Unity's overloaded null check is true for destroyed objects, so a source destroyed
            /// after its request was queued is skipped.
            /// </summary>
            public void Play()
            {
                if(Source != null)
                    Source.PlayOneShot(Clip);
            }

        }

		/// <summary>
		/// Runs before Start, creating the collections other scripts use and loading saved volumes,
		/// which default to 1 when none are stored.
		/// </summary>
		void Awake() {
			instance = this;
			units = new List<UnitVisualizer>();

			filledAudioGroups = new List<AudioSourceGroup>();
			p1UnfilledAudioGroups = new Dictionary<int, AudioSourceGroup>();
			p2UnfilledAudioGroups = new Dictionary<int, AudioSourceGroup>();

			sfxVolume = PlayerPrefs.GetFloat("sfxVolume", 1);
			musicVolume = PlayerPrefs.GetFloat("musicVolume", 1);

            //Note: Grab Clips from Non Serialized Lists
            RebuildAudioDictionary();
        }
		/// <summary>
		/// Both music sources are 2D, looping and routed to musicMixer so they can crossfade; the
		/// UI and cheer sources are 2D one-shot sources at sfx volume.
		/// </summary>
		void Start() {
			musicAudioSource1 = gameObject.AddComponent<AudioSource>();
			musicAudioSource1.spatialBlend = 0;
			musicAudioSource1.volume = musicVolume;
			musicAudioSource1.outputAudioMixerGroup = musicMixer;
			musicAudioSource1.loop = true;

			musicAudioSource2 = gameObject.AddComponent<AudioSource>();
			musicAudioSource2.spatialBlend = 0;
			musicAudioSource2.volume = musicVolume;
			musicAudioSource2.outputAudioMixerGroup = musicMixer;
			musicAudioSource2.loop = true;

			uiAudioSource = gameObject.AddComponent<AudioSource>();
			uiAudioSource.spatialBlend = 0;
			uiAudioSource.volume = sfxVolume;
			uiAudioSource.loop = false;

			victoryCheerAudioSource = gameObject.AddComponent<AudioSource>();
			victoryCheerAudioSource.spatialBlend = 0;
			victoryCheerAudioSource.volume = sfxVolume;
			victoryCheerAudioSource.loop = false;

			cardAudioSource.volume = sfxVolume;
		}

		void OnDestroy() {
			if(cardMuteSequence != null) {
				cardMuteSequence.Kill();
				cardMuteSequence = null;
			}
		}

		//This function will be passed a list of all AudioIndex structs 
		//and will go through them and put them into the audio dictionary if they need to be there
		public void AddClipsToDictionary(AudioIndex[] audioIndexes) {
			// Entries with an empty description are logged and skipped, entries with no clip are
			// skipped silently, and a name already mapped to a different clip keeps its first
			// clip; adding ("hit", B) when "hit" holds A only logs an error.
			for (int i = 0; i < audioIndexes.Length; ++i) {
				if (string.IsNullOrEmpty(audioIndexes[i].description)) {
					Debug.LogError("AudioManager: " +
						"Attempted to add an audio clip without " +
						"a name to the dictionary");
					continue;
				}

				if (audioIndexes[i].clip == null) {
					continue;
				}

				//If the clip is in the dictionary already then do nothing
				if (!audioClipDictionary.ContainsKey(audioIndexes[i].description)) {
					audioClipDictionary.Add(audioIndexes[i].description, audioIndexes[i].clip);
				} else if (audioClipDictionary[audioIndexes[i].description] != audioIndexes[i].clip) {
					Debug.LogError("AudioManager: " +
						"Audio clip " + audioIndexes[i].description + " " +
						"was in dictionary as " + audioClipDictionary[audioIndexes[i].description].name + " " +
						"but tried to add " + audioIndexes[i].clip.name + " " +
						"as the same name");
				}
			}
		}

		//Builds the dictionary from the non serialized index lists
		public void RebuildAudioDictionary() {
			// Clearing first also discards entries that AddClipsToDictionary added, so those must
			// be added again after a rebuild; a repeated description keeps the clip from the
			// earlier list.
			audioClipDictionary.Clear();

			for (int j = 0; j < audioIndexList.Count; j++) {
				for (int i = 0; i < audioIndexList[j].clipList.Count; ++i) {
					if (!audioClipDictionary.ContainsKey(audioIndexList[j].clipList[i].description)) {
						audioClipDictionary.Add(audioIndexList[j].clipList[i].description, audioIndexList[j].clipList[i].clip);
					} else {
						Debug.LogError("AudioManager: " +
						"Audio clip " + audioIndexList[j].clipList[i].description + " " +
						"tried to be put into dictionary twice");
					}
				}
			}
		}

		/// <summary>
		/// AudioCleanUp objects pick up sfxVolume on their own each frame, so only the manager's
		/// own sources are refreshed here.
		/// </summary>
		public void RefreshSFXVol() {
			uiAudioSource.volume = sfxVolume;
			victoryCheerAudioSource.volume = sfxVolume;
			cardAudioSource.volume = sfxVolume;
		}
		public void RefreshMusicVol() {
			musicAudioSource1.volume = musicVolume;
			musicAudioSource2.volume = musicVolume;
		}

		/// <summary>
		/// The new clip starts at volume 0 on the idle source, the second when the first is playing
		/// and otherwise the first; both direction flags are set so only the new direction stays
		/// active.
		/// </summary>
		public void PlayNewMusic(string musicName) {
			if(musicAudioSource1.isPlaying) {
				musicAudioSource2.clip = FindAudioClipByName(musicName);
				musicAudioSource2.volume = 0;
				musicAudioSource2.Play();
				timeSinceCrossFadeStart = Time.time;
				switchToMusicSource2 = true;
				switchToMusicSource1 = false;

				switchMusicClip = true;
			} else {

				musicAudioSource1.clip = FindAudioClipByName(musicName);
				musicAudioSource1.volume = 0;
				musicAudioSource1.Play();
				timeSinceCrossFadeStart = Time.time;
				switchToMusicSource1 = true;
				switchToMusicSource2 = false;

				switchMusicClip = true;
			}
		}
			
		void Update() {
			if(switchMusicClip) {
				if(switchToMusicSource1) {
					// Linear ramp: with crossfadeLength 2 and 0.5 s elapsed, the incoming source
					// is at 0.25 and the outgoing at 0.75 of musicVolume; at 1 or more the
					// outgoing source is stopped.
					currentVolume1 = (Time.time - timeSinceCrossFadeStart) / crossfadeLength;
					currentVolume2 = 1 - ((Time.time - timeSinceCrossFadeStart) / crossfadeLength);
					if(currentVolume1 < 1) {
						musicAudioSource1.volume = currentVolume1 * musicVolume;
						musicAudioSource2.volume = currentVolume2 * musicVolume;
					} else if(currentVolume1 >= 1) {
						musicAudioSource1.volume = musicVolume;
						musicAudioSource2.volume = 0;
						switchToMusicSource1 = false;
						switchMusicClip = false;
						musicAudioSource2.Stop();
					}
				} else if(switchToMusicSource2) {
					currentVolume1 = 1 - ((Time.time - timeSinceCrossFadeStart) / crossfadeLength);
					currentVolume2 = ((Time.time - timeSinceCrossFadeStart) / crossfadeLength);
					if(currentVolume2 < 1) {
						musicAudioSource1.volume = currentVolume1 * musicVolume;
						musicAudioSource2.volume = currentVolume2 * musicVolume;
					} else if(currentVolume2 >= 1) {
						musicAudioSource1.volume = 0;
						musicAudioSource2.volume = musicVolume;
						switchToMusicSource2 = false;
						switchMusicClip = false;
						musicAudioSource1.Stop();
					}
				}
			} else if(musicAudioSource1.isPlaying && !Mathf.Approximately(musicAudioSource1.volume, musicVolume)) {
				// Outside a crossfade, a playing source whose volume differs from musicVolume is
				// set back to it; source1 is checked first, so at most one is corrected per frame.
				musicAudioSource1.volume = musicVolume;
			} else if(musicAudioSource2.isPlaying && !Mathf.Approximately(musicAudioSource2.volume, musicVolume)) {
				musicAudioSource2.volume = musicVolume;
			}
		}

		/// <summary>
		/// With no "Audio" child under placement, the copy stays unparented, so its AudioCleanUp
		/// marks it dead on its first Update and fades and destroys it.
		/// </summary>
		void AddAudioObject(GameObject audio, Transform placement) {
			GameObject temp = Instantiate(audio, placement.position, Quaternion.identity);
			
			//so its in the "Audio" child parent
			if(placement.Find("Audio") != null)
				temp.transform.parent = placement.Find("Audio");

			temp.AddComponent<AudioCleanUp>();
		}

		public AudioClip FindAudioClipByName(string name) {
            // Null or empty names return null without logging; other missing names are logged and
            // return null.
            if(string.IsNullOrEmpty(name)) return null;
            AudioClip toReturn = null;
			if (!audioClipDictionary.TryGetValue(name, out toReturn)) {
				Debug.LogError("AudioManager: Tried to look up clip " + name + " but it was not found");
			}
            return toReturn;
		}

		public void PlayUISound(string name, float pitch = 1) {
			AudioClip temp = FindAudioClipByName(name);
			if (temp != null) {
				uiAudioSource.pitch = pitch;
				uiAudioSource.PlayOneShot(temp);
			}
		}
		
		public void PlayUISound(string name, bool playIfPlaying) {
			// With playIfPlaying false, the sound is dropped while anything is still playing on
			// the UI source.
			if(playIfPlaying) {
				uiAudioSource.PlayOneShot(FindAudioClipByName(name));
			} else if(!uiAudioSource.isPlaying) {
				uiAudioSource.PlayOneShot(FindAudioClipByName(name));
			}
		}

		public void PlayCardAudio(AudioClip clip) {
			if(clip == null) return;
			cardAudioSource.PlayOneShot(clip);
			// Ducking lasts the clip's full length, half going down and half coming back.
			MuteNonCardAudio(clip.length);
		}

		public void MuteNonCardAudio(float duration) {
			if(cardMuteSequence != null) {
				cardMuteSequence.Kill();
			}

			// Each Append starts a step and the Joins after it run alongside; for a 2 s card clip,
			// sfxVolume, both music sources and the UI source fall toward cardMuteLevel over 1 s,
			// then rise over the next 1 s.
			cardMuteSequence = DOTween.Sequence();
			var tweenInVol = DOTween.To(() => sfxVolume, x => sfxVolume = x, cardMuteLevel * PlayerPrefs.GetFloat("sfxVolume", 1), duration / 2).SetEase(cardMuteCurveIn);
			// Targets come from the saved PlayerPrefs value, so sfxVolume ends at the stored
			// setting, not at whatever it held when the duck began.
			var tweenOutVol = DOTween.To(() => sfxVolume, x => sfxVolume = x, PlayerPrefs.GetFloat("sfxVolume", 1), duration / 2).SetEase(cardMuteCurveOut);

			var tweenIn1 = musicAudioSource1.DOFade(cardMuteLevel * musicVolume, duration / 2).SetEase(cardMuteCurveIn);
			var tweenIn2 = musicAudioSource2.DOFade(cardMuteLevel * musicVolume, duration / 2).SetEase(cardMuteCurveIn);
			var tweenOut1 = musicAudioSource1.DOFade(musicVolume, duration / 2).SetEase(cardMuteCurveIn);
			var tweenOut2 = musicAudioSource2.DOFade(musicVolume, duration / 2).SetEase(cardMuteCurveIn);

			var tweenIn3 = uiAudioSource.DOFade(cardMuteLevel * PlayerPrefs.GetFloat("sfxVolume", 1), duration / 2).SetEase(cardMuteCurveIn);
			var tweenOut3 = uiAudioSource.DOFade(PlayerPrefs.GetFloat("sfxVolume", 1), duration / 2).SetEase(cardMuteCurveIn);

			cardMuteSequence.Append(tweenInVol);
			cardMuteSequence.Join(tweenIn1);
			cardMuteSequence.Join(tweenIn2);
			cardMuteSequence.Join(tweenIn3);

			cardMuteSequence.Append(tweenOutVol);
			cardMuteSequence.Join(tweenOut1);
			cardMuteSequence.Join(tweenOut2);
			cardMuteSequence.Join(tweenOut3);

			cardMuteSequence.Play();

		}

		/// <summary>
		/// A player's spawn clip, matched by name, plays only if that player is not already playing
		/// it, so two of player 0's units sharing a clip within its length give one sound; player
		/// ids other than 0 and 1 play nothing.
		/// </summary>
		public void PlaySpawnSound(UnitVisualizer unitVizualizer, int playerId) {
			AudioClip clip = unitVizualizer.GetSpawnAudio();
			if(clip == null) return;
			if (playerId == 0 && !p1ActiveSpawnSounds.Contains(clip.name)) {
				unitVizualizer.PlaySpawnAudio(clip);
				p1ActiveSpawnSounds.Add(clip.name);
				StartCoroutine(RemoveSoundOnFinish(clip.name, clip.length, playerId));
			} else if (playerId == 1 && !p2ActiveSpawnSounds.Contains(clip.name)) {
				unitVizualizer.PlaySpawnAudio(clip);
				p2ActiveSpawnSounds.Add(clip.name);
				StartCoroutine(RemoveSoundOnFinish(clip.name, clip.length, playerId));
			}
		}

		public void PlayVictoryCheer() {
			// The flag is set even when the cheer is already playing and nothing new starts.
			if(!victoryCheerAudioSource.isPlaying) victoryCheerAudioSource.PlayOneShot(FindAudioClipByName(victoryCheer));
			playingVictoryCheer = true;
		}

		IEnumerator RemoveSoundOnFinish(string name, float seconds, int playerId) {
			yield return new WaitForSeconds(seconds);
			if (playerId == 0)
				p1ActiveSpawnSounds.Remove(name);
			else if (playerId == 1)
				p2ActiveSpawnSounds.Remove(name);
		}

		public void TrackUnit(UnitVisualizer u) {
			units.Add(u);
		}

		public void UnTrackUnit(UnitVisualizer u) {
			units.Remove(u);
		}


		/*************** AUDIO GROUPS ***************/

		public AudioSourceGroup AddToAudioGroup(UnitVisualizer u, int playerId, AudioClip[] clips) {
			// Groups units of one unit id per player up to the card's spawnCount and returns the
			// group for the unit to keep; returns null for missing unit data, no GameMaster, or a
			// player id other than 0 and 1.
			if(u == null || u.unit == null || GameMaster.instance == null)
				return null;
			int unitId = u.unit.unitStatsModifier.unitStats.unitId;
			CardId cardId = SharedConstants.GetCardIdFromUnitId(unitId);
			CardRule card = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
			// For spawnCount 3, the first unit opens a group in the unfilled dictionary, the
			// second joins it, and the third fills it and moves it to filledAudioGroups; with
			// spawnCount 1 a new group is full at once.
			int maxSize = card.Stats["spawnCount"][0];

			if (playerId == 0) {
				//Check if there's an audio group to put the unit into
				AudioSourceGroup group;
				if (p1UnfilledAudioGroups.TryGetValue(unitId, out group)) {
					group.sources.Add(u);

					//Check if group is now full and mark it as so
					if (group.sources.Count >= maxSize) {
						group.groupFull = true;

						//Remove it from the unfilled groups dictionary
						//and put it into the filled groups list
						p1UnfilledAudioGroups.Remove(unitId);
						filledAudioGroups.Add(group);
					}

					return group;
				}//If there is no unfilled group to put the unit in, create a new group
				else {
					//Create the new audio source group and stuff the given unit in there
					AudioSourceGroup tempAudioSourceGroup = new AudioSourceGroup();
					tempAudioSourceGroup.clips = clips;
					tempAudioSourceGroup.sources.Add(u);

					//If the group created is full, mark it as full
					//and put it into the filled groups list. Else, put in unfilled group dictionary.
					if (tempAudioSourceGroup.sources.Count >= maxSize) {
						tempAudioSourceGroup.groupFull = true;
						filledAudioGroups.Add(tempAudioSourceGroup);
					} else {
						p1UnfilledAudioGroups.Add(unitId, tempAudioSourceGroup);
					}

					return tempAudioSourceGroup;
				}
			} else if (playerId == 1) {
				//Check if there's an audio group to put the unit into
				AudioSourceGroup group;
				if (p2UnfilledAudioGroups.TryGetValue(unitId, out group)) {
					group.sources.Add(u);

					//Check if group is now full and mark it as so
					if (group.sources.Count >= maxSize) {
						group.groupFull = true;

						//Remove it from the unfilled groups dictionary
						//and put it into the filled groups list
						p2UnfilledAudioGroups.Remove(unitId);
						filledAudioGroups.Add(group);
					}

					return group;
				}//If there is no unfilled group to put the unit in, create a new group
				else {
					//Create the new audio source group and stuff the given unit in there
					AudioSourceGroup tempAudioSourceGroup = new AudioSourceGroup();
					tempAudioSourceGroup.clips = clips;
					tempAudioSourceGroup.sources.Add(u);

					//If the group created is full, mark it as full
					//and put it into the filled groups list. Else, put in unfilled group dictionary.
					if (tempAudioSourceGroup.sources.Count >= maxSize) {
						tempAudioSourceGroup.groupFull = true;
						filledAudioGroups.Add(tempAudioSourceGroup);
					} else {
						p2UnfilledAudioGroups.Add(unitId, tempAudioSourceGroup);
					}

					return tempAudioSourceGroup;
				}
			}

			return null;
		}

		public void RemoveUnitFromAudioGroup(UnitVisualizer u) {
			// Expects u.audioGroup to be set, such as from AddToAudioGroup; an emptied group is
			// dropped from filledAudioGroups only.
			AudioSourceGroup g = u.audioGroup;
			g.sources.Remove(u);

			if (g.sources.Count == 0)
				filledAudioGroups.Remove(g);
		}


		/// <summary>
		/// Percent becomes a speed factor, so 50 gives 0.5; zero or below pauses the manager's
		/// sources and keeps the previous playbackSpeed, and a later positive value does not
		/// unpause.
		/// </summary>
		public void ChangeAudioSpeed(short playbackSpeedPercent) {
			if(playbackSpeedPercent <= 0) {
				PauseAudio(true);
			} else if(playbackSpeedPercent == 100) {
				playbackSpeed = 1;
			} else {
				playbackSpeed = playbackSpeedPercent / 100f;
			}

			// Only the manager's own sources are set here; AudioCleanUp objects follow
			// playbackSpeed in their own Update.
			if(cardAudioSource != null)
				cardAudioSource.pitch = playbackSpeed;
			if(uiAudioSource != null)
				uiAudioSource.pitch = playbackSpeed;
			if(victoryCheerAudioSource != null)
				victoryCheerAudioSource.pitch = playbackSpeed;
		}

        /// <summary>
        /// Read every frame by each AudioCleanUp, which pauses or resumes its own sources when the
        /// value changes.
        /// </summary>
        public bool shouldPause;
		public void PauseAudio(bool shouldBePaused) {
            if(shouldBePaused) shouldPause = true;
            else shouldPause = false;

            if (shouldPause)
            {
                if (cardAudioSource != null)
                {
                    cardAudioSource.Pause();
                    cardAudioSource.mute = true;
                }
                if (uiAudioSource != null)
                {
                    uiAudioSource.Pause();
                    uiAudioSource.mute = true;
                }
                if (victoryCheerAudioSource != null)
                {
                    victoryCheerAudioSource.Pause();
                    victoryCheerAudioSource.mute = true;
                }
            }
			else
			{
                if (cardAudioSource != null)
                {
                    cardAudioSource.UnPause();
                    cardAudioSource.mute = false;
                }
                if (uiAudioSource != null)
                {
                    uiAudioSource.UnPause();
                    uiAudioSource.mute = false;
                }
                if (victoryCheerAudioSource != null)
                {
                    victoryCheerAudioSource.UnPause();
                    victoryCheerAudioSource.mute = false;
                }
            }
		}

        /// <summary>
        /// Distance to the listener decides order; nothing is queued without a clip, a source or a
        /// listener.
        /// </summary>
        public void Play3DAudio(AudioSource source, AudioClip clip)
        {
            if (clip == null || source == null || AudioListenerSingleton.instance == null) return;

            var ar = new AudioRequest(clip, source, Vector3.Distance(source.transform.position, AudioListenerSingleton.instance.transform.position));

            if(ByPass3DAudioOptimizations)
            {
                audioRequests.Add(ar);
                return;
            }

            int index = 0;
            bool inserted = false;
            int lastClipWithNameIndex = -1;

            // The loop records the first queued request with the same clip and inserts the new one
            // before the first farther request, so [B at 1, A at 4, A at 6] plus A at 2 becomes [B
            // 1, A 2, A 4, A 6].
            for (index = 0; index < audioRequests.Count; index++)
            {
                var sourceAr = audioRequests[index];

                if (lastClipWithNameIndex == -1 && sourceAr.Clip == clip)
                    lastClipWithNameIndex = index;
                if (sourceAr.distanceToCamera > ar.distanceToCamera)
                {
                    audioRequests.Insert(index, ar);
                    inserted = true;
                    lastClipWithNameIndex = index + 1;
                    break;
                }
            }

            // Not inserted and no same-clip request seen means it is the farthest so far and goes
            // at the end; if a same-clip request was seen, it is not queued at all.
            if (!inserted && lastClipWithNameIndex == -1)
            {
                audioRequests.Add(ar);
            }

            // The first same-clip request after lastClipWithNameIndex is removed; in the example
            // above that is A at 6, leaving [B 1, A 2, A 4].
            if (lastClipWithNameIndex != -1)
            {
                int removeFrom = lastClipWithNameIndex + 1;

                for (index = removeFrom; index < audioRequests.Count; index++)
                {
                    if (audioRequests[index].Clip == clip)
                    {
                        audioRequests.RemoveAt(index);
                        break;
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update, so all requests queued this frame play together,
            // nearest first when ordered, and the queue is emptied.
            if (audioRequests.Count > 0)
            {
                foreach (var item in audioRequests)
                    item.Play();
                audioRequests.Clear();
            }
        }

    }
}
