/*
 * Plays a finger-press clip in step with a UISpriteAnimation, once every two sprite frames, timed
 * with RealTime.
 */
using UnityEngine;

public class APAbilityFingerSound : MonoBehaviour {
	
	private UISpriteAnimation spriteAnim;
	
	public AudioClip fingerPressSound;
	
	private SLOTAudioManager audioMgr;
	
	private float mDelta;
	
	
	private float offset;
	private float rate;
	// Use this for initialization
	void Start () {
		
		spriteAnim = GetComponent<UISpriteAnimation>();
		
		audioMgr = SLOTGameSingleton<SLOTAudioManager>.GetInstance();
		
		offset = 1f/spriteAnim.framesPerSecond;
		rate = 2f/spriteAnim.framesPerSecond;
		
		// Starting one frame in makes the first sound come after two frames; at 10 fps that is 0.2
		// s, then every 0.2 s.
		mDelta += offset;
	}
	
	// Update is called once per frame
	void Update ()
	{
		mDelta += RealTime.deltaTime;
		if (rate + offset < mDelta)
		{
			mDelta = rate > 0 ? mDelta - rate : 0;
			
			audioMgr.PlayOneShot(fingerPressSound);
		}
		
		
		
		
	}
}
