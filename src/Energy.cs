using System;
using UnityEngine;

/// <summary>
/// Building energy drained from one object, in that object's colour.
/// </summary>
[Serializable]
public class Energy
{
    public Color color;
    public float amount;

    public Energy(Color color, float amount)
    {
        this.color = color;
        this.amount = amount;
    }
}
