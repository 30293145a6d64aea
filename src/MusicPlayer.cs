/// <summary>The level's music.</summary>
public class MusicPlayer : ComponentSingleton<MusicPlayer>
{
    public bool BossDeath { get; private set; }

    /// <summary>
    /// Only stores the flag; changing it has no other effect here.
    /// </summary>
    public void SetBossDeath(bool bossDeath)
    {
        BossDeath = bossDeath;
    }
}
