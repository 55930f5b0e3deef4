using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Portal view: the portal stands at the spawn point until the card removes it, turned half a
    /// turn for player 1 so it faces the owner's troops like other field effects.
    /// </summary>
    public class PortalVisualization : RadiusSpellVisualization
    {
        public override void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            base.InitializeFieldEffect(cardStats, origin);

            if (cardStats.playerIndex == 1)
            {
                fieldEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
            }
        }
    }
}
