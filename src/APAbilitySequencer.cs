/*
 * Plays a staged ability cutscene: it locks UI input, pulses the caster's animator, tweens the
 * main game camera toward the caster, and shows a name and icon banner seen through this object's
 * own camera. It then runs one of three effect coroutines, chosen by the ability's FX type, and
 * finally restores the camera, tells AbilityProcessor the ability is finished and unlocks input.
 * The first instance to wake is kept as the shared instance. Camera tweens are attached to the
 * main game camera once the game reaches Ready, or on the first cast if that comes earlier. The
 * sequence shares saved camera values, the per-target base-label objects and an in-action flag
 * that callers can poll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class APAbilitySequencer : MonoBehaviour {

	/// <summary>
	/// Seconds taken by the zoom toward the caster; the shield effect uses half of it.
	/// </summary>
	public float transitionTime = 0.7f;
	public GameObject startFXPrefab;
	public GameObject flashFXPrefab;
	public GameObject lineFX;
	public GameObject textFX;
	public AudioClip textFXSound;
	
	public UITexture abilityIcon;
	public UITexture abilityIconGlow;
	public MeshRenderer abilityLine;
	
	public GameObject basePropertyPrefab;
	
	public Camera mainGameCam;
	/// <summary>
	/// Used only by the parameterless StartAbilityAction, which fills these from the player
	/// characters when they are left empty.
	/// </summary>
	public SeldeTorCharacter debugAbilityCaster = null;
	public List<SeldeTorCharacter> debugAbilityTargets = new List<SeldeTorCharacter>();
	/// <summary>
	/// Tween components added to the main game camera by AbilityInit; every PlayCamera* call reuses
	/// them, so they must exist before a cast zooms.
	/// </summary>
	TweenOrthoSize tweenOrtho;
	TweenPosition tweenPos;
	public bool debugTriggerAbility = false;
	public float orthoSizeWhenZoom = 10.0f;
	
	/// <summary>
	/// Filled by TriggerCrewFX with one entry per character target, null included, so
	/// baseObjects[i] stays paired with targets[i].
	/// </summary>
	List<GameObject> baseObjects = new List<GameObject>();
	/// <summary>
	/// Camera position and zoom restored at the end of every cast; TriggerAbility only overwrites
	/// them when the caster is not player-controlled, otherwise the values already stored are
	/// reused.
	/// </summary>
	public Vector3 originalPos = Vector3.zero;
	public float originalOrtho = 0.0f;
	public Vector3 lastPos = Vector3.zero;
	public float lastOrtho = 0.0f;
	/// <summary>
	/// True from the first step of TriggerAbility until its last.
	/// </summary>
	bool mAbilityInAction = false;
	/// <summary>
	/// Keeps Update from calling AbilityInit more than once.
	/// </summary>
	bool setupDone = false;
	
	// Singleton access
	private static APAbilitySequencer g_abilitySequencer = null;
	
	/// <summary>
	/// Later instances do not replace the first, and GetInstance returns null until some instance
	/// has woken.
	/// </summary>
	void Awake()
	{
		if (g_abilitySequencer == null)
		{
			g_abilitySequencer = this;
		}
	}

	public static APAbilitySequencer GetInstance (){
		return g_abilitySequencer;
	}

	/// <summary>
	/// Both tweens start disabled; PlayCameraResetForward configures and starts them when needed.
	/// </summary>
	void AbilityInit()
	{
		mainGameCam = Singleton<SeldeTorCamera>.Instance.camera;
		tweenOrtho = mainGameCam.gameObject.AddComponent<TweenOrthoSize>();
		tweenOrtho.enabled = false;
		tweenPos = mainGameCam.gameObject.AddComponent<TweenPosition>();
		tweenPos.enabled = false;
	}
		
	void Start()
	{
	}
	
	/// <summary>
	/// Debug entry point: the caster defaults to the first player character and the targets to the
	/// caster plus the second and third, so at least three player characters must exist. It then
	/// plays the ability named "Healing".
	/// </summary>
	public void StartAbilityAction()
	{
		if (debugAbilityCaster == null)
		{
			debugAbilityCaster = Singleton<SeldeTor>.Instance.PlayerCharacters[0];
		}
		if (debugAbilityTargets.Count == 0)
		{
			debugAbilityTargets.Add(debugAbilityCaster);
			debugAbilityTargets.Add(Singleton<SeldeTor>.Instance.PlayerCharacters[1]);
			debugAbilityTargets.Add(Singleton<SeldeTor>.Instance.PlayerCharacters[2]);
		}
		AbilityData data = AbilityDataManager.Instance.GetData("Healing");
		StartAbilityAction(data, debugAbilityCaster, debugAbilityTargets);
	}
	
	/// <summary>
	/// Passes Vector3.zero as the shield position, so shield or pull abilities started here are
	/// centred on the world origin.
	/// </summary>
	public void StartAbilityAction(AbilityData ability, SeldeTorCharacter source, List<SeldeTorCharacter> targets)
	{
		StartCoroutine(TriggerAbility(ability, source, targets, Vector3.zero));
	}
	
	public void StartAbilityAction(AbilityData ability, SeldeTorCharacter source, List<SeldeTorCharacter> targets, Vector3 shieldPos)
	{
		StartCoroutine(TriggerAbility(ability, source, targets, shieldPos));
	}

	/// <summary>
	/// Character targets are passed as null, which sends the Crew branch to the destructible list.
	/// </summary>
	public void StartAbilityAction(AbilityData ability, SeldeTorCharacter source, List<SeldeTorDestructible> targets)
	{
		StartCoroutine(TriggerAbility(ability, source, null, Vector3.zero, targets));
	}

	/// <summary>
	/// Runs in phases separated by yields: start FX and zoom, banner, flash, cleanup, type-specific
	/// effect, restore. Input stays locked for the whole run, except where TriggerAreaFX unlocks it
	/// early.
	/// </summary>
	IEnumerator TriggerAbility(AbilityData ability, SeldeTorCharacter source, List<SeldeTorCharacter> targets, Vector3 shieldPos, List<SeldeTorDestructible> targetsDest = null)
	{
		UICamera.LockInput();
		mAbilityInAction = true;
		Component[] meshes = null;
		
		Animator anim = source.Anim;
		// The trigger value is set for one frame and reset to 0 after the next yield, so the
		// animator sees it as a single pulse.
		anim.SetInteger("AbilityTrigger", ability.AnimTrigger);
		anim.speed = 1.0f;

		// Start FX sits 1.5 units above the caster and 5 units toward the camera on z.
		Vector3 startFXpos = new Vector3(source.transform.position.x, source.transform.position.y + 1.5f, source.transform.position.z - 5.0f);
		SLOTGame.InstantiateFX(startFXPrefab, startFXpos, Quaternion.Euler(Vector3.zero));
		yield return null;
		
		if (source != null && anim != null)
		{
			anim.SetInteger("AbilityTrigger", 0);
			
			// Freezes the game camera and touch input so the tweens alone move the camera.
			StopAPCamera(true);
			
			if (mainGameCam == null)
			{	
				AbilityInit();
			}
			
			if (source.IsPlayerControlled() == false)
			{
				originalPos = mainGameCam.transform.position;
				originalOrtho = mainGameCam.orthographicSize;
			}	
			
			// Keeps the saved z and centres 4 units above the caster; a caster at (10, 2, 0) with
			// a saved z of -20 gives (10, 6, -20).
			Vector3 cameraDest = new Vector3(source.transform.position.x, source.transform.position.y + 4.0f, originalPos.z);
			PlayCameraTweenPos(tweenPos, mainGameCam.transform.position, cameraDest, transitionTime);
			PlayCameraTweenOrtho(tweenOrtho, mainGameCam.orthographicSize, orthoSizeWhenZoom, transitionTime);
	
			// One second outlasts the default 0.7 s transition, so the zoom completes before the
			// banner.
			yield return new WaitForSeconds(1.0f);
		}
		
		if (source != null && anim != null)
		{
			// Moves this object, which carries the banner camera, 5 right, 3.5 up and 10 back from
			// the caster.
			Vector3 pos = new Vector3(source.transform.position.x + 5.0f, source.transform.position.y + 3.5f, source.transform.position.z - 10.0f);
			transform.position = pos;
	
			// Near-freezes the caster's animation while the banner is shown; speed returns to 1
			// during cleanup.
			anim.speed = 0.01f;
			
			// The caster's renderers move to the "AbilityAction" layer so the banner camera draws
			// them; cleanup puts them on "Default", whatever layer they had before.
			meshes = anim.gameObject.GetComponentsInChildren<Renderer>();
			foreach (Component m in meshes)
			{
				m.gameObject.layer = LayerMask.NameToLayer("AbilityAction");
			}
			
			gameObject.camera.enabled = true;
			lineFX.SetActive(true);
			textFX.SetActive(true);
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(textFXSound);
			Color abilityColor = Singleton<SeldeTor>.Instance.GetColorFromJson(ability.BasePropertyColor);
			abilityLine.sharedMaterial.SetColor("_TintColor", abilityColor);

			UILabel[] labels = textFX.GetComponentsInChildren<UILabel>(true);
			foreach (UILabel lb in labels)
			{
				lb.text = ability.Name;
				// The outline colour is the ability colour blended 70% toward black.
				lb.effectColor = Color.Lerp(abilityColor, Color.black, 0.7f);
			}
				
			SQUtils.SetTexture(abilityIcon.gameObject, "VFX/Textures/" + ability.IconSpriteName);
			SQUtils.SetTexture(abilityIconGlow.gameObject, "VFX/Textures/" + ability.IconSpriteName + "_Glow");
			abilityIcon.color = abilityColor;
			
			yield return new WaitForSeconds(0.5f);
		}

		if (source != null && anim != null)
		{
			transform.InstantiateAsChild(flashFXPrefab.transform);
			
			yield return new WaitForSeconds(1.0f);
		}
		
		// Cleanup runs even when the phases above were skipped, so the banner objects are always
		// hidden.
		gameObject.camera.enabled = false;
		lineFX.SetActive(false);
		textFX.SetActive(false);

		if (anim != null)
		{
			anim.speed = 1.0f;
		}
		
		// meshes stays null if the banner phase was skipped, and a renderer can be destroyed
		// during the waits, hence both checks.
		if (meshes != null)
		{
			foreach (Component m in meshes)
			{
				if (m != null)
				{
					m.gameObject.layer = LayerMask.NameToLayer("Default");
				}
			}
		}
		
		
		if (source != null && anim != null)
		{
			// Abilities whose FX type matches none of these branches skip straight to the restore
			// steps.
			if (ability.FXType == AbilityFXType.Area)
			{
				yield return StartCoroutine(TriggerAreaFX(source, ability));
			}
			else if (ability.FXType == AbilityFXType.Shield || ability.FXType == AbilityFXType.Pull)
			{
				yield return StartCoroutine(TriggerShieldFX(ability, shieldPos));
			}
			else if (ability.FXType == AbilityFXType.Crew)
			{
				// Characters are used only when no destructible list was given; otherwise the
				// destructible list is used, and if both are null the crew effect only waits.
				if (targets != null && targetsDest == null)
				{
					yield return StartCoroutine(TriggerCrewFX(targets, ability));
				}
				else
				{
					yield return StartCoroutine(TriggerCrewFX(null, ability, targetsDest));
				}
			}
		}
		
		// Releases the camera before moving it back. The in-action flag is cleared last, so
		// pollers see the ability as busy until input is unlocked.
		StopAPCamera(false);
		
		Singleton<SeldeTorCamera>.Instance.MoveCameraTo(originalPos);
		Singleton<SeldeTorCamera>.Instance.ZoomCameraTo(originalOrtho);

		AbilityProcessor.Instance.FinishAbility();
		
		UICamera.UnlockInput();
		
		mAbilityInAction = false;
	}
	
	public bool IsAbilityInAction()
	{
		return mAbilityInAction;
	}
	
	Vector3 FindSafeSpawnPosition(int layer, Vector3 p, float radius = 0)
	{
		Camera mainCamera = NGUITools.FindCameraForLayer(layer);
		if (mainCamera != null)
		{
			Vector3 sp = mainCamera.WorldToScreenPoint(p);
			sp.z = mainCamera.nearClipPlane;
			
			float targetRaiseAmount = 5.0f;
			Vector3 safeFeetAdjustment = new Vector3(0f, targetRaiseAmount, 0f);
			// Converts a 5-unit world rise into a screen-space offset, measured against the
			// projection of the world origin.
			safeFeetAdjustment = mainCamera.WorldToScreenPoint(safeFeetAdjustment) - mainCamera.WorldToScreenPoint(Vector3.zero);
	
			Ray ray = mainCamera.ScreenPointToRay(sp);
			RaycastHit hit;
			
			// At most five raycasts; while one hits the world layer mask, the screen point is
			// raised by that offset and the ray is recast.
			int limitCounter = 5;
			while (limitCounter > 0)
			{
				limitCounter--;
	
				if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, Singleton<SeldeTor>.Instance.worldLayerMask))
				{
					break;
				}
				
				sp += safeFeetAdjustment;
				ray = mainCamera.ScreenPointToRay(sp);
			}
		}
		
		return p;
	}

	/// <summary>
	/// Pans to pos and zooms from orthoSizeWhenZoom to 10 over half the transition time, then
	/// spawns the ability FX at pos with z fixed at -2.
	/// </summary>
	IEnumerator TriggerShieldFX(AbilityData ability, Vector3 pos)
	{
		float x = pos.x;
		float y = pos.y;
		Vector3 cameraDest = new Vector3(x, y, mainGameCam.transform.position.z);
		PlayCameraTweenPos(tweenPos, mainGameCam.transform.position, cameraDest, transitionTime / 2.0f);
		PlayCameraTweenOrtho(tweenOrtho, orthoSizeWhenZoom, 10.0f, transitionTime / 2.0f);
		
		yield return new WaitForSeconds(1.0f);

		pos = new Vector3(pos.x, pos.y, -2.0f);

		GameObject fxObj = SLOTGame.InstantiateFX(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("VFX/" + ability.AbilityFX), pos, Quaternion.Euler(Vector3.zero)) as GameObject;
		SeldeTorAbilityFXShield fxShieldScript = fxObj.GetComponent<SeldeTorAbilityFXShield>();
		CircleCollider2D fxShieldCol = fxObj.GetComponent<CircleCollider2D>();
		// The collider and the shield script share one radius taken from the ability data.
		fxShieldCol.radius = fxShieldScript.radius = ability.ShieldRadius;
		// Ownership comes from AbilityProcessor's current user, not from a parameter.
		fxShieldScript.isPlayerControlled = AbilityProcessor.Instance.User.IsPlayerControlled();
		fxShieldScript.duration = ability.Duration;
	
		ParticleSystem fxParticleSys = fxObj.GetComponentInChildren<ParticleSystem>();
		if (fxParticleSys != null)
		{
			// Scales particle size by the shield diameter; a start size of 1 with radius 3 becomes
			// 6.
			fxParticleSys.startSize *= (ability.ShieldRadius * 2.0f);
		}
		
		// The sound is optional and is skipped when no clip loads from the path.
		AudioClip clip = Resources.Load("Sounds_Ability/" + ability.AbilitySFX) as AudioClip;
		if (clip != null)
		{
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(clip);
		}
		
		PrintFryingLabel(fxObj, ability);
		
		yield return new WaitForSeconds(1.0f);
	}
	
	/// <summary>
	/// Builds a drop area from the opposing side's stage object and characters, and rains
	/// RainAmount spawned effects across its width.
	/// </summary>
	IEnumerator TriggerAreaFX(SeldeTorCharacter source, AbilityData ability)
	{
		// get the bounding box
		Bounds ret = new Bounds();
		GameObject targetObj = null;
		// A player caster targets the opponent's stage position in PvP, or else the enemy
		// building; an enemy caster targets the P1 position.
		if (source.IsPlayerControlled())
		{
			if (PlayerInfoScript.GetInstance().InPvpMatch())
			{
				targetObj = APBattleStage.GetInstance().P2POS.gameObject;
			}
			else
			{
				targetObj = APBattleStage.GetInstance().enemyBuilding;
			}
		}
		else
		{
			targetObj = APBattleStage.GetInstance().P1POS.gameObject;
		}
		
		Renderer[] rends = targetObj.GetComponentsInChildren<Renderer>();
		List<GameObject> objects = new List<GameObject>();
		foreach (Renderer r in rends)
		{
			objects.Add(r.gameObject);
		}
		
		SeldeTor seldetor = Singleton<SeldeTor>.Instance;
		// The characters added to the area are those on the side opposite the caster.
		SeldeTorCharacter[] characters = (source != null && source.IsPlayerControlled() == false) ? seldetor.PlayerCharacters : seldetor.EnemyCharacters;
		Vector3 characterCenter = Vector3.zero;
		int charCount = 0;
		if (characters != null)
		{
			foreach (SeldeTorCharacter c in characters)
			{
				if (c != null)
				{
					objects.Add(c.gameObject);
					characterCenter += c.transform.position;
					charCount++;
				}
			}
			
			if (charCount > 0)
			{
				characterCenter /= charCount;
			}
		}
		
		ret = GetBoundsFromTargets(objects);

		// Releases the camera so the side zoom can run, relocks it after one second, and unlocks
		// UI input before the rain starts.
		StopAPCamera(false);

		if (source.IsPlayerControlled())
		{
			seldetor.ZoomOnEnemies();
		}
		else
		{
			seldetor.ZoomOnPlayers();
		}
		
		// A player caster whose weapon group is "Barrel" gets the finger display, hidden again
		// after the extra 3 s wait at the end.
		if (source != null && source.pirateData.Weapon.Group == "Barrel" && source.IsPlayerControlled())
		{
			Singleton<BattleHudController>.Instance.AbilityFingerDisplay.gameObject.SetActive(true);
		}
		
		yield return new WaitForSeconds(1.0f);

		StopAPCamera(true);
		
		UICamera.UnlockInput();

		// When the prefab spawns a projectile, that projectile's settings decide whether each
		// spawn faces its direction of travel.
		GameObject prefab = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("VFX/" + ability.Prefab) as GameObject;
		if (prefab != null)
		{
			SeldeTorAbilityFXSpawnProjectile spawnProjectile = prefab.GetComponent<SeldeTorAbilityFXSpawnProjectile>();
			
			Vector2 forwardAxis = Vector2.zero;
			bool faceDir = false;
			if (spawnProjectile != null)
			{
				GameObject projectilePrefab = spawnProjectile.GetProjectilePrefab();
				if (projectilePrefab != null)
				{
					SeldeTorProjectile projectile = projectilePrefab.GetComponent<SeldeTorProjectile>();
					if (projectile != null)
					{
						faceDir = projectile.faceDirectionOfTravel;
						forwardAxis = projectile.forwardAxis;
					}
				}
			}
			
			// One spawn every 0.2 s. With bounds x from -4 to 6 and max.y 3, x falls in [-4, 6]
			// and y in [3, 13], with z fixed at -2.
			for (int i = 0; i < ability.RainAmount; ++i)
			{
				if (source == null)
				{
					break;
				}
				
				float x = Random.Range(ret.min.x, ret.max.x);
				float y = Random.Range(0.0f, 10.0f);
				Vector3 randomPos = new Vector3(x, y + ret.max.y, -2.0f);
				
				Vector3 randomRot = Vector3.zero;
				// A forward axis of (0, 1) gives 90° and a z rotation of 180, and (1, 0) gives
				// 270. Otherwise the integer Random.Range picks a whole angle from 0 to 359.
				if (faceDir && (forwardAxis.x != 0 || forwardAxis.y != 0))
				{
					float angle = Mathf.Atan2(forwardAxis.y, forwardAxis.x) * Mathf.Rad2Deg;
					randomRot = new Vector3(0, 0, 270 - angle);
				}
				else
				{
					randomRot = new Vector3(0, 0, Random.Range(0, 360));
				}
				randomPos = FindSafeSpawnPosition(source.gameObject.layer, randomPos);
				GameObject fxObj = SLOTGame.InstantiateFX(prefab, randomPos, Quaternion.Euler(randomRot)) as GameObject;
				if (fxObj != null)
				{
					SeldeTorAbilityFX fx = fxObj.GetComponent(typeof(SeldeTorAbilityFX)) as SeldeTorAbilityFX;
					if (fx != null)
					{
						// Gives the spawned effect its caster.
						fx.source = source;
					}
				}
				
				yield return new WaitForSeconds(0.2f);
			}
		}
		
		if (source != null)
		{
			if (source.pirateData.Weapon.Group == "Barrel")
			{
				yield return new WaitForSeconds(3.0f);
				
				Singleton<BattleHudController>.Instance.AbilityFingerDisplay.gameObject.SetActive(false);
			}
			else
			{
				yield return new WaitForSeconds(1.0f);
			}
		}
	}

	/// <summary>
	/// Zooms on enemies when the first character target is not player-controlled or when
	/// destructibles are given, and on players otherwise. Character targets get base-value panels
	/// first, then, one by one, the ability FX, ProcessAbility and a refreshed base label;
	/// destructibles skip the panels.
	/// </summary>
	IEnumerator TriggerCrewFX(List<SeldeTorCharacter> targets, AbilityData ability, List<SeldeTorDestructible> targetsDest = null)
	{
		StopAPCamera(false);
		
		// zoom on the affected barrels/enemies
		bool targetsToZoom = (targets != null && targets.Count >= 1 || targetsDest != null && targetsDest.Count >= 1);
		if (targetsToZoom)
		{
			if (targets != null && targets.Count >= 1 && targets[0].IsPlayerControlled() == false)
			{
				Singleton<SeldeTor>.Instance.ZoomOnEnemies();
			}
			else if (targetsDest != null && targetsDest.Count >= 1)
			{
				Singleton<SeldeTor>.Instance.ZoomOnEnemies();
			}
			else
			{
				Singleton<SeldeTor>.Instance.ZoomOnPlayers();
			}
		}
		
		yield return new WaitForSeconds(1.0f);
		
		StopAPCamera(true);
		
		baseObjects.Clear();
		
		if (targets != null)
		{
			foreach (SeldeTorCharacter target in targets)
			{
				GameObject fxObj = null;
				if (target != null)
				{
					fxObj = SLOTGame.InstantiateFX(basePropertyPrefab, target.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
					PrintBaseLabel(FindLabel(fxObj, "Base"), FindLabel(fxObj, "PropertyName"), target, ability);
				}
	
				// A null is added for a null target so the indexes stay aligned for the second
				// pass.
				baseObjects.Add(fxObj);
			}
		}
		
		yield return new WaitForSeconds(0.5f);
		
		if (targets != null)
		{
			for (int i = 0; i < targets.Count; ++i)
			{
				SeldeTorCharacter target = targets[i];
				if (target != null)
				{
					GameObject fxObj = SLOTGame.InstantiateFX(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("VFX/" + ability.AbilityFX), target.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
					UITexture[] textures = fxObj.GetComponentsInChildren<UITexture>();
					foreach (UITexture tx in textures)
					{
						// Children whose names end in "_Glow" get the glow texture; the others get
						// the icon and the ability tint.
						if (tx.name.EndsWith("_Glow"))
						{
							SQUtils.SetTexture(tx.gameObject, "VFX/Textures/" + ability.IconSpriteName + "_Glow");
						}
						else
						{
							SQUtils.SetTexture(tx.gameObject, "VFX/Textures/" + ability.IconSpriteName);
							tx.color = Singleton<SeldeTor>.Instance.GetColorFromJson(ability.BasePropertyColor);
						}
					}
					
					// The base label below is read after this call, so it shows the value as it
					// stands once the ability is processed.
					AbilityProcessor.Instance.ProcessAbility(target);
	
					AudioClip clip = Resources.Load("Sounds_Ability/" + ability.AbilitySFX) as AudioClip;
					if (clip != null)
					{
						SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(clip);
					}
	
					PrintFryingLabel(fxObj, ability);
					// The null second label leaves the property name from the first pass in place.
					UILabel lb = FindLabel(baseObjects[i], "Base");
					PrintBaseLabel(lb, null, target, ability);
					
					yield return new WaitForSeconds(0.5f);
				}
			}
			
			yield return new WaitForSeconds(1.0f);
		}
		else if(targetsDest != null)
		{
			for (int i = 0; i < targetsDest.Count; ++i)
			{
				SeldeTorDestructible target = targetsDest[i];
				if (target != null)
				{
					GameObject fxObj = SLOTGame.InstantiateFX(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("VFX/" + ability.AbilityFX), target.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
					UITexture[] textures = fxObj.GetComponentsInChildren<UITexture>();
					foreach (UITexture tx in textures)
					{
						if (tx.name.EndsWith("_Glow"))
						{
							SQUtils.SetTexture(tx.gameObject, "VFX/Textures/" + ability.IconSpriteName + "_Glow");
						}
						else
						{
							SQUtils.SetTexture(tx.gameObject, "VFX/Textures/" + ability.IconSpriteName);
							tx.color = Singleton<SeldeTor>.Instance.GetColorFromJson(ability.BasePropertyColor);
						}
					}
					
					AbilityProcessor.Instance.ProcessAbility(target);
	
					AudioClip clip = Resources.Load("Sounds_Ability/" + ability.AbilitySFX) as AudioClip;
					if (clip != null)
					{
						SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(clip);
					}
	
					// Destructibles get only the effect text, with no base label.
					PrintFryingLabel(fxObj, ability);
					
					yield return new WaitForSeconds(0.5f);
				}
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// true freezes the game camera and disables camera and character touch input; false restores
	/// all three.
	/// </summary>
	void StopAPCamera(bool enable)
	{
		Singleton<SeldeTorCamera>.Instance.stopGameCamera = enable;
		Singleton<SeldeTorCamera>.Instance.DisableInput = enable;
		SeldeTorCharacterTouchControl.DisableInput = enable;
	}
	
	/// <summary>
	/// Fills "&lt;val&gt;" in DisplayText with the processor's value string, so "Heals &lt;val&gt;"
	/// with "25" becomes "Heals 25"; every label under fxObj gets that text and the ability colour.
	/// </summary>
	void PrintFryingLabel(GameObject fxObj, AbilityData ability)
	{
		string msg;
		string abilityString = AbilityProcessor.Instance.GetAbilityValue(ability);
		msg = ability.DisplayText.Replace("<val>", abilityString);
		
		UILabel[] lbs = fxObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel lb in lbs)
		{
			lb.text = msg;
			lb.color = Singleton<SeldeTor>.Instance.GetColorFromJson(ability.BasePropertyColor);
		}
	}
	
	/// <summary>
	/// Returns the first child label, in GetComponentsInChildren order, whose name contains str (a
	/// case-sensitive match), or null when none matches.
	/// </summary>
	UILabel FindLabel(GameObject obj, string str)
	{
		UILabel ret = null;
		
		UILabel[] lbs  = obj.GetComponentsInChildren<UILabel>();
		foreach (UILabel lb in lbs)
		{
			if (lb.name.Contains(str))
			{
				ret = lb;
				break;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// lb1 must not be null; lb2 is optional and copies lb1's colour.
	/// </summary>
	void PrintBaseLabel(UILabel lb1, UILabel lb2, SeldeTorCharacter target, AbilityData ability)
	{
		lb1.text = AbilityProcessor.Instance.GetBaseValueToApplyAbility(target);
		lb1.color = Singleton<SeldeTor>.Instance.GetColorFromJson(ability.BasePropertyColor);
		
		if (lb2 != null)
		{
			lb2.text = ability.BasePropertyName;
			lb2.color = lb1.color;
		}
	}
	
	void PlayCameraTweenOrtho(TweenOrthoSize tw, float from, float to, float duration)
	{
		tw.from = from;
		tw.to = to;
		
		PlayCameraResetForward(tw, duration);
	}
	
	void PlayCameraTweenPos(TweenPosition tw, Vector3 from, Vector3 to, float duration)
	{
		tw.from = from;
		tw.to = to;
		
		PlayCameraResetForward(tw, duration);
	}
	
	/// <summary>
	/// ResetToBeginning before PlayForward makes each call restart from the new from value, even
	/// mid-tween.
	/// </summary>
	void PlayCameraResetForward(UITweener tw, float duration)
	{
		tw.animationCurve = GetSmoothCurve();
		tw.duration = duration;
		
		tw.ResetToBeginning();
		tw.PlayForward();
	}
	
	AnimationCurve GetSmoothCurve()
	{
		// Two keys, (0, 0) and (1, 1); SmoothTangents then evens out each key's in and out
		// tangents.
		AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
		for (int i = 0; i < curve.keys.Length; ++i)
		{
			curve.SmoothTangents(i, 0.0f);
		}
		
		return curve;
	}

	Bounds GetBoundsFromTargets(GameObject target)
	{
		List<GameObject> targets = new List<GameObject>();
		targets.Add(target);
		return GetBoundsFromTargets(targets);
	}

	Bounds GetBoundsFromTargets(List<SeldeTorCharacter> targets)
	{
		List<GameObject> objs = new List<GameObject>();
		foreach (SeldeTorCharacter c in targets)
		{
			objs.Add(c.gameObject);
		}
		
		return GetBoundsFromTargets(objs);
	}
	
	/// <summary>
	/// Starts from zero-size bounds at the average position, then takes the first qualifying
	/// renderer bounds and encapsulates the rest. When nothing qualifies, that zero-size box is
	/// returned; an empty list divides by zero and gives NaN components.
	/// </summary>
	Bounds GetBoundsFromTargets(List<GameObject> targets)
	{
		bool firstTargetFound = true;
		
		// Get average origin
		Vector3 avgOrigin = new Vector3();
		foreach (GameObject target in targets)
		{
			avgOrigin += target.transform.position;
		}
		avgOrigin /= targets.Count;
		
		Bounds batchBounds = new Bounds(avgOrigin, new Vector3(0, 0, 0));
		foreach (GameObject target in targets)
		{
			Renderer r = target.gameObject.GetComponentInChildren<Renderer>();
			
			// Only the first renderer found under each target is checked; targets whose renderer
			// is missing or is exactly a MeshRenderer are skipped.
			if (r == null || r.GetType() == typeof(MeshRenderer))
			{
				continue;
			}
			
			// Bounds with a non-positive size on any axis are ignored.
			if (r.bounds.size.x <= 0 || r.bounds.size.y <= 0 || r.bounds.size.z <= 0)
			{
				continue;
			}
			if (firstTargetFound)
			{
				batchBounds = r.bounds;
				firstTargetFound = false;
			}
			else
			{
				batchBounds.Encapsulate(r.bounds);
			}
		}
		
		return batchBounds;
	}
	
	void Update()
	{
		if (Singleton<SeldeTor>.Instance == null)
		{
			return;
		}
		
		// Setup waits until the game singleton exists and reports Ready.
		if (!setupDone && Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.Ready)
		{
			AbilityInit();
			setupDone = true;
		}
		
		// The inspector flag fires the debug cast once and then clears itself.
		if (debugTriggerAbility)
		{			
			StartAbilityAction();
			debugTriggerAbility = false;
		}
	}
}
