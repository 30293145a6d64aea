using System;

/// <summary>Broadcasts a character's signals to whoever listens (animation, sound, interface).</summary>
public class CharacterSignalProxy : BaseComponent
{
    public event Action Alerted, Scared, Screamed;

    public void SendAlerted()
    {
        Alerted?.Invoke();
    }

    public void SendScared()
    {
        Scared?.Invoke();
    }

    public void SendScreamed()
    {
        Screamed?.Invoke();
    }
}
