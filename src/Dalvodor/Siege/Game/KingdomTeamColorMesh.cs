/*
 * Gives a kingdom mesh either its red or its blue material set for a player index. The choice
 * follows GameCoordinator's team material slot when a coordinator exists, and otherwise the player
 * index itself.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class KingdomTeamColorMesh : MonoBehaviour
    {
        public Material[] blueMaterials;
        public Material[] redMaterials;
        MeshRenderer meshRenderer;

        private void Awake()
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }

        public void SetTeamColor(int playerIndex)
        {
            if (null != meshRenderer)
            {
                if (GameCoordinator.instance != null)
                {
                    // Team slot 0 selects the red materials; any other slot selects the blue
                    // materials.
                    meshRenderer.sharedMaterials = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redMaterials : blueMaterials;
                }
                else
                {
                    meshRenderer.sharedMaterials = playerIndex == 0 ? redMaterials : blueMaterials;
                }
            }
        }
    }
}
