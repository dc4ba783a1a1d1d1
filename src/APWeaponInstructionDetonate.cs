/*
 * Trigger zone for the weapon demo. When something enters it, it fakes a screen tap at the homing
 * target's screen position on the controller's current projectile. For weapons that can detonate,
 * it spawns the tap effect, flashes the finger icon, shows the pressed sprite for one second, and
 * turns off its own collider.
 */
using UnityEngine;
using System.Collections;

public class APWeaponInstructionDetonate : MonoBehaviour
{
    public Transform homingTarget;
    public float yOffsetForDestination;
    public bool isTweenPlayedOnce;
    public int launchAngle = 40;

	void Start () 
	{
	
	}

    void OnTriggerEnter2D(Collider2D other)
    {
        Vector2 touchPosition = Vector2.zero;
        if (homingTarget != null)
        {
            touchPosition = Camera.main.WorldToScreenPoint(homingTarget.position);
        }

		UICamera.lastTouchPosition = touchPosition;
        Singleton<APWeaponInstructionController>.Instance.currentProjectile.OnScreenTap();
        
		if (Singleton<APWeaponInstructionController>.Instance.CanDetonate(Singleton<APWeaponInstructionController>.Instance.mCurrentPirate))
		{
			Transform projTr = Singleton<APWeaponInstructionController>.Instance.currentProjectile.transform;

			SLOTGame.InstantiateFX(
							Singleton<APWeaponInstructionController>.Instance.weaponTapPrefab,
							projTr.position,
							Quaternion.identity);
			
			Singleton<APWeaponInstructionController>.Instance.twFingerFlash.SendClick();
        	Singleton<APWeaponInstructionController>.Instance.fingerSprite.spriteName = "Icon_FingerPressed";
			
			StartCoroutine(BackToNormalSprite());
			
			isTweenPlayedOnce = true;
			
			// This stops the zone from firing again; the controller turns the collider back on
			// after the next launch.
			collider2D.enabled = false;
		}
		
    }

    IEnumerator BackToNormalSprite()
    {
        yield return new WaitForSeconds(1);
        Singleton<APWeaponInstructionController>.Instance.fingerSprite.spriteName = "Icon_Finger";
    }

	void Update () 
	{
	
	}
}
