using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class KingdomAssetTracker : MonoBehaviour
    {
        public KingdomCastleVisualizer castle;
        public KingdomTowerVisualizer frontTower;
        public KingdomTowerVisualizer backTower;
        public Texture2D groundBlendTexture;
        public Transform staticMeshes;
        public GameObject[] teamColorObjects;
        public GameObject previewCameras;

        /// <summary>
        /// Index 0 is the AI side and is rotated 180 degrees to face the player. Preview cameras
        /// are removed before gameplay.
        /// </summary>
        public void Initialize(int playerIndex)
        {
            if (previewCameras != null)
            {
                Destroy(previewCameras);
            }
            // turn the player kingdom if it is the AI (team 0)
            if (playerIndex == 0)
            {
                transform.rotation = Quaternion.Euler(0, 180, 0);

            }

            SetTeamColor(playerIndex);
            castle.Initialize(playerIndex);
            frontTower.Initialize(playerIndex);
            backTower.Initialize(playerIndex);
        }

        public void SetTeamColor(int playerIndex)
        {
            // loop through the team color materials we need to change and make all but the team color material inactive
            for (int j = 0; j < teamColorObjects.Length; j++)
            {
                if (GameCoordinator.instance != null)
                {
                    // The material slot comes from the coordinator's player-to-team mapping.
                    // Without a coordinator, the player index is used directly as the slot.
                    teamColorObjects[j].SetActive(j == GameCoordinator.instance.teamMaterialIndex[playerIndex]);
                }
                else
                {
                    teamColorObjects[j].SetActive(j == playerIndex);
                }
            }

            // look through unshared team colored materials and set them to the proper index
            KingdomTeamColorMesh[] teamColoredObjects = transform.GetComponentsInChildren<KingdomTeamColorMesh>();
            for (int j = 0; j < teamColoredObjects.Length; j++)
            {
                teamColoredObjects[j].SetTeamColor(playerIndex);
            }			
        }
    }
}
