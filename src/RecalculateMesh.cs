/*
 * Recomputes the bounds of this object's MeshFilter mesh once, at start.
 */
using UnityEngine;

public class RecalculateMesh : MonoBehaviour
{
    void Start()
    {
        GetComponent<MeshFilter>().mesh.RecalculateBounds();
    }
}
