/*
 * Serializable data for one potion: its type, size, icon color, value, rarity and stack limit.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

[System.Serializable]
public class Potion
{
    [ReadOnly] public Color iconColor;

    [HideInInspector] public PotionType type;

    public PotionSize size;

    [ReadOnly] public float value;

    [HideInInspector] public Rarity potionRarity;
    [HideInInspector] public int maxStackNumber = 1;
}
