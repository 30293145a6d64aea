using System.Collections.Generic;

/// <summary>Reports when its character's alert starts and ends, for the alert sound.</summary>
public class AlertReporter : BaseComponent
{
    /// <summary>The reporters whose alert runs now.</summary>
    private static readonly HashSet<AlertReporter> alerted = new HashSet<AlertReporter>();

    public bool IsActive { get; set; } = true;

    public void ReportAlertStart()
    {
        if (IsActive && alerted.Add(this))
            UpdateSound();
    }

    public void ReportAlertEnd()
    {
        if (alerted.Remove(this))
            UpdateSound();
    }

    private void OnDespawned()
    {
        ReportAlertEnd();
    }

    /// <summary>Loud while any living character is alerted.</summary>
    private static void UpdateSound()
    {
        alerted.RemoveWhere(reporter => !reporter);
        GameSoundManager.Instance.UpdateAlert(alerted.Count > 0 ? 1f : 0f);
    }
}
