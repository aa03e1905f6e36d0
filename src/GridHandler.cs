/*
 * Clears and refills the node list centred on this object; the static initializing flag is true
 * from the first row until the last one is added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays the building grid over the generated island, one row a frame.
/// </summary>
public class GridHandler : MonoBehaviour
{
    public static bool initializing = false;

    public int gridSize = 60;
    public float nodeSpacing = 20;

    private List<GridNode> grid = new List<GridNode>();

    public IEnumerator InitializeGrid()
    {
        initializing = true;
        grid.Clear();

        // With gridSize 60 and spacing 20 the grid spans 1200, so the first node sits 600 back on
        // both x and z from this object.
        Vector3 origin = transform.position - new Vector3(gridSize * nodeSpacing / 2, 0, gridSize * nodeSpacing / 2);

        for (int z = 0; z < gridSize; z++)
        {
            for (int x = 0; x < gridSize; x++)
            {
                // Each node's index is its list position, so node (x, z) gets z * gridSize + x;
                // with a size of 60, node (2, 1) is index 62.
                grid.Add(new GridNode(grid.Count, origin + new Vector3(x * nodeSpacing, 0, z * nodeSpacing)));
            }
            yield return null;
        }

        initializing = false;
    }
}
