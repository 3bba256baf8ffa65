/// <summary>
/// When the grenade lands, adds an invisible region at its position using the config's EffectPower,
/// EffectDuration and Special1.
/// </summary>
public class SmokeGrenadeScript : AbstractGrenadeScript
{
    protected override void Effect(SpellLevelConfig config, PlayerClass casterPlayer)
    {
        The.gameLogic.AddInvisibleRegion(transform.position, config.EffectPower, config.EffectDuration, config.Special1);
    }
}
