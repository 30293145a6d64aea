/// <summary>A character's rage behaviour; only switched on and off here.</summary>
public class Rage : BaseComponent
{
}
