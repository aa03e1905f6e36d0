/// <summary>
/// Scatter is another name for Single: one wand kind that fires fifteen wobbling spells.
/// </summary>
public enum WandType
{
    Single,
    Orb,
    Burst,
    Beam,
    Scatter = Single
}
