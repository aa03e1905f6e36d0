using System;
using UnityEngine;

/// <summary>
/// One point of the building grid.
/// </summary>
[Serializable]
public class GridNode
{
    public int index;
    public Vector3 position;

    public GridNode(int index, Vector3 position)
    {
        this.index = index;
        this.position = position;
    }
}
