/// <summary>
/// A projectile subtype that adds no members and behaves exactly like its base.
/// </summary>
public class BurstProjectile : Projectile
{
}
