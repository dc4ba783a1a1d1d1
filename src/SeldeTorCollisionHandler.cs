using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns contacts into damage: a projectile or explosion hitting a destructible or character, a destructible
/// hitting another or the level, and a hit on a settled projectile that sets it off. Damage goes through
/// SeldeTorDestructible.QueueDamage, so SeldeTor applies it.
/// </summary>
public static class SeldeTorCollisionHandler
{
	public enum CollisionResult
	{
		NoCollision,
		Damaged,
		Detonated
	}

	/// <summary>
	/// Damaging hits made so far by each projectile, checked against its BounceCount.
	/// </summary>
	private static Dictionary<SeldeTorProjectile, int> g_hitCounts = new Dictionary<SeldeTorProjectile, int>();

	/// <summary>
	/// Forgets the hits of earlier projectiles.
	/// </summary>
	public static void Init()
	{
		g_hitCounts.Clear();
	}

	/// <summary>
	/// A projectile or explosion hits a destructible or character. The damage is the attacker's attack (the
	/// shooter's, else the one saved at launch times the stage's DestructibleAttackMult) times the shot's
	/// DamagePercent, times NonProjectileCollisionDamagePercent when a collider that is not the projectile's
	/// made the contact, times the weapon's multiplier for the target's material, less a character's defence.
	/// A projectile deals it on its first hit and on up to BounceCount bounces after (a negative count has no
	/// limit); explosions are not counted.
	/// </summary>
	public static CollisionResult HandleCollision(SeldeTorProjectile projectile, SeldeTorDestructible target, Vector2 relativeVelocity, Collider2D hitCollider, bool isProjectileCollider)
	{
		if (target.IsDestroyed())
		{
			return CollisionResult.NoCollision;
		}

		WeaponPhysicsData physics = projectile.weaponPhysics;
		if (physics != null && physics.BounceCount >= 0 && !(projectile is SeldeTorExplosion))
		{
			int hits;
			g_hitCounts.TryGetValue(projectile, out hits);
			if (hits > physics.BounceCount)
			{
				return CollisionResult.NoCollision;
			}
			g_hitCounts[projectile] = hits + 1;
		}

		float damage = (projectile.character != null) ? projectile.character.Attack : projectile.GetSavedAttack() * DestructibleAttackMult();
		damage *= projectile.DamagePercent / 100.0f;
		if (physics != null)
		{
			if (!isProjectileCollider)
			{
				damage *= physics.NonProjectileCollisionDamagePercent / 100.0f;
			}
			damage *= physics.GetMaterialDamageMultiplier(target.objectMaterial);
		}

		target.QueueDamage((int)damage - Defense(target), projectile.weapon, projectile.gameObject);
		return CollisionResult.Damaged;
	}

	/// <summary>
	/// A projectile or explosion hits a settled projectile that can be set off: it detonates.
	/// </summary>
	public static CollisionResult HandleCollision(SeldeTorProjectile projectile, SeldeTorProjectile other, Vector2 relativeVelocity, Collider2D hitCollider, bool isProjectileCollider)
	{
		return Detonate(other);
	}

	/// <summary>
	/// A destructible hits a settled projectile that destructibles can set off: it detonates.
	/// </summary>
	public static CollisionResult HandleCollision(SeldeTorDestructible destructible, SeldeTorProjectile projectile, Vector2 relativeVelocity)
	{
		return Detonate(projectile);
	}

	/// <summary>
	/// The hitter, fast enough for the target's minDamageVelocity, deals its data's Attack times the stage's
	/// DestructibleAttackMult, times its vsDestructible unless a character is hit, less a character's defence.
	/// Less than one point is no hit.
	/// </summary>
	public static CollisionResult HandleCollision(SeldeTorDestructible target, SeldeTorDestructible hitter, Vector2 relativeVelocity)
	{
		if (hitter.destructibleData == null)
		{
			return CollisionResult.NoCollision;
		}
		float damage = hitter.destructibleData.Attack * DestructibleAttackMult();
		if (!(target is SeldeTorCharacter))
		{
			damage *= hitter.destructibleData.vsDestructible;
		}
		return QueueImpact(target, (int)damage - Defense(target), hitter.gameObject);
	}

	/// <summary>
	/// A destructible hits the level or another plain object: its mass times the impact speed times its own
	/// vsDestructible. Less than one point is no hit.
	/// </summary>
	public static CollisionResult HandleCollision(SeldeTorDestructible target, GameObject other, Vector2 relativeVelocity)
	{
		if (target.destructibleData == null || target.rigidbody2D == null)
		{
			return CollisionResult.NoCollision;
		}
		float damage = target.rigidbody2D.mass * relativeVelocity.magnitude * target.destructibleData.vsDestructible;
		return QueueImpact(target, (int)damage - Defense(target), other);
	}

	private static CollisionResult QueueImpact(SeldeTorDestructible target, int damage, GameObject damager)
	{
		if (damage < 1 || target.IsDestroyed())
		{
			return CollisionResult.NoCollision;
		}
		target.QueueDamage(damage, null, damager);
		return CollisionResult.Damaged;
	}

	private static CollisionResult Detonate(SeldeTorProjectile projectile)
	{
		if (projectile == null)
		{
			return CollisionResult.NoCollision;
		}
		projectile.Detonate(projectile.destroyWhenDetonated);
		return CollisionResult.Detonated;
	}

	private static int Defense(SeldeTorDestructible target)
	{
		SeldeTorCharacter character = target as SeldeTorCharacter;
		return (character != null) ? character.Defense : 0;
	}

	private static float DestructibleAttackMult()
	{
		QuestData quest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
		return (quest != null) ? quest.DestructibleAttackMult : 1.0f;
	}
}
