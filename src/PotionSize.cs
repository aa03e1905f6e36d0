/// <summary>
/// Potion sizes Mini, Quarter, Half and Full, numbered 0 to 3.
/// </summary>
public enum PotionSize
{
    Mini,
    Quarter,
    Half,
    Full
}
