using UnityEngine;

/// <summary>
/// Plays the collision and loot sounds.
/// </summary>
public class AudioClipManager : SLOTGameSingleton<AudioClipManager>
{
	public void PlaySoundOnShot(AudioClip clip)
	{
		SLOTAudioManager.GetInstance().PlayOneShot(clip);
	}
}
