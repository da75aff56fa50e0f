namespace ProjectX
{
    /// <summary>
    /// The graphics quality levels, in the order of the quality settings, so a quality index
    /// compares with (int)SettingsLevel.
    /// </summary>
    public enum SettingsLevel
    {
        Low,
        Medium,
        High,
        Advanced,
    }
}
