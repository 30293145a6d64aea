/*
 * Raises OnLoadScene, then asks Unity to load the named scene, with IsLoading true across both
 * steps. The finally clears the flag even when a listener or the load throws.
 */
using System;
using UnityEngine.SceneManagement;

/// <summary>Loads scenes, and says when one loads.</summary>
public class SceneLoader : ComponentSingleton<SceneLoader>
{
    public static event Action OnLoadScene;
    public static bool IsLoading { get; private set; }

    public static void LoadScene(string sceneName)
    {
        IsLoading = true;
        try
        {
            OnLoadScene?.Invoke();
            // The load completes on the next frame, so IsLoading is already false before the new
            // scene starts.
            SceneManager.LoadScene(sceneName);
        }
        finally
        {
            IsLoading = false;
        }
    }
}
