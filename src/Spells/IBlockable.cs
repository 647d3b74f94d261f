namespace Spells
{
    /// <summary>
    /// Called when a phantom shield blocks the object.
    /// </summary>
    public interface IBlockable
    {
        void OnBlocked();
    }
}
