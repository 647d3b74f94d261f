namespace Spells
{
    /// <summary>
    /// Called before the object is despawned or destroyed.
    /// </summary>
    public interface IBeforeDespawn
    {
        void OnBeforeDespawn();
    }
}
