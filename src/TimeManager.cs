using UnityEngine;

/// <summary>The game's time scale.</summary>
public class TimeManager : ComponentSingleton<TimeManager>
{
    public void ForceTimeScale(float scale)
    {
        Time.timeScale = scale;
    }
}
