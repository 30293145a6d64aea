/// <summary>The game's state: whether a cutscene runs.</summary>
public class GameManager : ComponentSingleton<GameManager>
{
    public bool PlayingCutscene { get; set; }

    public static bool InCutscene()
    {
        return Instance.PlayingCutscene;
    }
}
