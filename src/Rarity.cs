/// <summary>
/// Five rarity levels, Common through Extraordinary, numbered 0 to 4.
/// </summary>
public enum Rarity
{
    Common,
    Normal,
    Unique,
    Super,
    Extraordinary
}
