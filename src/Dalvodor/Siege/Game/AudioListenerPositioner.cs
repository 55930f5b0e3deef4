using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class AudioListenerPositioner : MonoBehaviour
    {
        // Update is called once per frame
        void Update()
        {
            // Moves the shared listener to this object every frame, so sound is heard from here.
            AudioListenerSingleton.instance.transform.position = this.transform.position;
        }
    }
}
