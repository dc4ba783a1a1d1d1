using UnityEngine;

/// <summary>
/// This class contains information about a position in the map to place a
/// quest node.
/// </summary>
public class QuestMapNodePosition : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until an ID is set on this position.
    /// </summary>
    public int NodeID = -1;
}
