/*
 * Routes the lockstep simulation's ILog messages, warnings and errors to Unity's console at the
 * matching Debug level.
 */
using Dalvodor.Lockstep.Simulation;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class SiegeLog : MonoBehaviour, ILog
    {
        public void Log(string message)
        {
            Debug.Log(message);
        }

        public void LogWarning(string warningMessage)
        {
            Debug.LogWarning(warningMessage);
        }

        public void LogError(string errorMessage)
        {
            Debug.LogError(errorMessage);
        }
    }
}
