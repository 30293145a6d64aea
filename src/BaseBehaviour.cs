/// <summary>Base of the behaviours a character or a level object runs.</summary>
public class BaseBehaviour : BaseComponent
{
}
