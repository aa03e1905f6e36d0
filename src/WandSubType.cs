/// <summary>
/// Wand sub-types Single, Auto and Charged, numbered 0 to 2.
/// </summary>
public enum WandSubType
{
    Single,
    Auto,
    Charged
}
