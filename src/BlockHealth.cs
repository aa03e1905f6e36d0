using UnityEngine;

/// <summary>
/// A built block on the grid; spells wear it down and it breaks at zero.
/// </summary>
public class BlockHealth : MonoBehaviour
{
    public GridNode gridNode;
    public float health = 100;

    public void SetHealth(float damage)
    {
        health -= damage;
        if (health <= 0)
        {
            health = 0;
            Destroy(gameObject);
        }
    }
}
