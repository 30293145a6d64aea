using UnityEngine;

/// <summary>Finds and uses the interactables a character meets, such as doors.</summary>
public class Interact : BaseComponent
{
    public bool IsReady()
    {
        return enabled;
    }

    public BaseBehaviour GetInteractableBehaviour(GameObject interactable)
    {
        return interactable.GetComponent<BaseBehaviour>();
    }

    public InteractableState GetInteractableState(GameObject interactable)
    {
        var door = interactable.GetComponent<DoorBehaviour>();
        return door ? door.State : InteractableState.Inactive;
    }

    /// <summary>False when the door does not open.</summary>
    public bool TryInteract(GameObject interactable)
    {
        var door = interactable.GetComponent<DoorBehaviour>();
        return door && door.Open();
    }
}
