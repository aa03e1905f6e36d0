using UnityEngine;

public class AxeyWorksMobileDistortion : MonoBehaviour
{
	private Material Material;

	private void Start()
	{
		Material = base.GetComponent<Renderer>().material;
	}

	private void Update()
	{
		Vector4 vector = Material.GetVector("_WaveAndDistance");
		float w = vector.w;
		// Drift scales with the w component and a random factor, e.g. w=2 at 60 fps moves about
		// 0.0033 times the random value per frame.
		float num = Time.deltaTime * 0.1f * w * Random.value;
		vector.x += num;
		vector.y -= num;
		Material.SetVector("_WaveAndDistance", new Vector4(vector.x, vector.y, vector.z, vector.w));
	}
}
