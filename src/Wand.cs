/*
 * Serializable stat and appearance record for one wand, edited in the inspector and held by
 * WandScript. WandScript.OnValidate derives iconColor, baseDamage, maxDamage, spellNum and every
 * speed field from rarity and type, and SetAuras fills the aura transforms. aura2Color and
 * aura3Color carry VariableToggle tied to auraCount with 2 and 3.
 */
using System;
using UnityEngine;

[Serializable]
public class Wand
{
    [ReadOnly]
    public Color iconColor;
    public WandType type;
    public WandSubType subType;
    public Rarity rarity;
    [HideInInspector]
    public int range;
    [HideInInspector]
    public int spellNum;
    [HideInInspector]
    public Color spellColor;
    public Color aura1Color;
    [VariableToggle("auraCount", 2)]
    public Color aura2Color;
    [VariableToggle("auraCount", 3)]
    public Color aura3Color;
    [HideInInspector]
    public Transform aura1;
    [HideInInspector]
    public Transform aura2;
    [HideInInspector]
    public Transform aura3;
    [HideInInspector]
    public float castCost;
    [HideInInspector]
    public float chargeCost;
    [HideInInspector]
    public float chargeRate;
    [HideInInspector]
    public float baseDamage;
    [HideInInspector]
    public float maxDamage;
    [HideInInspector]
    public float baseSpeed;
    [HideInInspector]
    public float maxSpeed;
    [HideInInspector]
    public float minSpeed;
    /// <summary>
    /// WandScript.OnValidate clamps this value between baseDamage and maxDamage each time it runs.
    /// </summary>
    [ReadOnly]
    public float damage;
    /// <summary>
    /// WandScript.SetSpellSpeed sets this value equal to baseSpeed.
    /// </summary>
    [ReadOnly]
    public float spellSpeed;
}
