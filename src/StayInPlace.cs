/*
 * Pins this object to its parent's origin every frame, editor included.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StayInPlace : MonoBehaviour
{
    private void Update()
    {
        transform.localPosition = new Vector3(0, 0, 0);
    }
}
