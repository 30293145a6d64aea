/// <summary>The mutation a character has taken.</summary>
public class Mutation : BaseComponent
{
    public CharacterMutation Transformation { get; private set; }

    public bool CanUseMutation(CharacterMutation mutation)
    {
        // A null mutation is refused, and once one has been taken every other is refused too.
        return mutation != null && Transformation == null;
    }

    public void Mutate(CharacterMutation mutation)
    {
        // Does no check of its own and overwrites any earlier mutation.
        Transformation = mutation;
    }
}
