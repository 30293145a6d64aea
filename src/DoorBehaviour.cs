/// <summary>A door: opens when used unless locked.</summary>
public class DoorBehaviour : BaseBehaviour
{
    public bool Locked;
    public InteractableState State = InteractableState.Inactive;

    public bool Open()
    {
        if (Locked)
            return false;
        State = InteractableState.Active;
        return true;
    }
}
