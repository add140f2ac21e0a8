using UnityEngine;

/// <summary>
/// The TV that shows the prank advert once its quest is done.
/// </summary>
public class TVController : MonoBehaviour
{
    [Tooltip("Объект рекламы ЖК, который включается после пакости")]
    [SerializeField] private GameObject prankAdvert;

    public void ActivatePrankTV()
    {
        if (prankAdvert != null)
            prankAdvert.SetActive(true);
        Debug.Log("[TVController] Реклама ЖК включена.");
    }
}
