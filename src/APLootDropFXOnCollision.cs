/*
 * The first 2D collision plays an optional sound and tween. Later collisions do nothing.
 */
using UnityEngine;

public class APLootDropFXOnCollision : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		clipMgr = AudioClipManager.GetInstance();
	}
	
	AudioClipManager clipMgr;
	public GameObject collideFX;
	public AudioClip collideSFX;
	public UITweener tw;
	
	/// <summary>
	/// Set after the first collision so that repeat contacts are ignored.
	/// </summary>
	bool playDone = false;
	
	void OnCollisionEnter2D (Collision2D collision) 
	{
		if (!playDone)
		{
			if (collideSFX != null)
			{
				clipMgr.PlaySoundOnShot(collideSFX);
			}
			
			if (tw != null)
			{
				tw.PlayForward();
			}
			
			playDone = true;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
