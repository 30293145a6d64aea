using UnityEngine;

/// <summary>
/// The single instance of T: the one in the scene, or one made on first use.
/// </summary>
public class ComponentSingleton<T> : BaseComponent where T : ComponentSingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
                instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
            return instance;
        }
    }

    public static bool HasInstance()
    {
        return instance || FindObjectOfType<T>();
    }

    protected override void Awake()
    {
        if (!instance)
            instance = (T)this;
        base.Awake();
    }

    protected void DontDestroyOnLoad()
    {
        DontDestroyOnLoad(gameObject);
    }
}
