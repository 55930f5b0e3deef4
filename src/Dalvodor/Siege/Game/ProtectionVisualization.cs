using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Protection view: the circle follows the card's current radius, which grows and shrinks
    /// between its minimum and maximum while the card runs.
    /// </summary>
    public class ProtectionVisualization : RadiusSpellVisualization
    {
        /// <summary>
        /// Set by the factory; null when the spell is not a ProtectionCard, and the circle then
        /// keeps its starting size.
        /// </summary>
        public ProtectionCard protectionCard { get; set; }

        public void Update()
        {
            if (fieldEffect != null && protectionCard != null)
            {
                // currentRadius is in thousandths of a unit, like spellRadius.
                fieldEffect.transform.localScale = Vector3.one * (protectionCard.currentRadius / 1000f);
            }
        }
    }
}
