/// <summary>Reports when its character's alert starts and ends, for the alert sound.</summary>
public class AlertReporter : BaseComponent
{
    /// <summary>Characters whose alert runs now.</summary>
    public static int AlertedCount { get; private set; }

    public bool IsActive { get; set; } = true;
    private bool alerted;

    public void ReportAlertStart()
    {
        if (!IsActive || alerted)
            return;
        alerted = true;
        AlertedCount++;
        ComponentSingleton<GameSoundManager>.Instance.UpdateAlert(1f);
    }

    public void ReportAlertEnd()
    {
        if (!alerted)
            return;
        alerted = false;
        AlertedCount--;
        ComponentSingleton<GameSoundManager>.Instance.UpdateAlert(AlertedCount > 0 ? 1f : 0f);
    }
}
