using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The assets the island and its players are generated from.
/// </summary>
[Serializable]
public class Generator
{
    public List<GameObject> levels;
    public List<GameObject> testLevels;
    public List<GameObject> wands;
    public List<GameObject> hairStyles;
    public List<Material> hairColors;
    public List<Texture> playerTextures;
}
