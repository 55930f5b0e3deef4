/*
 * Plain data holders for a friend-list response, its users and their age range, plus a
 * Unity-serializable social profile record.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class FBFriendListResponse
    {
        public List<FBUser> data;
    }
    public class FBAgeRange
    {
        public int min;
        public int max;
    }
    public class FBUser
    {
        public string name;
        public string id;
        /// <summary>
        /// Birthday stays an unparsed string, and no format is enforced here.
        /// </summary>
        public string birthday;
        public string email;
        public string first_name;
        public string last_name;
        public FBAgeRange age_range;
        public string gender;

    }

    /// <summary>
    /// The Serializable attribute lets Unity serialize this record; profilePic holds a loaded
    /// Sprite rather than an image address.
    /// </summary>
    [System.Serializable]
    public class SocialUserProfile
    {
        public SocialSource source;
        public string socialId;
        public string socialName;
        public string gameName;
        public Sprite profilePic;
        public string firstname;
        public string lastname;
        public string gender;
        public int age;
    }
}
