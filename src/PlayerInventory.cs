using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The names of the items the player carries; an item applied to a quest object is removed.
/// </summary>
public class PlayerInventory : MonoBehaviour
{
    [Tooltip("Названия предметов игрока (совпадают с именами слотов)")]
    [SerializeField] private List<string> items = new List<string>();

    public void RemoveItem(string itemName)
    {
        if (items.Remove(itemName))
            Debug.Log($"[PlayerInventory] Предмет '{itemName}' убран из инвентаря.");
        else
            Debug.LogWarning($"[PlayerInventory] Предмета '{itemName}' нет в инвентаре.");
    }
}
