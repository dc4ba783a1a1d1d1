using UnityEngine;

/// <summary>
/// The music player: one track at a time on its own AudioSource. Audio is plain in the engine: the clip is a blank one
/// named after the track, and there is no fading.
/// </summary>
public class SLOTMusic : SLOTGameSingleton<SLOTMusic>
{
	private string mCurrentTrack;

	public static SLOTMusic Instance
	{
		get { return GetInstance(); }
	}

	/// <summary>Starts the track unless it is already playing.</summary>
	public void PlayTrack(string trackName, float fadeTime, bool loop)
	{
		if (trackName == mCurrentTrack && audio != null && audio.isPlaying)
		{
			return;
		}
		mCurrentTrack = trackName;
		if (audio == null)
		{
			gameObject.AddComponent<AudioSource>();
		}
		audio.clip = new AudioClip { name = trackName };
		audio.loop = loop;
		audio.Play();
	}

	public void PlayTrack(string trackName)
	{
		PlayTrack(trackName, 0.0f, true);
	}
}
