/*
 * Turns a scene object into a hold-to-complete quest. When the player enters this object's
 * trigger, a world-space tooltip appears and the listed renderers glow. While the child
 * IDObjectCollider is enabled, holding E for holdDuration seconds completes the quest. Completion
 * goes through the scene's QuestManager, which calls MarkCompletedInternal back to hide the
 * tooltip, toggle the nodes, trigger the TV and stop sound; with no manager it completes locally.
 * While that collider is disabled the quest counts as locked: it shows lockedPrompt and reports
 * CanAcceptInventoryItem. Start unparents the tooltip, LateUpdate places it every frame and
 * OnDestroy destroys it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class QuestInteraction : MonoBehaviour
{
    [Header("Настройки квеста")]
    [Tooltip("Название квеста (для логов)")]
    [SerializeField] private string questName = "Задание";

    [Tooltip("Время удержания E (в секундах) для завершения квеста")]
    [SerializeField] private float holdDuration = 3f;

    [Tooltip("Можно ли выполнить квест только один раз")]
    [SerializeField] private bool completeOnce = true;

    [Header("Состояние квеста")]
    [Tooltip("True, если квест уже выполнен")]
    [SerializeField] public bool IsCompleted = false;

    [Tooltip("Автоматически выключать коллайдер IDObjectCollider при старте. Снимите галочку, если нужен кастомный контроль.")]
    [SerializeField] private bool disableColliderOnStart = true;

    [Header("Нода для отключения")]
    [Tooltip("GameObject, который будет выключен после выполнения квеста (опционально)")]
    [SerializeField] private GameObject nodeToDisable;

    [Tooltip("GameObject, который будет включен после выполнения квеста (опционально)")]
    [SerializeField] private GameObject nodeToEnable;

    [Header("Телевизор")]
    [Tooltip("Ссылка на TVController для активации рекламы ЖК после пакости (опционально)")]
    [SerializeField] private TVController tvController;

    [Header("Подсветка")]
    [Tooltip("Цвет подсветки (emission)")]
    [SerializeField] private Color highlightColor = new Color(1f, 0.9f, 0.3f, 1f);

    [Tooltip("Множитель яркости emission. 0.2–0.5 = мягкая подсветка, 1+ = яркая (HDR)")]
    [SerializeField] private float highlightIntensity = 0.3f;

    [Tooltip("Рендереры, которые нужно подсвечивать при входе игрока в зону (если квест не выполнен)")]
    [SerializeField] private Renderer[] renderersToHighlight;

    [Header("Audio")]
    [SerializeField] private AudioClip interactionSound;
    [SerializeField] private float interactionSoundVolume = 1f;

    [Header("UI — Подсказка")]
    [Tooltip("Смещение тултипа по X и Y относительно IDObjectCollider (мировые единицы): X — вправо, Y — вверх")]
    [SerializeField] private Vector2 tooltipOffset = new Vector2(0f, 0.5f);

    [Tooltip("Объект с подсказкой (опционально)")]
    [SerializeField] private GameObject tooltip;

    [Tooltip("TMP_Text внутри tooltip")]
    [SerializeField] private TMP_Text tooltipText;

    [Tooltip("Сдвиг тултипа к камере, чтобы не проваливался в стены")]
    [SerializeField] private float tooltipForwardOffset = 0.2f;

    [Tooltip("Текст подсказки, когда взаимодействие доступно (IDObjectCollider включен)")]
    [SerializeField] private string holdPrompt = "Удерживайте E";

    [Tooltip("Текст подсказки, когда взаимодействие заблокировано (IDObjectCollider выключен)")]
    [SerializeField] private string lockedPrompt = "Используйте предмет";

    [SerializeField] private string wrongItemPrompt = "Не подходит!";
    [SerializeField] private float wrongItemPromptDuration = 1.25f;

    private bool _isPlayerInZone;
    private bool _isHolding;
    private bool _isPlayingSound;
    private bool _showingWrongItemFeedback;
    private float _holdTimer;
    private Coroutine _wrongItemFeedbackCoroutine;
    private QuestManager _questManager;
    private Camera _mainCamera;
    private Collider _idCollider;
    public string QuestName => questName;
    public bool IsPlayerInZone => _isPlayerInZone;
    /// <summary>
    /// True only in the locked state: player in the zone, quest not done, and the IDObjectCollider
    /// child either missing or disabled.
    /// </summary>
    public bool CanAcceptInventoryItem => _isPlayerInZone && !IsCompleted && !IsInteractable;
    /// <summary>
    /// Fraction of the hold done, clamped to 0..1; with holdDuration 3 and 1.5 s held, 1.5 / 3
    /// gives 0.5.
    /// </summary>
    public float HoldProgress => Mathf.Clamp01(_holdTimer / holdDuration);
    /// <summary>
    /// Set and cleared by the room triggers forwarded from the IDObjectCollider child; null while
    /// it overlaps none of the listed rooms.
    /// </summary>
    public string CurrentRoomTag { get; private set; }

    /// <summary>
    /// Reached from QuestManager.MarkCompleted after its already-completed check, or directly from
    /// CompleteQuest when no manager exists; this method has no guard of its own, so a second
    /// direct call repeats the node toggles and the TV call.
    /// </summary>
    public void MarkCompletedInternal()
    {
        IsCompleted = true;
        if (tooltip != null)
            tooltip.SetActive(false);

        if (nodeToDisable != null)
            nodeToDisable.SetActive(false);

        if (nodeToEnable != null)
            nodeToEnable.SetActive(true);

        if (tvController != null)
            tvController.ActivatePrankTV();

        StopInteractionSound();
    }

    private PlayerController _playerController;
    /// <summary>
    /// False when the child collider was not found, so a quest without IDObjectCollider can never
    /// be held to completion.
    /// </summary>
    private bool IsInteractable => _idCollider != null && _idCollider.enabled;

    /// <summary>
    /// Lets callers update the prompt after the collider's enabled state changes; it does nothing
    /// while the player is outside or the wrong-item message is on screen.
    /// </summary>
    public void RefreshTooltip()
    {
        if (tooltipText != null && _isPlayerInZone && !_showingWrongItemFeedback)
        {
            tooltipText.text = IsInteractable ? holdPrompt : lockedPrompt;
        }
    }

    public void ShowWrongItemFeedback()
    {
        if (!_isPlayerInZone || tooltipText == null) return;
        if (tooltip != null) tooltip.SetActive(true);
        // Restarting replaces any running message, so repeated wrong items extend the display
        // instead of an older routine clearing the flag early.
        if (_wrongItemFeedbackCoroutine != null) StopCoroutine(_wrongItemFeedbackCoroutine);
        _wrongItemFeedbackCoroutine = StartCoroutine(ShowWrongItemFeedbackRoutine());
    }

    private System.Collections.IEnumerator ShowWrongItemFeedbackRoutine()
    {
        _showingWrongItemFeedback = true;
        tooltipText.text = wrongItemPrompt;
        // The floor keeps a zero or negative duration to a brief wait; afterwards the flag drops
        // and RefreshTooltip puts back the normal prompt.
        yield return new WaitForSeconds(Mathf.Max(0.01f, wrongItemPromptDuration));
        _showingWrongItemFeedback = false;
        _wrongItemFeedbackCoroutine = null;
        RefreshTooltip();
    }

    private void Awake()
    {
        if (!CompareTag("InteractionObject"))
        {
            Debug.LogWarning($"[QuestInteraction] Объект '{gameObject.name}' должен иметь тег 'InteractionObject', но имеет '{tag}'. Квест не будет работать корректно.", this);
        }
    }

    private void Start()
    {
        _mainCamera = Camera.main;

        Transform idColliderChild = transform.Find("IDObjectCollider");
        if (idColliderChild != null)
        {
            _idCollider = idColliderChild.GetComponent<Collider>();
            if (_idCollider == null)
            {
                Debug.LogWarning($"[QuestInteraction] Дочерний объект 'IDObjectCollider' найден у '{questName}', но на нём нет Collider.", this);
            }
            else if (disableColliderOnStart)
            {
                // Disabling it here makes the quest start locked until other code enables the
                // collider.
                _idCollider.enabled = false;
            }

            // Подписка на trigger-события дочернего коллайдера через вспомогательный компонент
            TriggerForwarder forwarder = idColliderChild.GetComponent<TriggerForwarder>();
            // Reuses an existing forwarder or adds one, so the room-tag handlers receive the child
            // collider's trigger events.
            if (forwarder == null)
                forwarder = idColliderChild.gameObject.AddComponent<TriggerForwarder>();
            forwarder.OnTriggerEntered += OnIdColliderTriggerEnter;
            forwarder.OnTriggerExited += OnIdColliderTriggerExit;
        }
        else
        {
            Debug.LogWarning($"[QuestInteraction] Дочерний объект 'IDObjectCollider' не найден у '{questName}'.", this);
        }

        // The first QuestManager found; if none exists, CompleteQuest falls back to
        // MarkCompletedInternal.
        _questManager = FindFirstObjectByType<QuestManager>();
        if (_questManager == null)
        {
            Debug.LogError("[QuestInteraction] QuestManager не найден на сцене! Создайте объект с компонентом QuestManager.", this);
        }

        // Отцепляем Tooltip от родителя и настраиваем Canvas
        if (tooltip != null)
        {
            // Once detached, the tooltip no longer follows this object, which is why LateUpdate
            // positions it and OnDestroy destroys it.
            tooltip.transform.SetParent(null);

            Canvas canvas = tooltip.GetComponent<Canvas>();
            if (canvas == null)
                canvas = tooltip.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.overrideSorting = true;
            // short.MaxValue is the highest sorting order, drawing the world-space tooltip above
            // other canvases.
            canvas.sortingOrder = short.MaxValue;

            // Hidden until OnTriggerEnter sees the player.
            tooltip.SetActive(false);
        }
    }

    /// <summary>
    /// Checks run in order: a completed quest does nothing, and an absent player or locked collider
    /// clears progress every frame before any key is read.
    /// </summary>
    private void Update()
    {
        if (IsCompleted)
            return;

        if (!_isPlayerInZone)
        {
            ResetProgress();
            return;
        }

        // Если коллайдер заблокирован — сброс прогресса и выход
        if (!IsInteractable)
        {
            ResetProgress();
            return;
        }

        // Восстанавливаем подсказку, если она была сброшена
        if (tooltipText != null && tooltipText.text != holdPrompt && !_showingWrongItemFeedback)
            tooltipText.text = holdPrompt;

        Keyboard keyboard = Keyboard.current;
        // Without a keyboard the frame ends with no reset, so any accumulated hold time is kept.
        if (keyboard == null)
            return;

        if (keyboard.eKey.isPressed)
        {
            // Comparing with the previous state finds the first frame of a press, so the animation
            // and sound start once per hold, not every frame.
            bool wasHolding = _isHolding;
            _isHolding = true;
            _holdTimer += Time.deltaTime;

            if (!wasHolding)
            {
                Debug.Log($"[QuestInteraction] Игрок начал взаимодействие: зажал E на объекте '{questName}' (нужно {holdDuration}с)", this);
                if (_playerController != null)
                {
                    _playerController.PlayAnimationTrigger("ButtonPushing");
                    PlayInteractionSound();
                }
            }

            UpdateTooltip();

            // With holdDuration 3, about 180 frames of 1/60 s reach 3.0 and complete the quest on
            // that frame.
            if (_holdTimer >= holdDuration)
            {
                CompleteQuest();
            }
        }
        else if (_isHolding)
        {
            // Releasing E discards all progress; the next press starts again from zero.
            Debug.Log($"[QuestInteraction] Игрок отпустил E — прогресс сброшен для '{questName}' (было {Mathf.RoundToInt(HoldProgress * 100)}%)", this);
            ResetProgress();
        }
    }

    private void LateUpdate()
    {
        // Tooltip теперь не дочерний, поэтому обновляем его позицию и поворот каждый кадр независимо
        if (_mainCamera == null)
        {
            _mainCamera = Camera.main;
            return;
        }

        // Position example: bounds center (2, 1, 5), max y 1.5 and offset (0, 0.5) give (2, 2, 5),
        // then the tooltip moves 0.2 units toward the camera.
        if (tooltip != null && tooltip.activeSelf)
        {
            // Позиция над IDObjectCollider
            Collider boundsCollider = _idCollider;
            if (boundsCollider == null)
                boundsCollider = GetComponent<Collider>();
            if (boundsCollider != null)
            {
                Bounds bounds = boundsCollider.bounds;
                tooltip.transform.position = new Vector3(
                    bounds.center.x + tooltipOffset.x,
                    bounds.max.y + tooltipOffset.y,
                    bounds.center.z);
            }
            else
            {
                tooltip.transform.position = transform.position + new Vector3(tooltipOffset.x, tooltipOffset.y, 0f);
            }

            // Смещение к камере, чтобы не проваливался в стены
            Vector3 toCamera = (_mainCamera.transform.position - tooltip.transform.position).normalized;
            tooltip.transform.position += toCamera * tooltipForwardOffset;

            // Поворот к камере
            tooltip.transform.rotation = _mainCamera.transform.rotation;
            // Scale is forced back to one each frame, since the tooltip has no parent to inherit
            // scale from.
            tooltip.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Ignored after completion, so a finished quest no longer shows its tooltip or highlight; the
    /// first PlayerController seen is cached for animations and sound.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (IsCompleted)
            return;

        if (other.CompareTag("Player"))
        {
            _isPlayerInZone = true;
            if (_playerController == null)
            {
                _playerController = other.GetComponent<PlayerController>();
            }

            Debug.Log($"[QuestInteraction] Игрок вошёл в зону взаимодействия с объектом '{questName}' (tag: {tag}). Взаимодействие: {(IsInteractable ? "доступно" : "заблокировано")}", this);

            if (tooltip != null)
                tooltip.SetActive(true);

            if (tooltipText != null)
            {
                tooltipText.text = IsInteractable ? holdPrompt : lockedPrompt;
            }

            EnableHighlight();
        }
    }

    /// <summary>
    /// Runs even after completion, so leaving still hides the tooltip and clears the highlight.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            _isPlayerInZone = false;
            _isHolding = false;
            ResetProgress();

            if (tooltip != null)
                tooltip.SetActive(false);

            DisableHighlight();

            Debug.Log($"[QuestInteraction] Игрок покинул зону взаимодействия с объектом '{questName}'", this);
        }
    }

    private void OnIdColliderTriggerEnter(Collider other)
    {
        string otherTag = other.tag;
        // Only these five tags count as rooms; any other collider leaves CurrentRoomTag unchanged.
        if (otherTag == "Kitchen" || otherTag == "Hallway" || otherTag == "Livingroom" || otherTag == "Bathroom" || otherTag == "Entrance")
            CurrentRoomTag = otherTag;
    }

    private void OnIdColliderTriggerExit(Collider other)
    {
        // Clears only when the room being left is the current one: entering Kitchen, then Hallway,
        // then leaving Kitchen keeps Hallway.
        if (other.tag == CurrentRoomTag)
            CurrentRoomTag = null;
    }

    private void CompleteQuest()
    {
        _isHolding = false;
        // Leaves HoldProgress at exactly 1 after completion.
        _holdTimer = holdDuration; // Форсируем заполнение на случай микросекндной погрешности
        StopInteractionSound();

        Debug.Log($"[QuestInteraction] Квест '{questName}' УСПЕШНО ВЫПОЛНЕН! (удержание E завершено)", this);

        if (_playerController != null)
        {
            _playerController.PlayAnimationTrigger("Victory");
        }

        if (_questManager != null)
        {
            _questManager.MarkCompleted(this);
        }
        else
        {
            MarkCompletedInternal();
            Debug.LogWarning($"[QuestInteraction] Квест '{questName}' выполнен локально (QuestManager не найден).", this);
        }
    }

    /// <summary>
    /// Called every frame while the player is outside or the quest is locked, so it keeps rewriting
    /// the prompt unless the wrong-item message is showing.
    /// </summary>
    private void ResetProgress()
    {
        StopInteractionSound();
        _isHolding = false;
        _holdTimer = 0f;

        if (tooltipText != null && !_showingWrongItemFeedback)
        {
            tooltipText.text = IsInteractable ? holdPrompt : lockedPrompt;
        }
    }

    private void PlayInteractionSound()
    {
        if (_playerController != null)
        {
            _playerController.PlayInteractionSound(interactionSound, interactionSoundVolume);
            _isPlayingSound = true;
        }
    }

    private void StopInteractionSound()
    {
        // Only the quest that started the clip stops it, so another quest sharing the clip is not
        // cut off; with no clip assigned nothing was started.
        if (_isPlayingSound && _playerController != null && interactionSound != null)
        {
            _isPlayingSound = false;
            _playerController.StopInteractionSound(interactionSound);
        }
    }

    /// <summary>
    /// With holdPrompt "Удерживайте E" and HoldProgress 0.5, the text becomes "Удерживайте E...
    /// 50%"; this is called each held frame after Update resets the text.
    /// </summary>
    private void UpdateTooltip()
    {
        if (tooltipText != null)
        {
            int percent = Mathf.RoundToInt(HoldProgress * 100);
            tooltipText.text = $"{holdPrompt}... {percent}%";
        }
    }

    // === ПОДСВЕТКА ===
    // Кэшируем материалы один раз при первой подсветке, включаем emission один раз,
    // а в Highlight/Unhighlight меняем только _EmissionColor.

    private List<Material> _highlightMaterialInstances = new List<Material>();
    private bool _isHighlighted = false;
    private bool _materialsPrepared = false;

    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");
    private static readonly int EmissionMapId = Shader.PropertyToID("_EmissionMap");

    /// <summary>
    /// Одноразовая подготовка материалов: включаем emission keyword,
    /// обнуляем _EmissionMap, собираем инстансы. Вызывается при первом включении подсветки.
    /// </summary>
    private void PrepareMaterialsOnce()
    {
        // The flag is set even if no materials were collected, so preparation is never retried and
        // later highlights do nothing.
        if (_materialsPrepared) return;
        _highlightMaterialInstances.Clear();

        foreach (Renderer rend in renderersToHighlight)
        {
            if (rend == null) continue;

            foreach (Material mat in rend.materials) // creates instance material
            {
                if (mat == null) continue;
                if (!mat.HasProperty(EmissionColorId)) continue;

                // Включаем emission ОДИН раз
                mat.EnableKeyword("_EMISSION");

                // Обнуляем emission map, чтобы она не перезаписывала цвет через multiply
                if (mat.HasProperty(EmissionMapId))
                    mat.SetTexture(EmissionMapId, null);

                // Only materials with an emission color are kept, so EnableHighlight and
                // DisableHighlight change only these instances.
                _highlightMaterialInstances.Add(mat);
            }
        }

        _materialsPrepared = true;
        Debug.Log($"[QuestInteraction] Материалы подготовлены для '{questName}': _EMISSION включён, собрано {_highlightMaterialInstances.Count} инстансов.");
    }

    /// <summary>
    /// Включить подсветку: устанавливаем _EmissionColor.
    /// </summary>
    private void EnableHighlight()
    {
        if (_isHighlighted) return;
        // Guards the array before PrepareMaterialsOnce iterates it.
        if (renderersToHighlight == null || renderersToHighlight.Length == 0) return;

        PrepareMaterialsOnce();

        // _isHighlighted stays false here, so DisableHighlight later returns early.
        if (_highlightMaterialInstances.Count == 0) return;

        // Default values give (1, 0.9, 0.3, 1) * 0.3 = (0.3, 0.27, 0.09, 0.3).
        Color emissionColor = highlightColor * highlightIntensity;

        foreach (Material mat in _highlightMaterialInstances)
        {
            if (mat == null) continue;
            // Меняем только цвет emission, ключевые слова не трогаем
            mat.SetColor(EmissionColorId, emissionColor);
        }

        // Обновляем GI окружения
        DynamicGI.UpdateEnvironment();

        _isHighlighted = true;
        Debug.Log($"[QuestInteraction] Подсветка ВКЛЮЧЕНА для '{questName}' (цвет: {emissionColor})");
    }

    /// <summary>
    /// Выключить подсветку: обнуляем _EmissionColor.
    /// </summary>
    private void DisableHighlight()
    {
        // Returns early unless EnableHighlight actually set a color, so repeated exits cost
        // nothing.
        if (!_isHighlighted) return;

        foreach (Material mat in _highlightMaterialInstances)
        {
            if (mat == null) continue;
            // Обнуляем цвет emission
            mat.SetColor(EmissionColorId, Color.black);
        }

        DynamicGI.UpdateEnvironment();

        _isHighlighted = false;
        Debug.Log($"[QuestInteraction] Подсветка ВЫКЛЮЧЕНА для '{questName}'");
    }

    /// <summary>
    /// Resets the emission color on the material instances before the object goes away.
    /// </summary>
    private void OnDestroy()
    {
        DisableHighlight();
        // The tooltip was unparented in Start, so it is not destroyed with this object.
        if (tooltip != null)
            Destroy(tooltip);
    }
}
