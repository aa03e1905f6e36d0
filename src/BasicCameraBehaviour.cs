/*
 * Keeps the camera facing the last target it was given, turning late each frame.
 */
using UnityEngine;

public class BasicCameraBehaviour : MonoBehaviour
{
    private Transform target;

    public void ChangeCameraTarget(Transform newTarget)
    {
        target = newTarget;
    }

    void LateUpdate()
    {
        if (target)
        {
            transform.LookAt(target);
        }
    }
}
