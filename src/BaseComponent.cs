using UnityEngine;

/// <summary>
/// Base of the game's components: runs OnCreate when the engine wakes it, decides whether it may run in
/// the current execution mode, and keeps the snapshot that a pooled component is reset to.
/// </summary>
public class BaseComponent : MonoBehaviour
{
    public interface IResetComponent<T>
    {
        void Save(T component);
        void Reset(T component);
    }

    public static bool ApplicationClosing { get; private set; }

    private IResetComponent<BaseComponent> savedState;

    public bool CanExecute
    {
        get
        {
            Execution.Mode mode;
            if (!OverrideExecutionMode(out mode))
                mode = Execution.Mode.Play;
            return (mode & Execution.Current) != 0;
        }
    }

    public Tags Tags
    {
        get { return gameObject.GetTags(); }
    }

    protected virtual bool OverrideExecutionMode(out Execution.Mode mode)
    {
        mode = Execution.Mode.Play;
        return false;
    }

    protected virtual void Awake()
    {
        OnCreate();
    }

    protected virtual void Start()
    {
        savedState = Save();
    }

    /// <summary>One-time set-up hook, run from Awake.</summary>
    protected virtual void OnCreate()
    {
    }

    private void OnApplicationQuit()
    {
        ApplicationClosing = true;
    }

    public virtual IResetComponent<BaseComponent> Save()
    {
        return null;
    }

    /// <summary>Restores the snapshot taken by Save when the component started.</summary>
    protected void Reset<TReset, TComponent>(TComponent component)
        where TReset : IResetComponent<TComponent>, new()
    {
        var reset = savedState is TReset ? (TReset)savedState : new TReset();
        reset.Reset(component);
    }

    public virtual void SetActive(bool active)
    {
        enabled = active;
    }
}
