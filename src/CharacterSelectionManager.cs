/*
 * Keeps, for each SelectionType, a list of selectables on the scene's single manager. Registering
 * the same item twice adds it once, and unregistering an unknown kind or item does nothing.
 */
using System.Collections.Generic;

/// <summary>What the player can select, by kind.</summary>
public class CharacterSelectionManager : ComponentSingleton<CharacterSelectionManager>
{
    public readonly Dictionary<SelectionType, List<ISelectable>> Selections = new Dictionary<SelectionType, List<ISelectable>>();

    public void RegisterSelection(SelectionType type, ISelectable selectable)
    {
        // A kind's list is made on its first registration and is kept even after it empties.
        if (!Selections.ContainsKey(type))
            Selections[type] = new List<ISelectable>();
        if (!Selections[type].Contains(selectable))
            Selections[type].Add(selectable);
    }

    public void UnregisterSelection(SelectionType type, ISelectable selectable)
    {
        if (Selections.ContainsKey(type))
            Selections[type].Remove(selectable);
    }
}
