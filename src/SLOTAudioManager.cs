using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound effects, played on the engine's AudioSources. The looping sounds' sources are kept by clip name for
/// StopSound.
/// </summary>
public class SLOTAudioManager : SLOTGameSingleton<SLOTAudioManager>
{
	private Dictionary<string, AudioSource> mSounds = new Dictionary<string, AudioSource>();

	/// <summary>Plays the clip once on the manager's own source.</summary>
	public void PlayOneShot(AudioClip clip)
	{
		if (audio == null)
		{
			gameObject.AddComponent<AudioSource>();
		}
		PlayOneShot(audio, clip);
	}

	public void PlayOneShot(AudioSource source, AudioClip clip)
	{
		source.PlayOneShot(clip);
	}

	/// <summary>Plays the source's clip.</summary>
	public void PlaySound(AudioSource source)
	{
		if (source.clip != null)
		{
			mSounds[source.clip.name] = source;
		}
		source.Play();
	}

	/// <summary>Plays the named clip on a source of the manager's own for that name.</summary>
	public void PlaySound(string clipName)
	{
		AudioSource source;
		if (!mSounds.TryGetValue(clipName, out source) || source == null)
		{
			source = mSounds[clipName] = gameObject.AddComponent<AudioSource>();
			source.clip = new AudioClip { name = clipName };
		}
		source.Play();
	}

	public void StopSound(string clipName)
	{
		AudioSource source;
		if (mSounds.TryGetValue(clipName, out source) && source != null)
		{
			source.Stop();
		}
	}
}
