using UnityEngine;

/// <summary>
/// Scenery whose colour a player drains into building energy. gScale runs from 0 (full colour)
/// to 1 (grey).
/// </summary>
public class MaterialDrainValue : MonoBehaviour
{
    [ReadOnly] public float gScale = 0;
    public float energyValue = 100;

    private static int currentMaterialIndex = 0;

    private int materialIndex;
    private Material material;
    private Color startColor;
    private float drainedScale = 0;

    void Awake()
    {
        // Each drainable object greys its own material, numbered in the order the island made them.
        Renderer rend = GetComponent<Renderer>();
        materialIndex = currentMaterialIndex++;
        material = new Material(rend.material);
        material.name = "Drain Material " + materialIndex;
        rend.material = material;
        startColor = material.color;
        material.color = Color.Lerp(startColor, Grey(), gScale);
    }

    public static void ResetCurrentMaterialIndex()
    {
        currentMaterialIndex = 0;
    }

    /// <summary>
    /// Greys the material a little more each frame, faster the longer the player drains; false once
    /// it is grey.
    /// </summary>
    public bool DrainColor(PlayerBase player)
    {
        player.drainSpeed += Time.deltaTime;
        gScale = Mathf.Clamp01(gScale + player.drainSpeed * Time.deltaTime);
        material.color = Color.Lerp(startColor, Grey(), gScale);
        return gScale < 1;
    }

    /// <summary>
    /// Gives the player the energy drained since the last call, in this object's colour.
    /// </summary>
    public void GetEnergy(PlayerBase player)
    {
        float amount = (gScale - drainedScale) * energyValue;
        drainedScale = gScale;
        if (amount > 0)
        {
            player.buildEnergies.list.Add(new Energy(startColor, amount));
        }
    }

    private Color Grey()
    {
        float grey = startColor.r * 0.299f + startColor.g * 0.587f + startColor.b * 0.114f;
        return new Color(grey, grey, grey, startColor.a);
    }
}
