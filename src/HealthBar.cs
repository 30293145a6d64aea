using System.Collections.Generic;

/// <summary>The health bars shown for targets and bosses.</summary>
public class HealthBar : ComponentSingleton<HealthBar>
{
    public readonly List<Health> Shown = new List<Health>();

    public void Register(Health health)
    {
        if (!Shown.Contains(health))
            Shown.Add(health);
    }

    public void Unregister(Health health)
    {
        Shown.Remove(health);
    }
}
