using System;

/// <summary>
/// A character's health points. Damage is handed on as Damaged, and at zero as Died, with its
/// Parameters ("DamageType", "Attacker", "Id").
/// </summary>
public class Health : BaseComponent
{
    public float MaxHealth = 100f;

    public float Current { get; private set; }
    public bool Invincible { get; private set; }
    public bool IsDead { get { return Current <= 0f; } }

    public event Action<Parameters> Damaged, Died;

    protected override void OnCreate()
    {
        Current = MaxHealth;
    }

    private void OnSpawned()
    {
        Current = MaxHealth;
        Invincible = false;
    }

    public void SetInvincible(bool invincible)
    {
        Invincible = invincible;
    }

    public void TakeDamage(float amount, Parameters param)
    {
        if (Invincible || IsDead)
            return;
        Current = Math.Max(0f, Current - amount);
        Damaged?.Invoke(param);
        if (IsDead)
            Died?.Invoke(param);
    }

    /// <summary>Kills even an invincible character.</summary>
    public void Kill()
    {
        if (IsDead)
            return;
        Current = 0f;
        Died?.Invoke(new Parameters { { "DamageType", DamageType.None } });
    }
}
