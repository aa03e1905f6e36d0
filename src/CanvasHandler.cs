using System.Collections.Generic;
using UnityEngine;

public class CanvasHandler : MonoBehaviour
{
    public enum CanvasType
    {
        Gameplay,
        Spectator,
        GameOver
    }

    /// <summary>
    /// One canvas for each CanvasType, in the enum's order.
    /// </summary>
    public List<GameObject> canvases;

    public void SetCanvasAsActive(CanvasType type)
    {
        for (int i = 0; i < canvases.Count; i++)
        {
            canvases[i].SetActive(i == (int)type);
        }
    }
}
