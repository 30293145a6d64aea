/// <summary>The sprite of a character, played by its tk2d animator.</summary>
public class SpriteAnimator : BaseComponent
{
    public tk2dSpriteAnimator Animator
    {
        get { return GetComponent<tk2dSpriteAnimator>() ?? gameObject.AddComponent<tk2dSpriteAnimator>(); }
    }
}
