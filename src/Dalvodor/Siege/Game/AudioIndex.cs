/*
 * Serializable audio data: a clip paired with its lookup name, a described list of such pairs with
 * editor fold-out state, and a group of units sharing one clip set.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    [Serializable]
    public class AudioIndex
    {
        public AudioClip clip;
        public string description = "<insert description>";

        public AudioIndex(string desc, AudioClip cp)
        {
            description = desc;
            clip = cp;
        }
    }

    [Serializable]
    public class AudioIndexList
    {
        public List<AudioIndex> clipList;
        public int clipNum;
        public bool foldoutBool;
        public string listDesc = "<insert description>";

        public AudioIndexList(string lDesc, List<AudioIndex> cl, int cn, bool fb)
        {
            listDesc = lDesc;
            clipList = cl;
            clipNum = cn;
            foldoutBool = fb;
        }
    }

    [Serializable]
    public class AudioSourceGroup
    {
        public List<UnitVisualizer> sources = new List<UnitVisualizer>();
        public AudioClip[] clips;
        public bool groupFull;

        /// <summary>
        /// Only the group's first unit plays, so one call sounds once however many members the
        /// group has; an empty group plays nothing and an out-of-range index throws.
        /// </summary>
        public void PlaySound(UnitVisualizer source, int index)
        {
            if (sources.Count == 0 || source != sources[0])
            {
                return;
            }

            source.audioSource.PlayOneShot(clips[index]);
        }
    }
}
