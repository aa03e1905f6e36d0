/*
 * Each frame shifts _WaveAndDistance x up and y down by one random drift scaled by w; at w = 1 and
 * 60 fps, that is at most about 0.0017 per frame.
 */
using UnityEngine;

public class AxeyWorksMobileDistortion : MonoBehaviour
{
	private Material material;

	private void Start()
	{
		material = GetComponent<Renderer>().material;
	}

	private void Update()
	{
		Vector4 waveAndDistance = material.GetVector("_WaveAndDistance");
		float drift = Time.deltaTime * 0.1f * waveAndDistance.w * Random.value;
		waveAndDistance.x += drift;
		waveAndDistance.y -= drift;
		material.SetVector("_WaveAndDistance", waveAndDistance);
	}
}
