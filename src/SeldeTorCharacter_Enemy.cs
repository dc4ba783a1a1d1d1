using UnityEngine;

/// <summary>
/// Enemy character that attacks by itself when ready, and in PvP may use a random ability instead
/// once one is ready.
/// </summary>
public class SeldeTorCharacter_Enemy : SeldeTorCharacter 
{
	private Vector2 originPos;
	private Vector2 targetPos;
	private Vector2 initialVelocity;
	
	
	public override bool IsPlayerControlled() 
	{ 
		return false; 
	}
	
		
	public override void Update()
	{
		if (InTutorial)
			return;
		
		base.Update();
		
		if(state == SeldeTorCharacter.CharacterState.Ready)
		{
			if(PlayerInfoScript.GetInstance().InPvpMatch() && HasAnyAbility() && IsAbilityReady()) //the IA of pvp enemy is different
			{
				int activateAbility = Random.Range(0,mCurrentAbilities.Count);
				ActivateAbility(activateAbility);
			}else{
				DoAttack();
			}
			
		}else if(state == SeldeTorCharacter.CharacterState.Launched)
		{
			for(int i = 0; i < launchedProjectileInstances.Count; i++)
			{
				SeldeTorProjectile projectile = launchedProjectileInstances[i];
				if(projectile != null)
				{
					// The stored origin, target and launch velocity from the last DoAttack are
					// handed to each live projectile every frame.
					projectile.EvaluateAI(originPos, targetPos, initialVelocity);
				}
			}
		}
	}
	
	public override void OnProjectileCollision(SeldeTorProjectile projectile)
	{
		// A collision with an enemy projectile only plays the tap effect when the projectile
		// accepts the tap.
		if(projectile != null && projectile.OnEnemyProjectileTap())
		{
			Singleton<SeldeTor>.Instance.AddWeaponTapFX(projectile.transform);
		}
	}
	

	public void DoAttack()
	{
		QuestData questData = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
		Vector3 target = projectile.SelectAITarget();
		Vector3 myPos = gameObject.transform.position;
		// With no weapon the speed falls back to 1, so the reachability test below almost always
		// gives NaN and the 45 degree shot is used.
		float charVel = (weapon != null) ? weapon.launchVelocity : 1; //can't shoot without a weapon.
		
		//store 2D vector position for loop below.
		originPos = new Vector2(myPos.x, myPos.y);
		targetPos = new Vector2 (target.x, target.y);
		
		AttackAngles angles = SeldeTorCharacter.CalculateAnglesGivenVelocity(originPos, targetPos, charVel);
		
		
		// Gives 0 to 99; the shot aims to hit when this is below AIHitChance, so a chance of 100
		// or more always aims and 0 never does.
		int hit = Random.Range(0,100); //is this attempt a hit?
	
		if(float.IsNaN (angles.minAngle)) // if we can't reach, just shoot at a 45 degree angle so it can look like we are trying to reach the target
		{
			float angle = Mathf.PI/4;
			// The negative x makes every enemy shot travel toward -x, i.e. to the left of the
			// shooter.
			initialVelocity = new Vector2(-charVel * Mathf.Cos(angle),charVel * Mathf.Sin(angle));
		}else if (hit >= questData.AIHitChance)
		{
			//pick a different angle than min angle - a miss angle
			int sign = Random.Range(0,100);
			if (sign < 50) 
			{
				float angle = Mathf.PI/6;
				// This miss uses half speed at 30 degrees, so it falls short of where a full-speed
				// shot would land.
				initialVelocity = new Vector2(-(charVel/2) * Mathf.Cos(angle),(charVel/2) * Mathf.Sin(angle));
			}
			else {
				float angle = Mathf.PI/4;
				initialVelocity = new Vector2(-charVel * Mathf.Cos(angle),charVel * Mathf.Sin(angle));	
			}
		}else
		{
			//take a point halfway towards the target and raise it until the line of sight
			//to it, from both the shooter and the target, is clear of the ship collider.
			
			float betterAngle = angles.minAngle;
			
			Vector2 relativelyHighEnemy = targetPos - originPos;
			float originalLaunchAngle = Vector2.Angle(new Vector2(-1,0), relativelyHighEnemy.normalized) * Mathf.Deg2Rad;
			
			bool highEnough = false;
			Vector2 targetPosCalc = targetPos;
			// The test point starts halfway along x between shooter and target, at the target's
			// height.
			targetPosCalc.x -= relativelyHighEnemy.x / 2;
			Vector2 distVecCalc = targetPosCalc - originPos;
			while (!highEnough)
			{
				highEnough = true;
				//check the line of sight from the shooter to the calculated point
				RaycastHit2D[] hits = Physics2D.RaycastAll(originPos, distVecCalc.normalized);
				foreach (RaycastHit2D hitCheck in hits)
				{
					if (hitCheck.collider == APBattleStage.GetInstance().ShipCollider)
					{
						float distToCalcTargetSqr = distVecCalc.magnitude; 
						float distToPirateColl = (hitCheck.point - originPos).magnitude;
						if (distToCalcTargetSqr > distToPirateColl)
						{
							highEnough = false;
						}
					}
				}
				
				//check the line of sight from the target to the calculated point
				distVecCalc = targetPosCalc - targetPos;
				hits = Physics2D.RaycastAll(targetPos, distVecCalc.normalized);
				foreach (RaycastHit2D hitCheck in hits)
				{
					if (hitCheck.collider == APBattleStage.GetInstance().ShipCollider)
					{
						float distToCalcTargetSqr = distVecCalc.magnitude; 
						float distToPlayerColl = (hitCheck.point - targetPos).magnitude;
						if (distToCalcTargetSqr > distToPlayerColl)
						{
							highEnough = false;
						}
					}
				}
				
				//if we need to do a recalculation, see if we need to go higher and repeat
				if (!highEnough)
				{
					// Raising in 0.01 steps repeats two full raycasts per step, so a high ship
					// collider means many casts in one frame.
					targetPosCalc.y += .01f;
				}
				
				distVecCalc = targetPosCalc - originPos;
			}
			float newLaunchAngle = Vector2.Angle(new Vector2(-1,0), distVecCalc.normalized) * Mathf.Deg2Rad;
			
			//adjust the min angle by how much higher the calculated point is than the original target
			float deltaAngle = newLaunchAngle - originalLaunchAngle;
			// The extra climb to the cleared point is added to the lowest reaching angle; e.g. a
			// 10 degree climb on a 30 degree minimum gives 40, capped at maxAngle.
			betterAngle += deltaAngle;
			if (betterAngle > angles.maxAngle)
			{
				betterAngle = angles.maxAngle;
			}
			initialVelocity = SeldeTorCharacter.CalculateVelocityGivenAngle(originPos,targetPos, betterAngle);
		}
		
		LaunchProjectile(initialVelocity);
	}
	
	
	

		

        protected override void OnHPZero()
        {
            if (RewardManager.Instance.ShouldPirateDropLoot(indexOnTeam))
             {
                Singleton<BattleHudController>.Instance.SpawnFlyingLoot(this);
             }
            base.OnHPZero();
        }

	
	public override int ApplyDamage (int damage, SeldeTorWeapon weapon, bool updateModel = true, bool isCharacter = true)
	{
		// isCharacter is not forwarded, so the base call always gets its default for that
		// argument.
		int rv = base.ApplyDamage(damage, weapon, updateModel);
		
		if(weapon != null)
		{
			Singleton<SeldeTor>.Instance.ReportEnemyHit();
		}
		
		return rv;
	}
}
