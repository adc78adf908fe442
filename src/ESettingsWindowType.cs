using System;

/// <summary>
/// Determines the Type of content that will be shown in the settings window
/// </summary>

public enum ESettingsWindowType
{
    /// <summary>
    /// Numbering starts at 1, so a default zero value matches no settings window.
    /// </summary>
    AudioSettings = 1,
    VideoSettings = 2,
    ControlsSettings = 3,
    GraphicsSettings = 4,
    GameplaySettings = 5
}
