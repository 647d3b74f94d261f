/*
 * Three spell modifiers; Normal comes first, so it is the enum's default value.
 */
namespace RuneSystem.Drawing
{
    public enum SpellModifier
    {
        Normal,
        Strong,
        Defensive
    }
}
