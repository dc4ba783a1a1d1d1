/*
 * Plays splash, impact and landing effects for the object it sits on. Entering a trigger tagged
 * AP_Water spawns the shared splash prefab and removes FXtoDestroy. Solid collisions play sounds
 * and a one-time landing effect on ground, and during the tutorial menu they damage a character.
 */
using UnityEngine;

public class SeldeTorFXOnCollision : MonoBehaviour {
	public GameObject FXtoDestroy;
	public AudioClip collideSound;
	public GameObject landingFX;
	public AudioClip gruntSound;
	private AudioClipManager clipMgr;
	private SeldeTorObject seldeTorObject;
	private bool landingFXDone = false;
	// Use this for initialization
    private void Awake()
	{
		seldeTorObject = GetComponent<SeldeTorObject>();
	}
	
	void Start () 
	{
		clipMgr = AudioClipManager.GetInstance();
	}
	
	void OnTriggerEnter2D(Collider2D collision)
	{
		if(collision != null && collision.gameObject.tag == "AP_Water")
		{
			if(Singleton<SeldeTor>.Instance.SplashFxPrefab != null)
			{
				SLOTGame.InstantiateFX(Singleton<SeldeTor>.Instance.SplashFxPrefab,this.transform.position, Quaternion.identity);
			}
			
			if(FXtoDestroy != null)
				Destroy(FXtoDestroy);

			// The whole object is removed only when it has no SeldeTorObject component.
			if(seldeTorObject==null)
			{
				Destroy(gameObject);
			}
		}
	}
	

	void OnCollisionEnter2D(Collision2D collision)
	{
		if(FXtoDestroy != null)
			Destroy(FXtoDestroy);

		if(collision.gameObject.tag == "ground" || collision.gameObject.tag == "AP_Destructible")
		{
			// Needs a rigidbody2D; the sound plays when either velocity component is at least 1
			// unit per second.
			if(Mathf.Abs(rigidbody2D.velocity.x) >= 1f || Mathf.Abs(rigidbody2D.velocity.y) >= 1f)
			{
				if(collideSound != null)
				{
					SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(collideSound);
				}
			}
		}
		
		if(collision.gameObject.tag == "ground" && landingFX != null && !landingFXDone)
		{
			SLOTGame.InstantiateFX(landingFX, transform.position, Quaternion.identity);
			// Set so the landing effect spawns only on the first ground contact.
			landingFXDone = true;
		}
		
		SeldeTorCharacter c = GetComponent<SeldeTorCharacter>();
		if(c != null)
		{
			if(c.InTutorial
			&& Singleton<APWeaponInstructionController>.Instance.isMenu)
			{
				SeldeTorWeapon weapon = Singleton<APWeaponInstructionController>.Instance.mCurrentPirate.weapon;
				
				// Deals a fixed 5 damage using the weapon of the instruction controller's current
				// pirate.
				c.ApplyDamage(5, weapon, true, false);
				
				CrewAnimController.GetInstance().PlayHitReaction(c.Anim);
				
				// disable collider so if there are two, it won't fire twice
				c.collider2D.enabled = false;
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
