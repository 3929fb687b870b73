/*
 * Runs automatically on game load, syncing to every vertical blank with a frame-rate target of
 * 100.
 */
using UnityEngine;

public class QualitySettingsOnLoad
{
    [RuntimeInitializeOnLoadMethod]
    public static void InitializeQualitySettings()
    {
        Debug.Log("Setting vsync and fps settings");
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 100;
    }
}
