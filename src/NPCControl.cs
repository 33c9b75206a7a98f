using UnityEngine;

/// <summary>
/// Marks an NPC. While inputAble is true its dialogue zones neither open nor take Interact.
/// </summary>
public class NPCControl : MonoBehaviour
{
    public bool inputAble;
}
