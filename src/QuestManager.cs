/*
 * Counts quest completions in the scene and runs the win sequence. Player completions arrive
 * through MarkCompleted, which marks the quest and counts it against every QuestInteraction found
 * in Awake plus any added through RegisterQuest; reaching that total only logs. Neighbor
 * completions arrive through MarkNeighborCompleted and ResetNeighborQuest, keyed by instance ID
 * and counted against the objects tagged NeigborInteractiveObjectCollider at Awake. The progress
 * text shows the neighbor percentage. Reaching the neighbor total stops the neighbor, freezes the
 * player, waits for the victory animation, plays the victory video and then opens the win menu.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class QuestManager : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_Text textProgress;
    [SerializeField] private GameObject winMenu;
    
    [Header("Win Condition")]
    [SerializeField] private PlayerController playerController;
    [SerializeField] private NeighborController neighborController;
    [Tooltip("Длительность анимации Victory игрока (в секундах). После неё запустится видео, затем WinMenu.")]
    [SerializeField] private float victoryAnimationDuration = 3f;
    [SerializeField] private VictoryVideoController victoryVideoController;
    
    [Header("Debug")]
    [SerializeField] private bool logCompletion = true;
    private int _completedCount = 0;
    private int _neighborCompletedCount = 0;
    
    private List<QuestInteraction> _allQuests = new List<QuestInteraction>();
    /// <summary>
    /// Instance IDs of quests the neighbor finished, so the same quest is never counted twice.
    /// </summary>
    private readonly HashSet<int> _neighborCompletedInstanceIds = new HashSet<int>();
    private bool _isGameWon;
    
    /// <summary>
    /// Counted once in Awake; tagged objects that appear later are not included.
    /// </summary>
    private int _totalNeighborColliders = 0;

    public List<QuestInteraction> AllQuests => _allQuests;

    public int NeighborCompletedCount => _neighborCompletedCount;
    public int NeighborTotalCount => _totalNeighborColliders;
    /// <summary>
    /// With 4 tagged colliders and 3 done, 3 / 4.0 * 100 gives 75; with none in the scene it
    /// reports 100.
    /// </summary>
    public float NeighborProgressPercent => NeighborTotalCount == 0 ? 100f : (NeighborCompletedCount / (float)NeighborTotalCount) * 100f;

    public float ProgressPercent
    {
        get
        {
            // An empty quest list reports 100 rather than dividing by zero.
            if (_allQuests.Count == 0) return 100f;
            return (_completedCount / (float)_allQuests.Count) * 100f;
        }
    }

    public int CompletedCount => _completedCount;
    public int TotalCount => _allQuests.Count;

    private void Awake()
    {
        if (victoryVideoController == null)
        {
            victoryVideoController = GetComponent<VictoryVideoController>();
        }

        if (victoryVideoController == null)
        {
            // After this step a video controller always exists, either a sibling component or one
            // added here.
            victoryVideoController = gameObject.AddComponent<VictoryVideoController>();
        }

        // Only quests present when Awake runs; later ones must come through RegisterQuest.
        _allQuests.AddRange(FindObjectsByType<QuestInteraction>(FindObjectsSortMode.None));

        // Считаем только коллайдеры соседа
        _totalNeighborColliders = GameObject.FindGameObjectsWithTag("NeigborInteractiveObjectCollider").Length;

        _completedCount = 0;

        UpdateProgressUI();
        Debug.Log($"[QuestManager] На сцене найдено квестов (QuestInteraction): {_allQuests.Count}, NeigborInteractiveObjectCollider: {_totalNeighborColliders}");
    }

    public void RegisterQuest(QuestInteraction quest)
    {
        // Duplicates are ignored, so the total cannot grow for the same quest.
        if (_allQuests.Contains(quest))
            return;
        
        _allQuests.Add(quest);
        UpdateProgressUI();
        Debug.Log($"[QuestManager] Зарегистрирован новый квест: '{quest.QuestName}'. Всего заданий: {_allQuests.Count}");
    }

    public void MarkCompleted(QuestInteraction quest)
    {
        // Checked before MarkCompletedInternal sets the flag, so a second call for the same quest
        // neither recounts it nor reruns its completion effects.
        if (quest.IsCompleted)
            return;

        quest.MarkCompletedInternal();
        _completedCount++;

        if (logCompletion)
        {
            Debug.Log($"[QuestManager] Квест '{quest.QuestName}' выполнен! Прогресс: {_completedCount}/{_allQuests.Count} ({ProgressPercent:F0}%)");
        }

        UpdateProgressUI();

        // Reaching the total only logs; the win sequence starts from neighbor completions instead.
        if (_completedCount >= _allQuests.Count)
        {
            OnAllQuestsCompleted();
        }
    }

    public void UpdateProgressUI()
    {
        if (textProgress != null)
        {
            // Shows the neighbor percentage rounded by F0, for example 75.0 as "75%".
            textProgress.text = $"{NeighborProgressPercent:F0}%";
        }
    }

    /// <summary>
    /// Помечает выполнение квеста соседом (NeigborInteractiveObjectCollider).
    /// </summary>
    public bool MarkNeighborCompleted(QuestInteraction quest)
    {
        int id = quest.GetInstanceID();
        // Returns false on a repeat, so callers can tell whether this call was the one that
        // counted.
        if (_neighborCompletedInstanceIds.Contains(id))
            return false;

        _neighborCompletedInstanceIds.Add(id);
        _neighborCompletedCount++;

        // Deactivating the tagged child stops it from being interacted with again until a reset.
        SetNeighborColliderActive(quest, false);

        if (logCompletion)
            Debug.Log($"[QuestManager] Сосед выполнил квест '{quest.QuestName}'! Прогресс соседа: {_neighborCompletedCount}/{_totalNeighborColliders} ({NeighborProgressPercent:F0}%)");

        UpdateProgressUI();

        // With no tagged colliders the total is 0, so the first neighbor completion already meets
        // the condition and starts the win.
        if (_neighborCompletedCount >= _totalNeighborColliders)
            OnNeighborAllQuestsCompleted();

        return true;
    }

    /// <summary>
    /// Откатывает выполнение квеста соседом (если его прервали), очищая прогресс для попытки заново.
    /// </summary>
    public void ResetNeighborQuest(QuestInteraction quest)
    {
        int id = quest.GetInstanceID();
        // Remove is true only if the quest was counted, so resetting a quest that was never
        // completed leaves the count and collider alone.
        if (_neighborCompletedInstanceIds.Remove(id))
        {
            _neighborCompletedCount--;
            SetNeighborColliderActive(quest, true);
            UpdateProgressUI();
            if (logCompletion)
                Debug.Log($"[QuestManager] Квест соседа '{quest.QuestName}' сброшен (прерывание). Прогресс соседа: {_neighborCompletedCount}/{_totalNeighborColliders} ({NeighborProgressPercent:F0}%)");
        }
    }

    private static void SetNeighborColliderActive(QuestInteraction quest, bool active)
    {
        foreach (Transform child in quest.transform)
        {
            // Only the first direct child with the tag is changed; deeper descendants are not
            // searched.
            if (child.CompareTag("NeigborInteractiveObjectCollider"))
            {
                child.gameObject.SetActive(active);
                return;
            }
        }
    }

    /// <summary>
    /// Проверяет, выполнил ли сосед (NPC) данный квест.
    /// </summary>
    public bool IsNeighborCompleted(QuestInteraction quest)
    {
        return _neighborCompletedInstanceIds.Contains(quest.GetInstanceID());
    }

    private void OnAllQuestsCompleted()
    {
        Debug.Log($"[QuestManager] ВСЕ КВЕСТЫ ВЫПОЛНЕНЫ! ПОБЕДА! ({_completedCount}/{_allQuests.Count})");
    }

    private void OnNeighborAllQuestsCompleted()
    {
        // The flag makes the win sequence run once even if this is reached again.
        if (_isGameWon)
            return;

        _isGameWon = true;
        Debug.Log($"[QuestManager] СОСЕД ВЫПОЛНИЛ ВСЕ КВЕСТЫ! ПОБЕДА! ({_neighborCompletedCount}/{_totalNeighborColliders})");
        MusicManager.StopMusic();

        if (neighborController != null)
        {
            neighborController.StopForVictory();
        }

        if (playerController != null)
        {
            playerController.FreezeForVictory();
            playerController.PlayAnimationTrigger("Victory");
        }

        StartCoroutine(ShowWinMenuAfterVictoryFlow());
    }

    private IEnumerator ShowWinMenuAfterVictoryFlow()
    {
        // WaitForSeconds uses scaled game time.
        yield return new WaitForSeconds(victoryAnimationDuration);
        Debug.Log("[QuestManager] Анимация Victory завершена. Запускаю видео победы.");

        if (victoryVideoController != null)
        {
            // Waits until the video routine finishes before showing the menu.
            yield return victoryVideoController.PlayRoutine();
        }

        Debug.Log("[QuestManager] Видео завершено. Показываю WinMenu.");
        MusicManager.PlayMenuTheme();
        // The cursor is unlocked and shown so the win menu can be clicked.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        if (winMenu != null)
        {
            winMenu.SetActive(true);
        }
    }
}
