/*
 * Splits the z span from startZ to endZ into equal bands, spawns one sound-territory object per
 * band, and periodically rebuilds each band's counts of attacking and moving units from the audio
 * manager's unit list. A coroutine raises a flag after refreshRateInSeconds; Update consumes it,
 * clears the counts, recounts, picks sounds, then restarts the coroutine. The min list, max list
 * and script list share indices and must stay in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game{
	public class SoundSetup : MonoBehaviour{


		float currentB;
		public float startZ;
		public float endZ;
		float range;

		public float Y;

		//number of sound territory required for the map
		public int numberOfSoundTerritory;

		List<GameObject> soundTerritoryObjects = new List<GameObject>(); 

		public List<SoundTerritory> soundTerritoryScripts = new List<SoundTerritory>(); 

		public GameObject soundTerritoryPrefab;

		//max and min for the sound territory
		List<float> soundTerritoryZMax = new List<float>(); 
		List<float> soundTerritoryZMin = new List<float>(); 

		/// <summary>
		/// Added on each side of a band when counting attackers, so an attacker near a border
		/// counts in both neighbouring bands.
		/// </summary>
		public float soundTerritoryOverlap = 3f;

		public float refreshRateInSeconds;
		bool refreshSounds = false;
		

		void Awake(){
			currentB = startZ;
			// Band width, e.g. startZ 0, endZ 30 and three bands give 10 each; zero bands makes
			// this division non-finite and spawns nothing.
			range = (endZ-startZ)/numberOfSoundTerritory;
			InitilizeSounds();
			StartCoroutine(refreshRate());
		}

		void Update(){
			if(refreshSounds){
				refreshSounds = false;
				ClearValues();
				CheckValues();
				PlaySounds();
				// Restarting only after the flag is consumed keeps a single pending wait at a
				// time.
				StartCoroutine(refreshRate());
			}

		}

		IEnumerator refreshRate(){
			yield return new WaitForSeconds(refreshRateInSeconds);
			refreshSounds = true;
		}

		//initilizes sound territory spawn
		void InitilizeSounds(){
			for(int i = 0; i < numberOfSoundTerritory; i++){
				// Each object sits at the middle of its band, e.g. z 5 for the band 0 to 10.
				soundTerritoryObjects.Add(Instantiate(soundTerritoryPrefab, new Vector3(0,Y,currentB + range/2), Quaternion.identity) as GameObject);
				soundTerritoryObjects[i].transform.SetParent(this.transform, true);
				soundTerritoryScripts.Add(soundTerritoryObjects[i].GetComponent<SoundTerritory>());

				soundTerritoryScripts[i].zStart = currentB;
				soundTerritoryZMin.Add(currentB);
				// currentB advances one width per band, so each band's end is the next band's
				// start.
				currentB = currentB + range;
				soundTerritoryScripts[i].zEnd = currentB;
				soundTerritoryZMax.Add(currentB);
			}
		}

		//used to clear old values every few seconds to keep sounds played accurate
		void ClearValues(){
			for(int i = 0; i < soundTerritoryScripts.Count; i++){
				soundTerritoryScripts[i].unitsAttacking = 0;
				soundTerritoryScripts[i].unitsMoving = 0;
			}
		}

		void CheckValues(){
			// During a victory cheer no unit is counted, so every count stays zero.
			if(AudioManager.instance.playingVictoryCheer){
				for(int i = 0; i < soundTerritoryZMax.Count; i++){
					soundTerritoryScripts[i].unitsAttacking = 0;
				}
			}else {
				for(int j = 0; j < AudioManager.instance.units.Count; j++){
					UnitVisualizer unitV = AudioManager.instance.units[j];
					// A unit that is both attacking and moving counts only as attacking.
					if(unitV.isAttacking){
						for(int r = 0; r < soundTerritoryZMax.Count; r++){
							// Attackers use the widened band, e.g. band 10 to 20 with overlap 3
							// accepts z strictly between 7 and 23; movers use strict exact bounds,
							// so one exactly on a border counts nowhere.
							if(unitV.transform.position.z > soundTerritoryZMin[r] - soundTerritoryOverlap){
								if(unitV.transform.position.z < soundTerritoryZMax[r] + soundTerritoryOverlap){
									soundTerritoryScripts[r].unitsAttacking++;
								}
							}
						}
					}else if(unitV.isMoving){
						for(int k = 0; k < soundTerritoryZMax.Count; k++){
							if(unitV.transform.position.z > soundTerritoryZMin[k]){
								if(unitV.transform.position.z < soundTerritoryZMax[k]){
									soundTerritoryScripts[k].unitsMoving++;
								}
							} 
						}
					}
				}
			}
		}

		//used to decide if the unit is attacking, play in the center of activity
		void PlaySounds(){
			// A band plays its main sound only when its attack count is strictly greater than
			// every neighbour's; ties fall back. A single band has no neighbour and always plays it.
			for(int i = 0; i < soundTerritoryScripts.Count; i++){
				if(i == 0){
					if(i + 1 == soundTerritoryScripts.Count || soundTerritoryScripts[i].unitsAttacking > soundTerritoryScripts[i + 1].unitsAttacking){
						soundTerritoryScripts[i].ChooseSound();
					}else{
						soundTerritoryScripts[i].ChooseSound(true);
					}
				}else if(i == soundTerritoryScripts.Count - 1){
					if(soundTerritoryScripts[i].unitsAttacking > soundTerritoryScripts[i - 1].unitsAttacking){
						soundTerritoryScripts[i].ChooseSound();
					}else{
						soundTerritoryScripts[i].ChooseSound(true);
					}
				}else{
					// e.g. counts 2, 5, 5: band 0 falls back since 2 < 5, and bands 1 and 2 tie,
					// so both fall back.
					if(soundTerritoryScripts[i].unitsAttacking > soundTerritoryScripts[i + 1].unitsAttacking && soundTerritoryScripts[i].unitsAttacking > soundTerritoryScripts[i - 1].unitsAttacking){
						soundTerritoryScripts[i].ChooseSound();
					}else{
						soundTerritoryScripts[i].ChooseSound(true);
					}
					
				}
			}
		}
	}
}
