namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// On death, the unit deals its own damage (damage index 0) with itself as the target, so a
    /// SplashOnlyDamage chain hits everything around the spot where it died.
    /// </summary>
    public class DamageDeathHandler : DeathHandler
    {
        public DamageDeathHandler() : base()
        {
        }

        public override void HandleDeath(Unit unit)
        {
            base.HandleDeath(unit);

            unit.unitDamage.ApplyDamage(0, unit, unit);
        }
    }
}
