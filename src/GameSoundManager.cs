/// <summary>The game's sound: the alert music's intensity.</summary>
public class GameSoundManager : ComponentSingleton<GameSoundManager>
{
    public float AlertIntensity { get; private set; }

    public void UpdateAlert(float intensity)
    {
        AlertIntensity = intensity;
    }
}
