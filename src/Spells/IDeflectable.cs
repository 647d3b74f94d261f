namespace Spells
{
    /// <summary>
    /// Called every tick the object is inside a gravity field.
    /// </summary>
    public interface IDeflectable
    {
        void OnDeflection();
    }
}
