namespace VFX
{
    /// <summary>
    /// Which peers run a NetworkedEffect's start and stop.
    /// </summary>
    public enum EffectTargets
    {
        All,
        StateAuthority,
        InputAuthority,
        Proxies
    }
}
