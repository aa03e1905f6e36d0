using UnityEngine;

public class Llama : MonoBehaviour
{
    private float color; //the color/hue of the llama
    private MaterialPropertyBlock propBlock;
    private MeshRenderer rend;
   
    // Use this for initialization
    void Start()
    {
        propBlock = new MaterialPropertyBlock();
        rend = GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!rend) return;
        // Reads existing block first so other per-renderer overrides on material 0 survive.
        rend.GetPropertyBlock(propBlock,0);
        propBlock.SetColor("_Color", Color.HSVToRGB(color, 1, 1));
        rend.SetPropertyBlock(propBlock,0);
        // Hue cycles 0 to 1 in steps of 0.0025, about 400 frames per loop, so speed depends on
        // frame rate.
        if (color < 1f)
        {
            color += 0.0025f;
        }
        else {
            color = 0;
        }

    }

}
