/// <summary>Base of the controllers that animate a character.</summary>
public class CharacterAnimationController : BaseComponent
{
}
