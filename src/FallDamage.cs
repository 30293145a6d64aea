/// <summary>The landing speed at or above which a fall kills.</summary>
public class FallDamage : BaseComponent
{
    public float DeathVelocityThreshold = 20f;
}
