using UnityEngine;

/// <summary>
/// Scene singleton: Instance is the T of the loaded scene, looked up on first use and kept in m_Instance, which the
/// subclass clears in its OnDestroy.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T m_Instance;

	/// <summary>The scene's T, or null when the scene holds none.</summary>
	public static T Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(T)) as T;
			}
			return m_Instance;
		}
	}
}
