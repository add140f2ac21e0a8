/*
 * Lets an inventory icon be pressed in its UI slot, dragged across the canvas and dropped on a 3D
 * scene object to use it. OnPointerDown only records the press; Update starts the drag once the
 * cursor has moved far enough, moves the icon under the root canvas and keeps it at the cursor.
 * OnPointerUp ends the drag, and EndDragInternal raycasts into the world through
 * TryApplyToWorldObject. On a match the icon and its slot are destroyed and the item is removed
 * from PlayerInventory; otherwise the saved parent, sibling index and position put the icon back.
 * The isPointerDown and isDragging flags carry state between the pointer callbacks and Update.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Awake reads this Image and forces raycastTarget on, which the pointer handlers need in order to
/// receive events at all.
/// </summary>
[RequireComponent(typeof(Image))]
/// <summary>
/// Управляет перетаскиваемым инвентарным объектом.
/// Рейкаст при отпускании мыши определяет, был ли объект перетащен на игровой предмет
/// (тег «InteractionObject») — тогда он применяется. Иначе возвращается в тот же слот.
/// </summary>
public class DraggableInventoryItem : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler
{
    [Header("Settings")]
    [SerializeField] private float dragStartThreshold = 5f;

    private Canvas rootCanvas;
    private GraphicRaycaster graphicRaycaster;
    private CanvasGroup canvasGroup;
    private RectTransform rectTransform;
    private Image itemImage;
    private string itemName;
    private Camera mainCamera;
    private PlayerInventory playerInventory;

    /// <summary>
    /// The slot object that owns the icon, captured in Awake before any drag moves the icon
    /// elsewhere.
    /// </summary>
    private Transform prefabRoot; // родительский объект префаба слота
    private bool isDragging;
    private bool isPointerDown;
    private Vector2 pointerDownPosition;
    private Vector2 originalAnchoredPosition;
    private Transform originalParent;
    private int originalSiblingIndex;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        itemImage = GetComponent<Image>();

        // A CanvasGroup is added if absent, because dragging switches its blocksRaycasts.
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();

        // The topmost canvas is used so the dragged icon can be placed above every nested canvas.
        rootCanvas = GetComponentInParent<Canvas>()?.rootCanvas;
        if (rootCanvas == null)
            Debug.LogError("[DD] Canvas не найден!", this);

        if (rootCanvas != null)
        {
            graphicRaycaster = rootCanvas.GetComponent<GraphicRaycaster>();
            if (graphicRaycaster == null)
                Debug.LogError("[DD] GraphicRaycaster не найден на Canvas!", this);
        }

        prefabRoot = transform.parent; // родитель слота, если есть
        // The slot's name becomes the item identity; it is compared with the target's tag and
        // passed to RemoveItem, so a slot named "Key" needs a target tagged "Key".
        itemName = prefabRoot != null ? prefabRoot.name : gameObject.name;

        Debug.Log($"[DD] Awake — предмет '{itemName}' (prefabRoot='{prefabRoot?.name}', self='{gameObject.name}')");

        itemImage.raycastTarget = true;
        mainCamera = Camera.main;
        playerInventory = FindFirstObjectByType<PlayerInventory>();
    }

    // ────────────────────────────── Input handling ──────────────────────────────

    public void OnPointerDown(PointerEventData eventData)
    {
        // Other buttons are ignored. Without a canvas or raycaster the press is never recorded, so
        // no drag can start.
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        if (rootCanvas == null || graphicRaycaster == null)
            return;

        isPointerDown = true;
        pointerDownPosition = eventData.position;
        isDragging = false;

        Debug.Log($"[DD] OnPointerDown — pos={eventData.position}, item='{itemName}'");
    }

    // ────────────────────────────────── Update ──────────────────────────────────

    private void Update()
    {
        if (!isPointerDown)
            return;

        var mousePos = Input.mousePosition;

        if (!isDragging)
        {
            // Below the threshold the press still counts as a click and the icon does not move.
            if (Vector2.Distance(pointerDownPosition, mousePos) < dragStartThreshold)
                return;

            BeginDragInternal();
            isDragging = true;
        }

        // Следим за мышкой — анкорим в Canvas.
        Vector2 localPos;
        // On a Screen Space Overlay canvas worldCamera is null, which this conversion accepts for
        // screen coordinates.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rootCanvas.transform as RectTransform,
            mousePos,
            rootCanvas.worldCamera,
            out localPos);
        rectTransform.anchoredPosition = localPos;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release with no recorded press, such as a right click, is ignored.
        if (!isPointerDown)
            return;

        isPointerDown = false;

        Debug.Log($"[DD] OnPointerUp — pos={eventData.position}, wasDragging={isDragging}, item='{itemName}'");

        // A click that never became a drag left the icon in place, so nothing needs restoring.
        if (!isDragging)
            return;

        isDragging = false;
        EndDragInternal(eventData);
    }

    // ──────────────────────────────── Drag logic ────────────────────────────────

    private void BeginDragInternal()
    {
        // These three values must be saved before reparenting; both EndDragInternal and OnDisable
        // use them to restore the slot.
        originalAnchoredPosition = rectTransform.anchoredPosition;
        originalParent = transform.parent;
        originalSiblingIndex = transform.GetSiblingIndex();

        // Passing false keeps local values rather than world position; Update overwrites the
        // position on the same frame anyway.
        transform.SetParent(rootCanvas.transform, false);
        // Last sibling draws on top of the other canvas children.
        transform.SetAsLastSibling();
        // The icon stops catching UI raycasts while it follows the cursor.
        canvasGroup.blocksRaycasts = false;

        Debug.Log($"[DD] BeginDrag — item='{itemName}', originalParent='{originalParent?.name}'");
    }

    private void EndDragInternal(PointerEventData eventData)
    {
        // Raycasts are re-enabled first, so the icon responds again whether it is applied or
        // returned.
        canvasGroup.blocksRaycasts = true;

        Debug.Log($"[DD] EndDrag — item='{itemName}', screenPos={eventData.position}");

        bool applied = TryApplyToWorldObject(eventData.position);

        Debug.Log($"[DD] TryApplyToWorldObject result = {applied}");

        if (applied)
            return;

        // Возвращаем на место
        Debug.Log($"[DD] Возврат '{itemName}' на место: parent='{originalParent?.name}', pos={originalAnchoredPosition}");
        // The parent is restored before the sibling index and position, because both are relative
        // to the parent.
        transform.SetParent(originalParent, false);
        transform.SetSiblingIndex(originalSiblingIndex);
        rectTransform.anchoredPosition = originalAnchoredPosition;
    }

    /// <summary>
    /// Raycast от позиции экрана в 3D-мир.
    /// Если найден игровой предмет (тег «InteractionObject»), он принимает предмет
    /// и имя перетаскиваемого объекта совпадает с тегом его дочернего объекта
    /// «IDObjectCollider» — коллайдер этого дочернего объекта включается.
    /// Возвращает true, если применён.
    /// </summary>
    private bool TryApplyToWorldObject(Vector2 screenPosition)
    {
        Debug.Log($"[DD] TryApply — screenPos={screenPosition}");

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
            if (mainCamera == null) return false;
        }

        Ray ray = mainCamera.ScreenPointToRay(screenPosition);
        // Hits come back unsorted, so they are sorted by distance and the nearest interaction
        // object is used. The ray reaches 100 units, hits all layers and includes triggers.
        var hits = Physics.RaycastAll(
            ray,
            100f,
            Physics.AllLayers,
            QueryTriggerInteraction.Collide);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        Debug.Log($"[DD] Physics.RaycastAll — всего попаданий: {hits.Length}");

        if (hits.Length == 0)
        {
            Debug.Log($"[DD] MISS — ничего не найдено в 3D-мире");
            return false;
        }

        // Ищем InteractionObject (тег «InteractionObject») на хите или родителе.
        GameObject interactionObject = null;
        // Hits are already nearest first, so the nearest collider that belongs to an interaction
        // object is chosen.
        foreach (var hit in hits)
        {
            Debug.Log($"[DD]   hit: '{hit.collider.gameObject.name}' tag='{hit.collider.tag}' dist={hit.distance}");
            var obj = FindInteractionObjectInHierarchy(hit.collider.transform);
            if (obj != null)
            {
                interactionObject = obj;
                Debug.Log($"[DD]   >>> InteractionObject FOUND: '{obj.name}'");
                break;
            }
        }

        if (interactionObject == null)
        {
            Debug.Log($"[DD] InteractionObject NOT FOUND ни в одном из {hits.Length} попаданий");
            // Only the nearest hit's ancestry is logged, to show which tags it carried.
            if (hits.Length > 0)
                LogHierarchy(hits[0].collider.transform);
            return false;
        }

        var questInteraction = interactionObject.GetComponent<QuestInteraction>();
        if (questInteraction == null)
        {
            Debug.LogWarning($"[DD] QuestInteraction NOT FOUND on '{interactionObject.name}'");
            return false;
        }

        // The interaction object can refuse the drop; false sends the icon back to its slot.
        if (!questInteraction.CanAcceptInventoryItem)
        {
            Debug.Log($"[DD] DROP BLOCKED: player is not in apply zone or item is already applied for '{interactionObject.name}'");
            return false;
        }

        // Find with a plain name only searches direct children of the interaction object.
        var idObjectColliderTransform = interactionObject.transform.Find("IDObjectCollider");
        if (idObjectColliderTransform == null)
        {
            Debug.LogWarning($"[DD] IDObjectCollider NOT FOUND в '{interactionObject.name}'");
            return false;
        }

        string requiredTag = idObjectColliderTransform.tag;
        Debug.Log($"[DD] Сравнение: itemName='{itemName}' vs IDObjectCollider.tag='{requiredTag}'");

        // The comparison ignores case, so "key" matches "Key". On a mismatch the target shows
        // feedback and the icon returns.
        if (!string.Equals(itemName, requiredTag, System.StringComparison.OrdinalIgnoreCase))
        {
            questInteraction.ShowWrongItemFeedback();
            Debug.Log($"[DD] НЕ СОВПАДАЕТ — '{itemName}' != '{requiredTag}'");
            return false;
        }

        // Without a Collider nothing is enabled and no tooltip refresh happens, yet the item is
        // still consumed below.
        var col = idObjectColliderTransform.GetComponent<Collider>();
        if (col != null)
        {
            col.enabled = true;
            Debug.Log($"[DD] УСПЕХ! Коллайдер '{requiredTag}' включён на '{interactionObject.name}'");

            // Оповещаем QuestInteraction, чтобы обновить подсказку.
            if (questInteraction != null)
            {
                questInteraction.RefreshTooltip();
                Debug.Log($"[DD] RefreshTooltip вызван на '{interactionObject.name}'.");
            }
        }

        // Удаляем применённый предмет: ImageItem (this.gameObject) и prefabRoot.
        Debug.Log($"[DD] Удаление предмета '{itemName}'... prefabRoot={(prefabRoot != null ? prefabRoot.name : "NULL")}");
        // Destroy takes effect at the end of the frame, so gameObject.name is still readable on
        // the next line.
        Destroy(gameObject);
        Debug.Log($"[DD] ImageItem '{gameObject.name}' уничтожен.");

        if (prefabRoot != null)
        {
            // The icon was moved under the canvas when the drag began, so it is no longer a child
            // of the slot and both must be destroyed separately.
            Destroy(prefabRoot.gameObject);
            Debug.Log($"[DD] prefabRoot '{prefabRoot.name}' уничтожен.");
        }

        // Убираем предмет из инвентаря (по itemName).
        if (playerInventory == null)
            playerInventory = FindFirstObjectByType<PlayerInventory>();
        if (playerInventory != null)
        {
            // Removal is keyed by the same slot name that matched the tag.
            playerInventory.RemoveItem(itemName);
            Debug.Log($"[DD] RemoveItem('{itemName}') вызван на PlayerInventory.");
        }

        // True tells EndDragInternal to skip the restore.
        return true;
    }

    private void LogHierarchy(Transform t)
    {
        string path = "";
        var cur = t;
        int depth = 0;
        while (cur != null && depth < 6)
        {
            // Each ancestor is put in front of the text so far, so the output reads from outer
            // ancestor down to the hit; at most six levels are shown.
            path = $"  [{depth}] name='{cur.name}' tag='{cur.tag}'" + (depth > 0 ? "" : " <-- HIT") + "\n" + path;
            cur = cur.parent;
            depth++;
        }
        Debug.Log($"[DD] Иерархия:\n{path}");
    }

    /// <summary>
    /// Ищет объект с тегом «InteractionObject» в иерархии transform:
    /// сначала на самом объекте, затем у родителей (до 5 уровней).
    /// </summary>
    private GameObject FindInteractionObjectInHierarchy(Transform t)
    {
        int level = 0;
        // At most five transforms are checked: the hit collider itself and four ancestors. A tag
        // found higher up is missed and null is returned.
        while (t != null && level < 5)
        {
            if (t.CompareTag("InteractionObject"))
                return t.gameObject;
            t = t.parent;
            level++;
        }
        return null;
    }

    // ──────────────────────────────────────────────────────────────────────────

    private void OnDisable()
    {
        // The press is dropped, since its release may never arrive. Being disabled mid-drag puts
        // the icon back in its slot. Otherwise it would stay under the canvas root with raycasts off.
        isPointerDown = false;
        if (isDragging)
        {
            isDragging = false;
            canvasGroup.blocksRaycasts = true;
            transform.SetParent(originalParent, false);
            transform.SetSiblingIndex(originalSiblingIndex);
            rectTransform.anchoredPosition = originalAnchoredPosition;
        }
    }
}
