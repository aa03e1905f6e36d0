/*
 * Editor helper that copies this object's transform into inspector fields and writes edits back to
 * the transform. Incrementor attributes name a step list for each field. OnDrawGizmos copies
 * position, rotation and scale into the fields whenever gizmos are drawn, and OnValidate applies
 * the fields to the transform after an inspector edit.
 */
using UnityEngine;

public class SnapNScale : MonoBehaviour
{
    /// <summary>
    /// Step sizes that the Incrementor attributes refer to by name: unitFloats for position and
    /// scale, rotFloats for rotation in degrees.
    /// </summary>
    [HideInInspector] public float[] unitFloats = new float[] { 0.1f, 0.25f, 0.5f, 1.0f, 2.0f, 5.0f, 10.0f };
    [HideInInspector] public float[] rotFloats = new float[] { 5.0f, 15.0f, 30.0f, 45.0f, 90.0f, 180.0f };

    [Header("Position Snap Values")]
    [Incrementor("unitFloats", "X Position", false)]
    public float xPos;
    [Incrementor("unitFloats", "Y Position", false)]
    public float yPos;
    [Incrementor("unitFloats", "Z Position", false)]
    public float zPos;

    [Header("Rotation Snap Values")]
    [Incrementor("rotFloats", "X Rotation", true)]
    public float xRot;
    [Incrementor("rotFloats", "Y Rotation", true)]
    public float yRot;
    [Incrementor("rotFloats", "Z Rotation", true)]
    public float zRot;

    [Incrementor("unitFloats", "Uniform Scale", false)]
    public float uniformScale = 1.0f;
    [Header("Scale Snap Values")]
    [Incrementor("unitFloats", "X Scale", false)]
    public float xScale = 1.0f;
    [Incrementor("unitFloats", "Y Scale", false)]
    public float yScale = 1.0f;
    [Incrementor("unitFloats", "Z Scale", false)]
    public float zScale = 1.0f;

    [Header("Uniform Scale Values")]
    public bool scaleWholeObject;

    private void OnDrawGizmos()
    {
        xPos = transform.position.x;
        yPos = transform.position.y;
        zPos = transform.position.z;

        xRot = transform.eulerAngles.x;
        yRot = transform.eulerAngles.y;
        zRot = transform.eulerAngles.z;

        xScale = transform.localScale.x;
        yScale = transform.localScale.y;
        zScale = transform.localScale.z;

        // The uniform scale shows the mean of the three axes; for example, a scale of 1, 2, 3
        // reads as 2.
        uniformScale = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3.0f;

    }

    private void OnValidate()
    {
        // Position and rotation are written in world space, while scale is written as local scale.
        transform.position = new Vector3(xPos, yPos, zPos);

        transform.eulerAngles = new Vector3(xRot, yRot, zRot);

        // With scaleWholeObject set, the per-axis scale fields are ignored and all three axes take
        // uniformScale.
        if (scaleWholeObject)
        {
            transform.localScale = new Vector3(uniformScale, uniformScale, uniformScale);
        }
        else
        {
            transform.localScale = new Vector3(xScale, yScale, zScale);
        }
    }
}
