/*
 * Holds the API, status and news server addresses as settable strings.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ServerPaths
    {
        public string APIUrl { get; set; }
        public string statusUrl { get; set; }
        public string newsUrl { get; set;  }
    }
}
