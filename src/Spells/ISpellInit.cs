namespace Spells
{
    /// <summary>
    /// Places the spell; called before Spawned, once its input authority is set.
    /// </summary>
    public interface ISpellInit
    {
        void Init();
    }
}
