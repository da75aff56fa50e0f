namespace ProjectX
{
    /// <summary>
    /// The project's physics layers that code compares by number (GameObject.layer). Player is the
    /// layer the code also names "Player" and tests as 13; AlarmContainer is the layer of the alarm
    /// objects that guards hear.
    /// </summary>
    public enum LayerList
    {
        Player = 13,
        AlarmContainer = 20,
    }
}
