using System;
using UnityEngine;

/// <summary>
/// Forwards this object's trigger messages to subscribers on another object (QuestInteraction
/// listens to its IDObjectCollider child through it).
/// </summary>
public class TriggerForwarder : MonoBehaviour
{
    public event Action<Collider> OnTriggerEntered;
    public event Action<Collider> OnTriggerExited;

    private void OnTriggerEnter(Collider other)
    {
        OnTriggerEntered?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        OnTriggerExited?.Invoke(other);
    }
}
