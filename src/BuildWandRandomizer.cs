/*
 * Cycles the hue of the wand's emission colour, and of an optional UI image, through the full
 * spectrum. A wand tagged "Builder Wand" cycles while its renderer is enabled. Other objects
 * follow the static isActive flag, which Start clears.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildWandRandomizer : MonoBehaviour
{
	private float h;

	private Color startColor;

	private Color randomColor;

	private Material buildWandMat;

	[VariableToggle("displayImage", false)]
	public Image display;

	[ReadOnly]
	public bool displayImage;

	public static bool isActive;

	private void Start()
	{
		isActive = false;
		buildWandMat = GetComponent<MeshRenderer>().material;
		h = 0f;
	}

	private void Update()
	{
		if ((isActive && gameObject.tag != "Builder Wand") || (GetComponent<MeshRenderer>().enabled && gameObject.tag == "Builder Wand"))
		{
			buildWandMat.SetColor("_EmissionColor", Color.HSVToRGB(h, 1f, 1f));
			if (display)
			{
				display.color = Color.HSVToRGB(h, 1f, 1f);
			}
			if (h >= 1f)
			{
				h = 0f;
			}
			else
			{
				// At 0.0025 per frame, a full hue cycle takes about 400 frames, roughly 6.7 s at
				// 60 fps.
				h += 0.0025f;
			}
		}
	}
}
