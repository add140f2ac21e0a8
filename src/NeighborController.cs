using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// The neighbour: walking into the NeigborInteractiveObjectCollider of a quest the player has
/// completed reports that quest to QuestManager.
/// </summary>
public class NeighborController : MonoBehaviour
{
    private NavMeshAgent _agent;
    private QuestManager _questManager;
    private bool _stoppedForVictory;

    private void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
    }

    private void Start()
    {
        _questManager = FindFirstObjectByType<QuestManager>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_stoppedForVictory || _questManager == null || !other.CompareTag("NeigborInteractiveObjectCollider"))
            return;

        QuestInteraction quest = other.GetComponentInParent<QuestInteraction>();
        if (quest == null || !quest.IsCompleted)
            return;

        Debug.Log($"[NeighborController] Сосед попался на пакость '{quest.QuestName}'.");
        _questManager.MarkNeighborCompleted(quest);
    }

    public void StopForVictory()
    {
        _stoppedForVictory = true;
        if (_agent != null)
            _agent.isStopped = true;
        Debug.Log("[NeighborController] Сосед остановлен.");
    }
}
