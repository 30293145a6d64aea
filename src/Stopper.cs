/// <summary>Holds others back while its character aims; breaking it tells the character.</summary>
public class Stopper : BaseComponent
{
    public void Break()
    {
        if (!enabled)
            return;
        SetActive(false);
        SendMessage("OnStopperBreak");
    }
}
