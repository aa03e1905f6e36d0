/*
 * Stores the item held in each slot beside that slot's icon and count text; AssignItem fills the
 * player's active slot, UpdateAmount refreshes every slot holding a given potion, and RemoveItem
 * clears one slot. slotItems is sized from slotIcons in Awake, so activeItemNum must stay below
 * that count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hotbar: five slots showing the local player's items, with a potion stack's count.
/// </summary>
public class ItemDisplays : MonoBehaviour
{
    public static ItemDisplays itemDisplay;

    [HideInInspector] public PlayerBase playerBase;

    public List<Image> slotIcons;
    public List<Text> slotAmounts;

    private ItemScript[] slotItems;

    void Awake()
    {
        itemDisplay = this;
        slotItems = new ItemScript[slotIcons.Count];
    }

    public void AssignItem(GameObject itemPrefab, Material itemMaterial, ItemScript item)
    {
        int slot = playerBase.activeItemNum;
        slotItems[slot] = item;
        slotIcons[slot].enabled = true;
        slotIcons[slot].color = itemMaterial.color;
        PotionScript potion = item as PotionScript;
        // A non-potion casts to null, so its count text is left empty.
        slotAmounts[slot].text = potion ? potion.stackNumber.ToString() : "";
    }

    public void UpdateAmount(PotionScript potion)
    {
        for (int slot = 0; slot < slotItems.Length; slot++)
        {
            // Slots are compared by reference, so a potion held in two slots updates both.
            if (slotItems[slot] == potion)
            {
                slotAmounts[slot].text = potion.stackNumber.ToString();
            }
        }
    }

    public void RemoveItem(int slot)
    {
        slotItems[slot] = null;
        slotIcons[slot].enabled = false;
        slotAmounts[slot].text = "";
    }
}
