// Receives the damage effects that a Damageable sends (by name) to its DamageEventReceivers.
public interface IDamageReceiver
{
    void OnApplyDamageEffect(Damageable.DamageData dmgData);
}
