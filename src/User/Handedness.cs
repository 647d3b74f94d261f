namespace User
{
    /// <summary>
    /// The names match the rig's "LeftController" and "RightController".
    /// </summary>
    public enum Handedness
    {
        Left,
        Right
    }
}
