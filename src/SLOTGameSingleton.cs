using UnityEngine;

/// <summary>
/// App-level singleton: GetInstance returns the live T, else makes one on a new object kept across scene loads.
/// </summary>
public class SLOTGameSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T m_Instance;

	public static T GetInstance()
	{
		if (m_Instance == null)
		{
			m_Instance = FindObjectOfType(typeof(T)) as T;
			if (m_Instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				m_Instance = go.AddComponent<T>();
			}
		}
		return m_Instance;
	}
}
