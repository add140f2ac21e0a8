using UnityEngine;
using TMPro;

/// <summary>
/// Bubble display above a collectible item.
/// Always faces the camera (billboard).
/// </summary>
public class CollectibleBubble : MonoBehaviour
{
    [SerializeField]
    private GameObject bubbleRoot;
    [SerializeField]
    private TextMeshProUGUI label;

    private Transform _cameraTransform;

    private void Awake()
    {
        if (bubbleRoot == null)
            bubbleRoot = gameObject;
        bubbleRoot.SetActive(false);
    }

    private void Start()
    {
        _cameraTransform = Camera.main?.transform;
    }

    /// <summary>
    /// Billboard rotation - always face the camera.
    /// Called after Update, before rendering.
    /// </summary>
    private void LateUpdate()
    {
        if (_cameraTransform == null)
        {
            // Camera.main may be missing at Start, so retry every frame and skip rotating on the
            // frame it is found.
            _cameraTransform = Camera.main?.transform;
            return;
        }
        
        if (!bubbleRoot.activeSelf) return;
        
        // Aim one unit along the camera's forward axis, so the label copies the camera's
        // orientation and stays parallel to the screen instead of turning toward the camera
        // position.
        Vector3 targetPos = transform.position + _cameraTransform.rotation * Vector3.forward;
        transform.LookAt(targetPos, _cameraTransform.rotation * Vector3.up);
    }

    public void Show()
    {
        bubbleRoot.SetActive(true);
    }

    public void Hide()
    {
        bubbleRoot.SetActive(false);
    }
}
