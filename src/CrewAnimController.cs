using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sets the pirates' Animator parameters (the one-shot bools AGBattleAnimState clears again once their
/// state plays), plays the sounds that go with them, and hands out each weapon group's animator controller.
/// </summary>
public class CrewAnimController
{
	private static CrewAnimController _instance;

	public static CrewAnimController GetInstance()
	{
		if (_instance == null)
		{
			_instance = new CrewAnimController();
		}
		return _instance;
	}

	/// <summary>
	/// Loads "Anim/" + the weapon group; a blank controller named after the group stands in when the art is
	/// missing.
	/// </summary>
	public RuntimeAnimatorController GetWeaponAnimController(string weaponGroup)
	{
		RuntimeAnimatorController controller = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Anim/" + weaponGroup) as RuntimeAnimatorController;
		if (controller == null)
		{
			controller = new RuntimeAnimatorController();
			controller.name = weaponGroup;
		}
		return controller;
	}

	public RuntimeAnimatorController GetWeaponAnimController(GearData weapon)
	{
		return GetWeaponAnimController(weapon.Group);
	}

	public void PlayPulloutAnim(Animator anim, AudioClip sound)
	{
		Play(anim, "PullOut", sound);
	}

	public void PlayShootReadyAnim(Animator anim, AudioClip sound)
	{
		Play(anim, "PullOut", sound);
	}

	public void PlayAnimingAnim(Animator anim, AudioClip sound)
	{
		Play(anim, "Aim", sound);
	}

	/// <summary>
	/// Plays the shot with its sound and grunt, and the weapon's muzzle FX at its attach point, turned along
	/// the launch direction.
	/// </summary>
	public void PlayShootAnim(Animator anim, AudioClip shootSound, GameObject shootFX, AudioClip grunt, SeldeTorWeapon weapon, Vector2 direction)
	{
		Play(anim, "Shoot", shootSound);
		PlaySound(grunt);
		if (shootFX != null && weapon != null)
		{
			Transform root = (weapon.shootFXAttachPoint != null) ? weapon.shootFXAttachPoint : weapon.transform;
			float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
			SLOTGame.InstantiateFX(shootFX, root.position, Quaternion.Euler(0, 0, angle));
		}
	}

	public void PlayHitReaction(Animator anim)
	{
		Play(anim, "HitReaction", null);
	}

	public void PlayDeathAnim(Animator anim)
	{
		Play(anim, "Death", null);
	}

	public void PlayFallAnim(Animator anim)
	{
		Play(anim, "Fall", null);
	}

	public void PlayLandAnim(Animator anim)
	{
		Play(anim, "Land", null);
	}

	public void PlaySplatAnim(Animator anim, AudioClip sound)
	{
		Play(anim, "Splat", sound);
	}

	/// <summary>
	/// The living characters cheer; see the Animator overload.
	/// </summary>
	public void PlayVictoryAnim(SeldeTorCharacter[] characters, bool varied)
	{
		List<Animator> anims = new List<Animator>();
		foreach (SeldeTorCharacter character in characters)
		{
			if (character != null && character.currentHP > 0 && character.Anim != null)
			{
				anims.Add(character.Anim);
			}
		}
		PlayVictoryAnim(anims, varied);
	}

	/// <summary>
	/// Sets VictoryVariation, which picks the Victory1..4 state: a random one each when varied, else the first.
	/// </summary>
	public void PlayVictoryAnim(List<Animator> anims, bool varied)
	{
		foreach (Animator anim in anims)
		{
			anim.SetInteger("VictoryVariation", varied ? Random.Range(1, 5) : 1);
		}
	}

	/// <summary>
	/// A disabled Animator counts as none (SeldeTorDestructible.Awake), so a missing one only skips the bool.
	/// </summary>
	private void Play(Animator anim, string parameter, AudioClip sound)
	{
		if (anim != null)
		{
			anim.SetBool(parameter, true);
		}
		PlaySound(sound);
	}

	private void PlaySound(AudioClip sound)
	{
		if (sound != null)
		{
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(sound);
		}
	}
}
