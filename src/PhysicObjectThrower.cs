/// <summary>Throws physics objects; only held by the character here.</summary>
public class PhysicObjectThrower : BaseComponent
{
}
