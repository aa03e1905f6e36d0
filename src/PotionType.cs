/// <summary>
/// The two potion kinds, Health and Shield, numbered 0 and 1.
/// </summary>
public enum PotionType
{
    Health,
    Shield
}
