/*
 * Fills the prompt's name, stats and background from a wand or potion and records the item as
 * displayObj; Update then hides the prompt on any frame where displayObj is null, so setting
 * displayObj to null is what closes the prompt.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pickup prompt for the item the local player stands by; hidden while there is none.
/// </summary>
public class ItemUI : MonoBehaviour
{
    [HideInInspector] public GameObject displayObj;

    public GameObject prompt;
    public Text itemName;
    public Text itemStats;
    public Image rarityBackground;

    void Update()
    {
        prompt.SetActive(displayObj != null);
    }

    public void AssignUIWand(WandScript wandScript)
    {
        Wand wand = wandScript.wand;
        // The title is built from enum names, so a Common Scatter wand reads "[E] Common Scatter
        // Wand".
        Show(wandScript.gameObject, wand.rarity + " " + wand.type + " Wand", wand.iconColor,
            "Damage " + wand.damage + "  Speed " + wand.spellSpeed + "  Spells " + wand.spellNum + "  " + wand.subType);
    }

    public void AssignUIPotion(PotionScript potionScript)
    {
        Potion potion = potionScript.potion;
        // For a potion with value 25, stack 2 and max 3, the stats read "+25  x2 (max 3)".
        Show(potionScript.gameObject, potion.size + " " + potion.type + " Potion", potion.iconColor,
            "+" + potion.value + "  x" + potionScript.stackNumber + " (max " + potion.maxStackNumber + ")");
    }

    private void Show(GameObject item, string title, Color rarityColor, string stats)
    {
        displayObj = item;
        itemName.text = "[E] " + title;
        itemStats.text = stats;
        rarityBackground.color = rarityColor;
        prompt.SetActive(true);
    }
}
