using UnityEngine;

/// <summary>
/// Marks a child of a world's map node group as a point of the path APMapPath draws between the
/// quest nodes.
/// </summary>
public class Gizmo : MonoBehaviour
{
}
