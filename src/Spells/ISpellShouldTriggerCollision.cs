namespace Spells
{
    /// <summary>
    /// Marks a spell whose contact with a character spawns hit particles.
    /// </summary>
    public interface ISpellShouldTriggerCollision
    {
    }
}
