/*
 * A coroutine that shows the marker image for showTime seconds and then hides it; it must be
 * started with StartCoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HitMarker : MonoBehaviour
{
    public Image marker;
    public float showTime = 0.25f;

    public IEnumerator Activate()
    {
        marker.enabled = true;
        yield return new WaitForSeconds(showTime);
        marker.enabled = false;
    }
}
