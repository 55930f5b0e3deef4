/*
 * Draws minimap health bars for a kingdom's castle and two towers using two meshes of three quads
 * each. Each quad's length grows with the matching entry in healthFractions. InitializeForKingdom
 * must be called first: it computes each structure's lower-left corner from the kingdom's constant
 * positions, builds both meshes, assigns them to the filters and picks the team materials.
 * SetHealthFraction stores a new fraction and raises a dirty flag. The next Update rewrites only
 * the vertices and UVs that depend on the fractions, so several changes within one frame cost a
 * single rebuild.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class KingdomMinimapVisualizer : MonoBehaviour
    {
        /// <summary>
        /// Indexed by GameCoordinator's teamMaterialIndex when a coordinator exists; otherwise
        /// entries 0 and 1 are used directly by the south and north renderers.
        /// </summary>
        public Material[] teamMinimapMaterials;

        public MeshFilter southMeshFilter;
        public MeshRenderer southMeshRenderer;
        public MeshFilter northMeshFilter;
        public MeshRenderer northMeshRenderer;
        
        /// <summary>
        /// Entry 0 is the castle and entries 1 and 2 are the two towers. These defaults apply until
        /// SetHealthFraction replaces them.
        /// </summary>
        public float[] healthFractions = new float[3] { 0.1f, 0.2f, 0.5f };
        /// <summary>
        /// Side length of each structure's square in world units, matching the order of
        /// healthFractions.
        /// </summary>
        public float[] dotScales = new float[3] { 21.0f, 9.0f, 9.0f };
        /// <summary>
        /// Each mesh holds three quads of four vertices (12 in total) and two triangles per quad
        /// (18 indices in total).
        /// </summary>
        Vector3[] southMeshVerts = new Vector3[12];
        int[] southMeshTriangles = new int[18];
        Vector2[] southMeshUVs = new Vector2[12];

        Vector3[] northMeshVerts = new Vector3[12];
        int[] northMeshTriangles = new int[18];
        Vector2[] northMeshUVs = new Vector2[12];

        /// <summary>
        /// Fixed corner each quad is measured from, computed once per kingdom and reused by every
        /// Update rebuild.
        /// </summary>
        Vector3[] castleAndTowerLowerLefts = new Vector3[3];

        Mesh southHealthDisplayMesh;
        Mesh northHealthDisplayMesh;

        /// <summary>
        /// Set by SetHealthFraction and cleared by Update once the meshes are rebuilt.
        /// </summary>
        bool updateMesh = false;
        bool southKingdom = false;
        
        /// <summary>
        /// Must run before Update can draw anything, because it creates the two meshes that Update
        /// checks for null.
        /// </summary>
        public void InitializeForKingdom(bool southKingdom)
        {
            this.southKingdom = southKingdom;
            if (southKingdom)
            {
                // Each corner is the structure's position minus half its dot scale; on this side
                // the castle's corner is shifted only along x, while every other corner is shifted
                // along both x and z.
                castleAndTowerLowerLefts[0] = GameConstants.redCastlePosition.ToVector3() - new Vector3(dotScales[0] / 2, 0, 0);
                castleAndTowerLowerLefts[1] = GameConstants.redBackTowerPosition.ToVector3() - new Vector3(dotScales[1] / 2, 0, dotScales[1] / 2);
                castleAndTowerLowerLefts[2] = GameConstants.redFrontTowerPosition.ToVector3() - new Vector3(dotScales[2] / 2, 0, dotScales[2] / 2);
            }
            else
            {
                castleAndTowerLowerLefts[0] = GameConstants.blueCastlePosition.ToVector3() - new Vector3(dotScales[0] / 2, 0, dotScales[0] / 2);
                castleAndTowerLowerLefts[1] = GameConstants.blueBackTowerPosition.ToVector3() - new Vector3(dotScales[1] / 2, 0, dotScales[1] / 2);
                castleAndTowerLowerLefts[2] = GameConstants.blueFrontTowerPosition.ToVector3() - new Vector3(dotScales[2] / 2, 0, dotScales[2] / 2);
            }

            float dotScale;
            float height;

            dotScale = dotScales[0];
            // The castle bar only spans half the dot's height. With the defaults, 21 / 2 * 0.1 =
            // 1.05 units tall and 21 wide.
            height = (dotScales[0] / 2) * healthFractions[0];
            southMeshVerts[0] = castleAndTowerLowerLefts[0];
            southMeshVerts[1] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, height);
            southMeshVerts[2] = castleAndTowerLowerLefts[0] + new Vector3(dotScale, 0, height);
            southMeshVerts[3] = castleAndTowerLowerLefts[0] + new Vector3(dotScale, 0, 0);
            if (southKingdom)
            {
                // Castle UVs use one half of the texture chosen by side: u runs from 0.5 to 0.5 +
                // fraction/2 here, or from 0 to fraction/2 for the other side, so a fraction of
                // 0.1 maps to u = 0.55 or 0.05.
                southMeshUVs[0] = new Vector2(0.5f, 0);
                southMeshUVs[1] = new Vector2(0.5f + healthFractions[0] / 2, 0);
                southMeshUVs[2] = new Vector2(0.5f + healthFractions[0] / 2, 1);
                southMeshUVs[3] = new Vector2(0.5f, 1);

            }
            else
            {
                southMeshUVs[0] = new Vector2(0, 0);
                southMeshUVs[1] = new Vector2(healthFractions[0] / 2, 0);
                southMeshUVs[2] = new Vector2(healthFractions[0] / 2, 1);
                southMeshUVs[3] = new Vector2(0, 1);
            }

            dotScale = dotScales[1];
            // Tower bars use the full dot height. With the defaults, 9 * 0.2 = 1.8 units tall, and
            // u runs from 0 to the fraction.
            height = dotScales[1] * healthFractions[1];
            southMeshVerts[4] = castleAndTowerLowerLefts[1];
            southMeshVerts[5] = castleAndTowerLowerLefts[1] + new Vector3(0, 0, height);
            southMeshVerts[6] = castleAndTowerLowerLefts[1] + new Vector3(dotScale, 0, height);
            southMeshVerts[7] = castleAndTowerLowerLefts[1] + new Vector3(dotScale, 0, 0);
            southMeshUVs[4] = new Vector2(0, 0);
            southMeshUVs[5] = new Vector2(healthFractions[1], 0);
            southMeshUVs[6] = new Vector2(healthFractions[1], 1);
            southMeshUVs[7] = new Vector2(0, 1);

            dotScale = dotScales[2];
            height = dotScales[2] * healthFractions[2];
            southMeshVerts[8] = castleAndTowerLowerLefts[2];
            southMeshVerts[9] = castleAndTowerLowerLefts[2] + new Vector3(0, 0, height);
            southMeshVerts[10] = castleAndTowerLowerLefts[2] + new Vector3(dotScale, 0, height);
            southMeshVerts[11] = castleAndTowerLowerLefts[2] + new Vector3(dotScale, 0, 0);
            southMeshUVs[8] = new Vector2(0, 0);
            southMeshUVs[9] = new Vector2(healthFractions[2], 0);
            southMeshUVs[10] = new Vector2(healthFractions[2], 1);
            southMeshUVs[11] = new Vector2(0, 1);

            // Quad 0 is split as (0,1,2) and (0,2,3); quads 1 and 2 are split as (i,i+1,i+2) and
            // (i+2,i+3,i). Both splits cover the same four corners.
            southMeshTriangles[0] = 0;
            southMeshTriangles[1] = 1;
            southMeshTriangles[2] = 2;
            southMeshTriangles[3] = 0;
            southMeshTriangles[4] = 2;
            southMeshTriangles[5] = 3;

            southMeshTriangles[6] = 4 + 0;
            southMeshTriangles[7] = 4 + 1;
            southMeshTriangles[8] = 4 + 2;
            southMeshTriangles[9] = 4 + 2;
            southMeshTriangles[10] = 4 + 3;
            southMeshTriangles[11] = 4 + 0;

            southMeshTriangles[12] = 8 + 0;
            southMeshTriangles[13] = 8 + 1;
            southMeshTriangles[14] = 8 + 2;
            southMeshTriangles[15] = 8 + 2;
            southMeshTriangles[16] = 8 + 3;
            southMeshTriangles[17] = 8 + 0;

            southHealthDisplayMesh = new Mesh();
            southHealthDisplayMesh.vertices = southMeshVerts;
            southHealthDisplayMesh.triangles = southMeshTriangles;
            southHealthDisplayMesh.uv = southMeshUVs;
            southMeshFilter.sharedMesh = southHealthDisplayMesh;

            if (GameCoordinator.instance != null)
            {
                // Both renderers take the same team material from GameCoordinator, selected by
                // slot 0 for the south kingdom and slot 1 otherwise.
                southMeshRenderer.sharedMaterial = teamMinimapMaterials[GameCoordinator.instance.teamMaterialIndex[southKingdom ? 0 : 1]];
            }
            else
            {
                southMeshRenderer.sharedMaterial = teamMinimapMaterials[0];
            }

            if (southKingdom)
            {

                // North quads hang down from the top edge instead of growing up from the corner.
                // The castle bar spans z from (d/2)(1 - f) to d/2, e.g. 9.45 to 10.5 for d = 21
                // and f = 0.1, and its u range uses the opposite half of the texture from the
                // south castle bar.
                northMeshVerts[0] = castleAndTowerLowerLefts[0] + new Vector3(dotScales[0], 0, dotScales[0] / 2);
                northMeshVerts[1] = castleAndTowerLowerLefts[0] + new Vector3(dotScales[0], 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                northMeshVerts[2] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                northMeshVerts[3] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, dotScales[0] / 2);
                northMeshUVs[0] = new Vector2(0, 0);
                northMeshUVs[1] = new Vector2(healthFractions[0] / 2, 0);
                northMeshUVs[2] = new Vector2(healthFractions[0] / 2, 1);
                northMeshUVs[3] = new Vector2(0, 1);
            }
            else
            {

                northMeshVerts[0] = castleAndTowerLowerLefts[0] + new Vector3(dotScales[0], 0, dotScales[0] / 2);
                northMeshVerts[1] = castleAndTowerLowerLefts[0] + new Vector3(dotScales[0], 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                northMeshVerts[2] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                northMeshVerts[3] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, dotScales[0] / 2);
                northMeshUVs[0] = new Vector2(0.5f, 0);
                northMeshUVs[1] = new Vector2(0.5f + healthFractions[0] / 2, 0);
                northMeshUVs[2] = new Vector2(0.5f + healthFractions[0] / 2, 1);
                northMeshUVs[3] = new Vector2(0.5f, 1);
            }

            // Tower bars span z from d(1 - f) to d; with d = 9 and f = 0.2, that is 7.2 to 9.
            northMeshVerts[4] = castleAndTowerLowerLefts[1] + new Vector3(dotScales[1], 0, dotScales[1]);
            northMeshVerts[5] = castleAndTowerLowerLefts[1] + new Vector3(dotScales[1], 0, dotScales[1] * (1 - healthFractions[1]));
            northMeshVerts[6] = castleAndTowerLowerLefts[1] + new Vector3(0, 0, dotScales[1] * (1 - healthFractions[1]));
            northMeshVerts[7] = castleAndTowerLowerLefts[1] + new Vector3(0, 0, dotScales[1]);
            northMeshUVs[4] = new Vector2(0, 0);
            northMeshUVs[5] = new Vector2(healthFractions[1], 0);
            northMeshUVs[6] = new Vector2(healthFractions[1], 1);
            northMeshUVs[7] = new Vector2(0, 1);

            northMeshVerts[8] = castleAndTowerLowerLefts[2] + new Vector3(dotScales[2], 0, dotScales[2]);
            northMeshVerts[9] = castleAndTowerLowerLefts[2] + new Vector3(dotScales[2], 0, dotScales[2] * (1 - healthFractions[2]));
            northMeshVerts[10] = castleAndTowerLowerLefts[2] + new Vector3(0, 0, dotScales[2] * (1 - healthFractions[2]));
            northMeshVerts[11] = castleAndTowerLowerLefts[2] + new Vector3(0, 0, dotScales[2]);
            northMeshUVs[8] = new Vector2(0, 0);
            northMeshUVs[9] = new Vector2(healthFractions[2], 0);
            northMeshUVs[10] = new Vector2(healthFractions[2], 1);
            northMeshUVs[11] = new Vector2(0, 1);

            northMeshTriangles[0] = 0;
            northMeshTriangles[1] = 1;
            northMeshTriangles[2] = 2;
            northMeshTriangles[3] = 0;
            northMeshTriangles[4] = 2;
            northMeshTriangles[5] = 3;

            northMeshTriangles[6] = 4 + 0;
            northMeshTriangles[7] = 4 + 1;
            northMeshTriangles[8] = 4 + 2;
            northMeshTriangles[9] = 4 + 2;
            northMeshTriangles[10] = 4 + 3;
            northMeshTriangles[11] = 4 + 0;

            northMeshTriangles[12] = 8 + 0;
            northMeshTriangles[13] = 8 + 1;
            northMeshTriangles[14] = 8 + 2;
            northMeshTriangles[15] = 8 + 2;
            northMeshTriangles[16] = 8 + 3;
            northMeshTriangles[17] = 8 + 0;
                            
            northHealthDisplayMesh = new Mesh();
            northHealthDisplayMesh.vertices = northMeshVerts;
            northHealthDisplayMesh.triangles = northMeshTriangles;
            northHealthDisplayMesh.uv = northMeshUVs;
            northMeshFilter.sharedMesh = northHealthDisplayMesh;

            if (GameCoordinator.instance != null)
            {
                northMeshRenderer.sharedMaterial = teamMinimapMaterials[GameCoordinator.instance.teamMaterialIndex[southKingdom ? 0 : 1]];
            }
            else
            {
                // Without a coordinator, the north renderer falls back to material 1, while the
                // south renderer uses 0.
                northMeshRenderer.sharedMaterial = teamMinimapMaterials[1];
            }
        }

        void Update()
        {
            // Runs only after InitializeForKingdom has created both meshes and a fraction has
            // changed since the last rebuild.
            if (updateMesh && null != northHealthDisplayMesh && null != southHealthDisplayMesh)
            {
                updateMesh = false;

                // Unity's Mesh.vertices and Mesh.uv getters return copies, so the edited arrays
                // must be assigned back to the mesh for the change to show.
                southMeshVerts = southHealthDisplayMesh.vertices;
                southMeshUVs = southHealthDisplayMesh.uv;
                float dotScale;
                float height;

                dotScale = dotScales[0];
                height = (dotScales[0] / 2) * healthFractions[0];
                // Vertex 0 of each quad is its fixed corner; only the corners that depend on the
                // fraction move.
                southMeshVerts[1] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, height);
                southMeshVerts[2] = castleAndTowerLowerLefts[0] + new Vector3(dotScale, 0, height);
                southMeshVerts[3] = castleAndTowerLowerLefts[0] + new Vector3(dotScale, 0, 0);
                if (southKingdom)
                {
                    southMeshUVs[1] = new Vector2(0.5f + healthFractions[0] / 2, 0);
                    southMeshUVs[2] = new Vector2(0.5f + healthFractions[0] / 2, 1);
                }
                else
                {
                    southMeshUVs[1] = new Vector2(healthFractions[0] / 2, 0);
                    southMeshUVs[2] = new Vector2(healthFractions[0] / 2, 1);
                }

                dotScale = dotScales[1];
                height = dotScales[1] * healthFractions[1];
                southMeshVerts[4] = castleAndTowerLowerLefts[1];
                southMeshVerts[5] = castleAndTowerLowerLefts[1] + new Vector3(0, 0, height);
                southMeshVerts[6] = castleAndTowerLowerLefts[1] + new Vector3(dotScale, 0, height);
                southMeshVerts[7] = castleAndTowerLowerLefts[1] + new Vector3(dotScale, 0, 0);
                southMeshUVs[4] = new Vector2(0, 0);
                southMeshUVs[5] = new Vector2(healthFractions[1], 0);
                southMeshUVs[6] = new Vector2(healthFractions[1], 1);
                southMeshUVs[7] = new Vector2(0, 1);

                dotScale = dotScales[2];
                height = dotScales[2] * healthFractions[2];
                southMeshVerts[8] = castleAndTowerLowerLefts[2];
                southMeshVerts[9] = castleAndTowerLowerLefts[2] + new Vector3(0, 0, height);
                southMeshVerts[10] = castleAndTowerLowerLefts[2] + new Vector3(dotScale, 0, height);
                southMeshVerts[11] = castleAndTowerLowerLefts[2] + new Vector3(dotScale, 0, 0);
                southMeshUVs[8] = new Vector2(0, 0);
                southMeshUVs[9] = new Vector2(healthFractions[2], 0);
                southMeshUVs[10] = new Vector2(healthFractions[2], 1);
                southMeshUVs[11] = new Vector2(0, 1);

                southHealthDisplayMesh.vertices = southMeshVerts;
                southHealthDisplayMesh.uv = southMeshUVs;

                northHealthDisplayMesh.vertices = northMeshVerts;
                northHealthDisplayMesh.uv = northMeshUVs;

                if (southKingdom)
                {
                    // Only north vertices 1, 2, 5, 6, 9 and 10 depend on the fractions; the
                    // top-edge vertices keep the positions set in InitializeForKingdom.
                    northMeshVerts[1] = castleAndTowerLowerLefts[0] + new Vector3(dotScales[0], 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                    northMeshVerts[2] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                    northMeshUVs[1] = new Vector2(healthFractions[0] / 2, 0);
                    northMeshUVs[2] = new Vector2(healthFractions[0] / 2, 1);
                }
                else
                {
                    northMeshVerts[1] = castleAndTowerLowerLefts[0] + new Vector3(dotScales[0], 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                    northMeshVerts[2] = castleAndTowerLowerLefts[0] + new Vector3(0, 0, (dotScales[0] / 2) * (1 - healthFractions[0]));
                    northMeshUVs[1] = new Vector2(0.5f + healthFractions[0] / 2, 0);
                    northMeshUVs[2] = new Vector2(0.5f + healthFractions[0] / 2, 1);
                }

                northMeshVerts[5] = castleAndTowerLowerLefts[1] + new Vector3(dotScales[1], 0, dotScales[1] * (1 - healthFractions[1]));
                northMeshVerts[6] = castleAndTowerLowerLefts[1] + new Vector3(0, 0, dotScales[1] * (1 - healthFractions[1]));
                northMeshUVs[5] = new Vector2(healthFractions[1], 0);
                northMeshUVs[6] = new Vector2(healthFractions[1], 1);

                northMeshVerts[9] = castleAndTowerLowerLefts[2] + new Vector3(dotScales[2], 0, dotScales[2] * (1 - healthFractions[2]));
                northMeshVerts[10] = castleAndTowerLowerLefts[2] + new Vector3(0, 0, dotScales[2] * (1 - healthFractions[2]));
                northMeshUVs[9] = new Vector2(healthFractions[2], 0);
                northMeshUVs[10] = new Vector2(healthFractions[2], 1);

                northHealthDisplayMesh.vertices = northMeshVerts;
                northHealthDisplayMesh.uv = northMeshUVs;
            }
        }

        /// <summary>
        /// minimapIndex selects the structure: 0 for the castle, 1 and 2 for the towers. An index
        /// outside 0 to 2 throws. Setting the same value again leaves the flag alone, so it causes
        /// no rebuild.
        /// </summary>
        public void SetHealthFraction(int minimapIndex, float lifeFraction)
        {
            if (healthFractions[minimapIndex] != lifeFraction)
            {
                healthFractions[minimapIndex] = lifeFraction;
                updateMesh = true;
            }
        }
    }
}
