using UnityEngine;

/// <summary>
/// Player character aimed by pressing and dragging; a touch is tracked by its ID so that only the
/// finger that pressed can aim and fire.
/// </summary>
public class SeldeTorCharacter_Player : SeldeTorCharacter 
{
	/// <summary>
	/// Marks that no touch is being followed; it must never equal a real touch ID from UICamera.
	/// </summary>
	const int INVALID_TOUCH_ID = -1234;
	
	
	/// <summary>
	/// World space Gameobject that rotates to display the ship's chosen attack angle.
	/// </summary>
	public GameObject indicatorRotationRoot;

	/// <summary>
	/// optional GUI/screen space velocity indicator that tells the player how strongly they are shooting their character.
	/// </summary>
	public LaunchVelocityIndicator launchVelocityIndicator;
	
	/// <summary>
	/// Launch trajectory indicator to show the expected trajectory of a projectile.
	/// </summary>
	public LaunchTrajectoryIndicator launchTrajectoryIndicator;
	
	
	private Vector3 touchStartPos;
	private Camera the_camera;
	
	private int touchID = INVALID_TOUCH_ID;
	private bool dragging = false;

	
	public bool CurrentlyDragging()
	{
		return dragging;
	}
	
	public bool BattleEnergyUsed { get; set; }
	
	public override bool IsPlayerControlled() 
	{ 
		return true; 
	}
	
	public override void Start()
	{
		base.Start();
		
		if(launchVelocityIndicator != null)
		{
			launchVelocityIndicator.Visible = false;
		}
		
		if(indicatorRotationRoot != null)
		{
			Vector3 attachPos = GetProjectileHeldPosition();
			attachPos.z = indicatorRotationRoot.transform.position.z;
			indicatorRotationRoot.transform.position = attachPos;
		}
		
		the_camera = NGUITools.FindCameraForLayer(this.gameObject.layer);
	}
	
	public override void Update()
	{
		// The base update is skipped while dragging so it can't change state under an active aim.
		if(dragging)
			return;
		
		base.Update();
	}
	
	
	public override void Init()
	{
		base.Init();
		BattleEnergyUsed = false;
	}
	
	
	
	
	
	public void OnPress(bool pressed)
	{
		if(pressed)
		{
			// it it's in a valid state, handle the touch
			if(touchID == INVALID_TOUCH_ID && !IsDestroyed())
			{
				touchID = UICamera.currentTouchID;
				
				//this is where the player's starting swipe position "is" - use this as the base
				touchStartPos = GetProjectileHeldPosition();
				
				SetCharacterState(SeldeTorCharacter.CharacterState.Ready);
				
				SetApparentLaunchDirection(Vector3.zero);
				ShowApparentLaunchDirection(false);
				
				UpdateShotStrength(0);
				UpdateShotAngle(Vector2.zero);
	
				PlayAimingAnim();
				UpdateAimAngleOnCharacter(0);
				
				dragging = false;
				
				Singleton<SeldeTor>.Instance.ShowCurrentTurnCharacter(this, true);
			}
		}else
		{
			// A release after a drag started is left to OnDragEnd, which launches the shot.
			if(touchID != INVALID_TOUCH_ID && UICamera.currentTouchID == touchID  && !IsDestroyed() && dragging == false)
			{
				touchID = INVALID_TOUCH_ID;
				anim.SetBool ("Aim", false);
				EndAiming();
			}
			
		}
	}
	
	Vector2 CalcTouchStartPos()
	{
		return the_camera != null ?
			the_camera.WorldToScreenPoint(touchStartPos) :
			Camera.main.WorldToScreenPoint(touchStartPos);
	}
	
	
	public void OnDragStart()
	{
		if(UICamera.currentTouchID == touchID && !IsDestroyed())
		{
			Vector2 curScreenTouch = UICamera.lastTouchPosition;
			Vector2 screenSpaceDelta = curScreenTouch - CalcTouchStartPos();
			
			Camera c = (the_camera != null) ? the_camera : Camera.main; //fall back to the main camera
															//main is slower, so the found camera is cached.
			
			Vector3 worldSpaceDelta = 
				c.ScreenToWorldPoint(
					screenSpaceDelta)
					-
					c.ScreenToWorldPoint(
					Vector2.zero);
			
			Vector3 velocity = CalculateLaunchVelocity(worldSpaceDelta);
			
			
			SetApparentLaunchDirection(velocity);
			
			UpdateShotStrength(worldSpaceDelta.magnitude);
			UpdateShotAngle(velocity);
			UpdateAimAngleOnCharacter(0);
			
			BattleHudController.Instance.OnShootDragStart();
			
			dragging = true;
			
		}	
	}
	
	public void OnDrag(Vector2 delta)
	{
		if(!dragging)
		{
			return;
		}
		
		if(UICamera.currentTouchID == touchID  && !IsDestroyed())
		{
			Vector2 curScreenTouch = UICamera.lastTouchPosition;
			Vector2 screenSpaceDelta = curScreenTouch - CalcTouchStartPos();
			
			Camera c = (the_camera != null) ? the_camera : Camera.main; //fall back to the main camera
															//main is slower, so the found camera is cached.

			
			Vector3 worldSpaceDelta = 
				c.ScreenToWorldPoint(
					screenSpaceDelta)
					-
					c.ScreenToWorldPoint(
					Vector2.zero);
			
			Vector3 velocity = CalculateLaunchVelocity(worldSpaceDelta);
			
			SetApparentLaunchDirection(velocity);
			
			UpdateShotStrength(worldSpaceDelta.magnitude);
			UpdateShotAngle( velocity);
		}	
	}
	
	public void OnDragEnd()
	{
		if(!dragging)
		{
			return;
		}
		
		if(UICamera.currentTouchID == touchID && !IsDestroyed())
		{
			touchID = INVALID_TOUCH_ID;
			Vector2 curScreenTouch = UICamera.lastTouchPosition;
			Vector2 screenSpaceDelta = curScreenTouch - CalcTouchStartPos();
			
			Camera c = (the_camera != null) ? the_camera : Camera.main; //fall back to the main camera
															//main is slower, so the found camera is cached.

			
			Vector3 worldSpaceDelta = 
				c.ScreenToWorldPoint(
					screenSpaceDelta)
					-
					c.ScreenToWorldPoint(
					Vector2.zero);
			
			Vector3 velocity = CalculateLaunchVelocity(worldSpaceDelta);
			velocity = ConstrainLaunchAngle(velocity);
			
			//if released without enough magnitude, reset our state
			if(velocity.sqrMagnitude < 9) //thats magnitude 3, from the original
			{
				anim.SetBool ("Aim", false);
			}else
			{
                BattleHudController hudController = BattleHudController.Instance;
                if (hudController != null)
                {
                    hudController.IsFirstTimeWithWeaponAnalytics();
                }
				LaunchProjectile(velocity);
				
			}
			
			//aiming is done!
			EndAiming();
			
			dragging = false;
			
		}
	}
	
	public void OnDragCancel()
	{	
		// Only cancels an active drag; a press that never started dragging stays tracked.
		if(dragging && touchID != INVALID_TOUCH_ID && !IsDestroyed())
		{
			touchID = INVALID_TOUCH_ID;
			anim.SetBool ("Aim", false);
			EndAiming();
			
			dragging = false;
		}
			
	}
	
	private void EndAiming()
	{
		ShowApparentLaunchDirection(false);

		if(launchVelocityIndicator != null)
		{
			launchVelocityIndicator.Visible = false;
		}
		
		if(launchTrajectoryIndicator != null)
		{
			launchTrajectoryIndicator.Visible = false;
		}	
	}
	
	protected override void ReadyProjectile()
	{
		base.ReadyProjectile();
		
		//this next part is the result of testing, doesnt' really work without it,
		//since apparently the updating isn't as immediate/smooth as it would have to
		//be to skip it.
		UpdateShotStrength(0);
		UpdateShotAngle(Vector2.zero);
	}
	
	
	private void UpdateShotStrength(float magnitude)
	{	
		const float MIN_MAG = 3f;
		const float MAX_MAG = 6f;
		
		// The drag length is clamped to 3 to 6 and mapped to 0 to 1; e.g. a drag of 4.5 shows 50%
		// strength.
		if(magnitude > MAX_MAG)
		{
			magnitude = MAX_MAG;
		}else if(magnitude < MIN_MAG)
		{
			magnitude = MIN_MAG;
		}
		
		
		if(launchVelocityIndicator != null)
		{
			launchVelocityIndicator.StrengthPercent = (magnitude - MIN_MAG)/(MAX_MAG - MIN_MAG);
		}
		
	}

	private void UpdateShotAngle(Vector2 dir)
	{
		dir = ConstrainLaunchAngle(dir);
		// Uses the same threshold of 3 as the launch, so the indicators are shown exactly when a
		// release would fire.
		bool visible = dir.sqrMagnitude >= 9; //note: 3 magnitude is the min shot strength.
		
		if(visible)
		{
			if(indicatorRotationRoot != null)
			{
				// Atan2 of a zero vector gives no usable direction, so the rotation keeps its last
				// value.
				if(dir.x != 0 || dir.y != 0)
				{
					float launchAngle = Mathf.Atan2(dir.y, dir.x);
				
					Vector3 euler = indicatorRotationRoot.transform.localEulerAngles;
					euler.z = launchAngle * Mathf.Rad2Deg;
					indicatorRotationRoot.transform.localEulerAngles = euler;
					
					UpdateAimAngleOnCharacter(launchAngle);
				}

			}
		}
		
		if(launchTrajectoryIndicator != null)
		{
			if(heldProjectileInstance != null && heldProjectileInstance.rigidbody2D != null)
			{
				// The trajectory preview uses the held projectile's mass so its arc fits the real
				// launch.
				launchTrajectoryIndicator.projectileMass = heldProjectileInstance.rigidbody2D.mass;
			}
			
			launchTrajectoryIndicator.Visible = visible;
			
			if (visible) 
			{
				launchTrajectoryIndicator.Setup(
					dir,
					heldProjectileInstance != null ? heldProjectileInstance.transform : null);
			}
		}
		
		if(launchVelocityIndicator != null)
		{
			launchVelocityIndicator.Visible = visible;
		}
	}

}
