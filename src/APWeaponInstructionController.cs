/*
 * Runs a looping weapon demonstration in which a cloned player pirate fires its weapon at a cloned
 * enemy on dedicated tutorial layers, while a finger icon marks the tap spot.
 * CallWeaponInstructionFromMenu builds both pirates from data and calls InitForMenu; Init instead
 * clones the running game's first enemy. Either way the enemy clone (pirateInstance2) must exist
 * before TriggerWeaponInstruction runs. That method locks game input, activates the trigger
 * collider for the weapon's group and starts the StartAction coroutine, which ends by setting
 * isReadyForLoop so Update restarts the cycle. RemoveTutorialContents stops the loop and restores
 * input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class APWeaponInstructionController : Singleton<APWeaponInstructionController>
{
    /// <summary>
    /// Multiplied by the current weapon's projectileCount to cap tracked projectiles; for example,
    /// a weapon firing 3 keeps at most 15.
    /// </summary>
    public const int MAX_PROJECTILE_INSTANCES = 5;

    public Transform playerSpawnPoint;
    public Transform enemySpawnPoint;

    private Camera weaponInstructionCamera;
	public UIPlayTween twFingerFlash;
    public GameObject fingerFlashObj;
    public UISprite fingerSprite;
    public GameObject weaponTapPrefab;
	public Transform triggerCollidersParent;
    public UILabel weaponName;
    public UILabel weaponDesc;
    public Ferr2DT_PathTerrain TerrainRndr;
    public GameObject launchIndicatorPrefab;

    private Transform mCurrentTriggerCollider;

	/// <summary>
	/// Maps a weapon group name to the child of triggerCollidersParent with that exact name, built
	/// lazily on the first ActivateTriggerCollider call.
	/// </summary>
	private Dictionary<string, Transform> mTriggerColDictionary = new Dictionary<string, Transform>();
    /// <summary>
    /// Ordered oldest first, so trimming from index 0 removes the earliest launch.
    /// </summary>
    private List<SeldeTorProjectile> launchedProjectiles = new List<SeldeTorProjectile>();

    /// <summary>
    /// Set per TriggerWeaponInstruction call and consumed once by Update when the first loop
    /// completes.
    /// </summary>
    private bool mUnlockInputAfterLoop;

    public SeldeTorCharacter mCurrentPirate = null;

    public bool canDetonate = false;

	private GameObject pirateInstance1;
	private GameObject pirateInstance2;

	private SeldeTorCharacter enemyPirate;
	private SeldeTorCharacter clonePirate2;

	/// <summary>
	/// Lets Init run StageInit only once per controller.
	/// </summary>
	private bool stageInitDone=false;
    public bool isMenu=false;
    private SeldeTor dummyGame;
    private SeldeTorCamera dummyGameCam;

    private WeaponPhysicsData tutPhysicsData;

    /// <summary>
    /// Raised only at the very end of StartAction; Update polls it to restart the demo, and
    /// TriggerWeaponInstruction clears it again.
    /// </summary>
    private bool isReadyForLoop=false;

    public bool isDebug =false;

    public SeldeTorProjectile currentProjectile;
    
	void Start()
    {
        weaponInstructionCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// Builds the player clone from the given pirate, then reuses the parameter for the first enemy
    /// of quest 1. Because the cast keeps the same reference, the weapon chosen below, whose rarity
    /// equals EnemyGearRarities[1], is written onto that crew entry itself. The enemy is created
    /// only if no enemy clone exists yet, because a later RemoveTutorialContents only hides it.
    /// </summary>
    public void CallWeaponInstructionFromMenu(Pirate pirate)
    {
        CreatePirateForWeaponInstruction(pirate, playerSpawnPoint, false);
        // pirateInstance1 is assigned inside the non-AI branch of
        // CreatePirateForWeaponInstruction, so it is ready here.
        SeldeTorCharacter currentPirate = pirateInstance1.GetComponent<SeldeTorCharacter>();

        QuestData currentQuest = QuestDataManager.Instance.GetData(1);

        pirate = currentQuest.EnemyCrew.Crew[0] as Pirate;

		pirate.Weapon = GearGroupManager.Instance.GetItem(pirate.Data.WeaponGroup, delegate(GearData weapon)
		{
            return weapon.Rarity == (int)currentQuest.EnemyGearRarities[1];
		});  

        if (pirateInstance2 == null)
        {
			CreatePirateForWeaponInstruction(pirate, enemySpawnPoint, true);	
        }

        InitForMenu();

        TriggerWeaponInstruction(currentPirate);
    }

    /// <summary>
    /// Leaves exactly one trigger collider active, the one whose name matches the pirate's weapon
    /// group, or none if the group has no match.
    /// </summary>
    void ActivateTriggerCollider(SeldeTorCharacter currentPirate)
    {
        // The dictionary must be built before the loop below deactivates the children, because its
        // lookup only finds active transforms.
        if (mTriggerColDictionary.Count == 0)
        {
            CreateColDictionary();
        }

        // The result includes triggerCollidersParent itself, which the loop skips so the parent
        // stays active.
        Transform[] mTriggerColls = (triggerCollidersParent != null) ? triggerCollidersParent.GetComponentsInChildren<Transform>() : null;

        foreach (Transform trig in mTriggerColls )
        {
            if(trig!=triggerCollidersParent && trig != null)
            {
                trig.gameObject.SetActive(false);
            }
        }
       
                // Cleared first so that a weapon group without a collider leaves nothing from the
                // previous loop selected.
                mCurrentTriggerCollider = null;
                if (mTriggerColDictionary != null && currentPirate != null && currentPirate.pirateData != null && mTriggerColDictionary.ContainsKey(currentPirate.pirateData.Weapon.Group))
                {
                    mCurrentTriggerCollider = mTriggerColDictionary[currentPirate.pirateData.Weapon.Group];
                }
        if (mCurrentTriggerCollider != null)
        {
            mCurrentTriggerCollider.gameObject.SetActive(true);
        }


    }

    /// <summary>
    /// True when the weapon group has a named trigger collider; this drives both the finger icon's
    /// visibility and the tap effect in APWeaponInstructionDetonate.
    /// </summary>
    public bool CanDetonate(SeldeTorCharacter currentPirate)
    {
    	bool value = mTriggerColDictionary.ContainsKey(currentPirate.pirateData.Weapon.Group);
  		return value;
    }

    void SetVisibilityOnFingerSet(SeldeTorCharacter currentPirate)
    {
        fingerFlashObj.SetActive(CanDetonate(currentPirate));
    }

    /// <summary>
    /// Each detonator turns off its own collider after it fires, so this turns it back on after
    /// every launch; only active detonators are found.
    /// </summary>
    void EnableCollisionOnDetonate()
    {
        APWeaponInstructionDetonate[] detonators = triggerCollidersParent.GetComponentsInChildren<APWeaponInstructionDetonate>();
        foreach (APWeaponInstructionDetonate detonator in detonators)
        {

            if (detonator.collider2D != null)
            detonator.collider2D.enabled = true;

        }
    }

	/// <summary>
	/// Re-entered by Update at the end of every StartAction cycle, so everything here is reapplied
	/// each loop.
	/// </summary>
	public void TriggerWeaponInstruction(SeldeTorCharacter currentPirate,bool unlockInputAfterLoop=false)
	{
        mUnlockInputAfterLoop = unlockInputAfterLoop;

        pirateInstance2.collider2D.enabled = true;
	    ActivateTriggerCollider(currentPirate);
        SetVisibilityOnFingerSet(currentPirate);

        isReadyForLoop = false;

        // Shows the demo through this object's camera and stops the game camera and touch control
        // so the demo cannot be steered.
        weaponInstructionCamera.enabled = true;
        if (Singleton<SeldeTorCamera>.Instance != null)
        {
            Singleton<SeldeTorCamera>.Instance.stopGameCamera = true;
            Singleton<SeldeTorCamera>.Instance.DisableInput = true;
        }
        SeldeTorCharacterTouchControl.DisableInput = true;
        mCurrentPirate = currentPirate;
        SeldeTorProjectile currentProjectile = currentPirate.weapon.defaultProjectilePrefab.GetComponent<SeldeTorProjectile>();

        APWeaponInstructionDetonate targetDetonator = null;
        if (mCurrentTriggerCollider != null)
        {
            targetDetonator = mCurrentTriggerCollider.GetComponent<APWeaponInstructionDetonate>();
        }

        // The default puts the finger at local (0, 0, -5) in front of its parent; if the detonator
        // has a homing target, the finger moves to that target's world position instead.
        Vector3 fingerPos = new Vector3(0, 0, -5);
        fingerFlashObj.transform.localPosition = fingerPos;
        if ( targetDetonator != null && targetDetonator.homingTarget != null)
        {
            fingerPos = targetDetonator.homingTarget.position;
            fingerFlashObj.transform.position = fingerPos;
        }

        // Name and description fall back to empty text when the weapon group has no description
        // entry.
        GearDescriptionData descData = GearDescriptionDataManager.Instance.GetData(currentPirate.pirateData.Weapon.Group);
        weaponName.text = descData != null ? descData.Name : string.Empty;
        weaponDesc.text = descData != null ? descData.Description : string.Empty;

        // Started by name so RemoveTutorialContents can stop it with StopCoroutine("StartAction").
        StartCoroutine("StartAction", currentPirate);
	}

    public void DestroyClonePirate2()
    {
        if (pirateInstance2 != null)
        {
            Destroy(pirateInstance2);
        }
    }

	/// <summary>
	/// Copies the material from terrain on the Enemy layer onto TerrainRndr; if several match, the
	/// last one found wins.
	/// </summary>
	public void StageInit()
	{
		Ferr2DT_PathTerrain[] allTerrains = (Ferr2DT_PathTerrain[])FindObjectsOfType(typeof(Ferr2DT_PathTerrain));
		foreach(Ferr2DT_PathTerrain terrain in allTerrains)
		{
			if(terrain.gameObject.layer==LayerMask.NameToLayer("Enemy"))
			{
				if(TerrainRndr.TerrainMaterial != terrain.TerrainMaterial)
					TerrainRndr.TerrainMaterial = terrain.TerrainMaterial;
			}
		}
		
		stageInitDone=true;
	}

	/// <summary>
	/// In-game setup: clones the running game's first enemy once and copies its weapon, projectile
	/// and data references onto the clone.
	/// </summary>
	public void Init()
	{
        this.isMenu = false;
		if(enemyPirate==null)
			enemyPirate = Singleton<SeldeTor>.Instance.EnemyCharacters[0];
		
		if(pirateInstance2==null)
			pirateInstance2=GetClonePirates(enemyPirate,enemySpawnPoint);
		
		pirateInstance2.name="CloneEnemy_"+pirateInstance2.name;

        clonePirate2 = pirateInstance2.GetComponent<SeldeTorCharacter>();
		clonePirate2.portraitObject = null;
		clonePirate2.weapon = enemyPirate.weapon;
		clonePirate2.projectile = enemyPirate.projectile;
		clonePirate2.pirateData = enemyPirate.pirateData;
		clonePirate2.InTutorial = true;
		
		if(stageInitDone==false)
			StageInit();
	}

    /// <summary>
    /// Adds a SeldeTor and a SeldeTorCamera component to this object once and keeps them disabled;
    /// RemoveTutorialContents destroys them. This requires pirateInstance2 to already exist.
    /// </summary>
    public void InitForMenu()
    {
        this.isMenu = true;

        if (dummyGame == null)
        {
            dummyGame = this.gameObject.AddComponent<SeldeTor>();    
        }
        dummyGame.enabled = false;

        if (dummyGameCam == null )
        {
            dummyGameCam = this.gameObject.AddComponent<SeldeTorCamera>();
        }
        dummyGameCam.enabled = false;

        clonePirate2 = pirateInstance2.GetComponent<SeldeTorCharacter>();
        clonePirate2.portraitObject = null;
        clonePirate2.InTutorial = true;
    }

    /// <summary>
    /// Plays one demo shot over about six seconds of waits (1 + 1 + 1 + 3) and then flags Update to
    /// repeat it.
    /// </summary>
    IEnumerator StartAction(SeldeTorCharacter currentPirate)
    {
        Vector3 scl = new Vector3(100, 100, 100);

        // Only the in-game path reaches this with no player clone, because the menu path builds
        // pirateInstance1 beforehand.
        if (pirateInstance1 == null)
        {
            // The source weapon and projectile are activated only for the instant of cloning so
            // the copies exist as active children and the child searches below can find them;
            // afterwards the source's are left inactive.
            if (currentPirate.weapon != null)
                currentPirate.weapon.gameObject.SetActive(true);

            if (currentPirate.projectile != null)
                currentPirate.projectile.gameObject.SetActive(true);

            pirateInstance1 = GetClonePirates(currentPirate,playerSpawnPoint);

            if (currentPirate.weapon != null)
                currentPirate.weapon.gameObject.SetActive(false);

            if (currentPirate.projectile != null)
                currentPirate.projectile.gameObject.SetActive(false);
 
            pirateInstance1.name = "ClonePlayer_" + pirateInstance1.name;

        }
		
        pirateInstance2.SetActive(true);
		

        // These overwrite the spawn-point layers set during cloning so the demo runs on its own
        // physics and render layers.
        SLOTGame.SetLayerRecursive(pirateInstance1, LayerMask.NameToLayer("TutorialPlayer"));
        SLOTGame.SetLayerRecursive(pirateInstance2, LayerMask.NameToLayer("TutorialEnemy"));

		Animator anim1 = pirateInstance1.GetComponentInChildren<Animator>();
        Animator anim2 = pirateInstance2.GetComponentInChildren<Animator>();
		
		SeldeTorCharacter clonePirate1 = pirateInstance1.GetComponent<SeldeTorCharacter>();
		
		clonePirate1.portraitObject = null;

        SeldeTorWeapon playerWeapon = clonePirate1.weapon;
		
        GearDescriptionData descData = GearDescriptionDataManager.Instance.GetData(currentPirate.pirateData.Weapon.Group);
	    string tutPhysicsDataName = descData != null ? descData.WeaponPhysicsName : null;

        // The weapon group's description names the physics data set; with no description, the name
        // passed on is null.
        tutPhysicsData = WeaponPhysicsDataManager.Instance.GetData(tutPhysicsDataName);

        // Falls back to searching the clone's children when the copied field is null.
        if (playerWeapon == null)
            playerWeapon = pirateInstance1.GetComponentInChildren(typeof(SeldeTorWeapon)) as SeldeTorWeapon;
        if (playerWeapon != null)
        {
            playerWeapon.SetupWeaponPhysics(tutPhysicsData);

            SLOTGame.SetLayerRecursive(playerWeapon.gameObject, LayerMask.NameToLayer("TutorialProjectile"));
            playerWeapon.gameObject.SetActive(false);
           
        }

        SeldeTorProjectile playerProjectile = clonePirate1.projectile;
        if (playerProjectile == null)
            playerProjectile = pirateInstance1.GetComponentInChildren(typeof(SeldeTorProjectile)) as SeldeTorProjectile;
        if (playerProjectile != null)
        {

        playerProjectile.SetupWeaponPhysics(tutPhysicsData);

        SLOTGame.SetLayerRecursive(playerProjectile.gameObject, LayerMask.NameToLayer("TutorialProjectile"));
        playerProjectile.gameObject.SetActive(false);

        }
        
		clonePirate1.weapon = playerWeapon;
		clonePirate1.projectile = playerProjectile;
		clonePirate1.pirateData = currentPirate.pirateData;
		clonePirate1.InTutorial = true;

		clonePirate2.InTutorial = true;
		clonePirate2.SetupForTutorial();
		
		anim1.SetTrigger("PullOut");

        yield return new WaitForSeconds(1);

        anim1.SetTrigger("Aim");

        yield return new WaitForSeconds(1);

        APWeaponInstructionDetonate targetDetonator = null;
        if (mCurrentTriggerCollider != null)
        {
            targetDetonator = mCurrentTriggerCollider.GetComponent<APWeaponInstructionDetonate>();
        }

        // The aim point is the enemy clone's position, raised by the detonator's
        // yOffsetForDestination; the angle defaults to 40 degrees unless a detonator overrides it.
        Vector2 dest = clonePirate2.transform.position;
        int launchAngle = 40;
        if (targetDetonator != null)
        {
            dest = new Vector2(dest.x, dest.y + targetDetonator.yOffsetForDestination);
            launchAngle = targetDetonator.launchAngle;
        }

        // The angle is converted to radians, so 40 becomes about 0.698.
        Vector2 initialVelocityAngle = SeldeTorCharacter.CalculateVelocityGivenAngle(clonePirate1.transform.position,
                                                                                   dest,
                                                                                   launchAngle * Mathf.Deg2Rad);

        // The horizontal velocity is negated before launch, while the vertical part is kept as
        // computed.
        clonePirate1.LaunchProjectileForTutorial(
            new Vector3(-initialVelocityAngle.x, initialVelocityAngle.y));
        // Re-arms the detonator right after the launch so the new projectile can trigger it.
        EnableCollisionOnDetonate();

        yield return new WaitForSeconds(1);

        anim1.SetBool("PullOut", false);
        anim1.SetBool("Aim", false);
        anim1.SetBool("Shoot", false);

        yield return new WaitForSeconds(3.0f);
        isReadyForLoop = true;
    }

    /// <summary>
    /// Clones a character under spawnTr at its origin and freezes it with a kinematic body so
    /// physics does not move it. Every descendant, including inactive ones, takes the spawn point's
    /// layer.
    /// </summary>
    private GameObject GetClonePirates(SeldeTorCharacter pirate, Transform spawnTr)
    {
        GameObject clonedPirate = null;

        
        clonedPirate = UnityExtensions.InstantiateAsChild(spawnTr, pirate.gameObject);
        clonedPirate.transform.localPosition = Vector3.zero;

        Rigidbody2D rigidbody2D = clonedPirate.GetComponent<Rigidbody2D>();
        rigidbody2D.isKinematic = true;

        Transform[] transforms = clonedPirate.GetComponentsInChildren<Transform>(true);

        foreach (Transform transform in transforms)
        {
            transform.gameObject.layer = spawnTr.gameObject.layer;
        }

        return clonedPirate;
    }

    /// <summary>
    /// Stops the loop and tears down the demo. The player clone is destroyed, but the enemy clone
    /// is only hidden so later setup calls reuse it.
    /// </summary>
    public void RemoveTutorialContents()
    {
        Destroy(dummyGame);
        Destroy(dummyGameCam);

        weaponInstructionCamera.enabled = false;
        StopCoroutine("StartAction");

        Destroy(pirateInstance1);
        if(pirateInstance2!=null)
            pirateInstance2.SetActive(false);

        foreach (SeldeTorProjectile p in launchedProjectiles)
        {
            if (p != null)
            {
                Destroy(p.gameObject);
            }
        }
        launchedProjectiles.Clear();

		// The game camera is handed back only outside the FrontEnd scene and only when one exists;
		// touch control is always re-enabled.
		if (Singleton<SceneFlowManager>.Instance.CurrentScene != SceneFlowManager.Scene.FrontEnd && Singleton<SeldeTorCamera>.Instance != null)
			{
				Singleton<SeldeTorCamera>.Instance.stopGameCamera = false;
				Singleton<SeldeTorCamera>.Instance.DisableInput = false;
			}
        SeldeTorCharacterTouchControl.DisableInput = false;
        mCurrentPirate = null;
    }

    /// <summary>
    /// Each time StartAction finishes, this restarts the demo for the same pirate and unlocks UI
    /// input once if the caller asked for it.
    /// </summary>
    void Update()
    {
        if (isReadyForLoop)
        {
            if (mUnlockInputAfterLoop)
            {
                UICamera.UnlockInput();
                mUnlockInputAfterLoop = false;
            }
            TriggerWeaponInstruction(mCurrentPirate);
        }
    }

    /// <summary>
    /// Records the newest projectile as currentProjectile for the detonator to tap. It then trims
    /// the oldest entries beyond MAX_PROJECTILE_INSTANCES times the weapon's projectileCount,
    /// destroying their objects.
    /// </summary>
    public void AddLaunchedProjectileInstance(SeldeTorProjectile p)
    {
        if (p != null)
        {
            launchedProjectiles.Add(p);
            currentProjectile = p;
        }

        // With no current pirate or weapon the cap is zero, so the whole list is emptied and the
        // projectile just added is destroyed as well.
        while (launchedProjectiles.Count > MAX_PROJECTILE_INSTANCES * (mCurrentPirate == null || mCurrentPirate.weapon == null ? 0 : mCurrentPirate.weapon.projectileCount))
        {
            SeldeTorProjectile projectile = launchedProjectiles[0];
            if (projectile != null)
            {
                Destroy(projectile.gameObject);
            }

            launchedProjectiles.RemoveAt(0);
        }
    }

    /// <summary>
    /// Returns the first transform under triggerCollidersParent whose name equals the weapon group,
    /// or null if none matches. The search covers only active objects, including the parent itself.
    /// </summary>
    private Transform GetProjectileTriggerCollider(string weaponGroup)
    {
        Transform projectileTriggerCol = null;

        var mTriggerCols = triggerCollidersParent.GetComponentsInChildren<Transform>();

        foreach (Transform col in mTriggerCols)
        {
            if (col.name == weaponGroup)
            {
                projectileTriggerCol = col;
                break;
            }
        }
        return projectileTriggerCol;
    }

    /// <summary>
    /// Several gear entries can share a group, so the ContainsKey check prevents Dictionary.Add
    /// from throwing on a repeated key.
    /// </summary>
    private void CreateColDictionary()
    {
        List<GearData> gearGroupDatabase = GearDataManager.Instance.GetDatabase();

        foreach (GearData data in gearGroupDatabase)
        {
            Transform projectileCol = GetProjectileTriggerCollider(data.Group);
            if (projectileCol != null && !mTriggerColDictionary.ContainsKey(data.Group))
            {
                mTriggerColDictionary.Add(data.Group, projectileCol);
            }
        }
    }

    /// <summary>
    /// Parents the model under the bone and resets its local position, rotation and scale so it
    /// sits exactly on the bone.
    /// </summary>
    private void Attach3DWeaponToCharacter(Transform attachBone, GameObject model, bool isAI)
    {
        model.transform.parent = attachBone;
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.Euler(Vector3.zero);
        model.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Returns the first active transform, the root included, whose name equals boneName, or null
    /// if none matches.
    /// </summary>
    private Transform GetAttachBone(GameObject pirate, string boneName)
    {
        Transform bone = null;
        var mTriggerCols = pirate.GetComponentsInChildren<Transform>();

        foreach (Transform col in mTriggerCols)
        {
            if (col.name == boneName)
            {
                bone = col;
                break;
            }
        }
        return bone;
    }

    /// <summary>
    /// Matches on a substring of the mesh name, so "RProp" finds any mesh whose name contains it.
    /// Reading MeshFilter.mesh gives the filter its own mesh instance.
    /// </summary>
    private GameObject GetWeaponAttachMesh(GameObject model, string meshName)
    {
        GameObject mesh = null;
        var mTriggerCols = model.GetComponentsInChildren<MeshFilter>();

        foreach (MeshFilter col in mTriggerCols)
        {
            if (col.mesh.name.Contains(meshName))
            {
                mesh = col.gameObject;
                break;
            }
        }
        return mesh;
    }

    /// <summary>
    /// Builds a full character from data: it loads the crew prefab, the weapon prefab and the
    /// weapon model, attaches the model's R and L prop meshes to the hand bones, and adds the enemy
    /// or player character script. It stores the result in pirateInstance2 or pirateInstance1.
    /// </summary>
    private void CreatePirateForWeaponInstruction(Pirate pirate, Transform spawnPoint, bool isAI)
    {
        GameObject pirateInstance = Instantiate(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Crews/" + pirate.Data.Prefab), spawnPoint.transform.position, spawnPoint.transform.rotation) as GameObject;
        GameObject weaponInstance = Instantiate(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Weapon/" + pirate.Weapon.Prefab)) as GameObject;
        pirateInstance.transform.parent = spawnPoint;
        // For example, a player spawn point named "PlayerSpawn" and a pirate named Ann give
        // "ClonePlayer_Player_Ann".
        pirateInstance.name = (isAI ? "CloneEnemy_" : "ClonePlayer_") + spawnPoint.name.Replace("Spawn", string.Empty) + "_" + pirate.Data.Name;
        weaponInstance.transform.parent = pirateInstance.transform;

        SeldeTorCharacter pirateScript;

        Animator animator = pirateInstance.GetComponentInChildren<Animator>();
        animator.runtimeAnimatorController = CrewAnimController.GetInstance().GetWeaponAnimController(pirate.Weapon);

        GameObject weaponModel = Instantiate(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Weapon_Model/" + pirate.Weapon.Prefab + "_Model")) as GameObject;

        Transform rightHandProp = GetAttachBone(pirateInstance, "Puppet_R_HandProp");
        Transform leftHandProp = GetAttachBone(pirateInstance, "Puppet_L_HandProp");

        GameObject rHandModel = GetWeaponAttachMesh(weaponModel, "RProp");
        GameObject lHandModel = GetWeaponAttachMesh(weaponModel, "LProp");

        if (rHandModel != null)
        {
            Attach3DWeaponToCharacter(rightHandProp, rHandModel, isAI);
        }

        if (lHandModel != null)
        {
            Attach3DWeaponToCharacter(leftHandProp, lHandModel, isAI);
        }

        if (isAI)
        {
            // The enemy faces the other way: it is turned -105 degrees on Y and mirrored by a
            // negative Z scale, while the player is turned +105 degrees.
            animator.gameObject.transform.Rotate(new Vector3(0, -105, 0));
            animator.gameObject.transform.localScale = new Vector3(1, 1, -1);
            pirateScript = pirateInstance.AddComponent("SeldeTorCharacter_Enemy") as SeldeTorCharacter;
            GameObject weaponObj = pirateInstance.transform.FindChild("IndicatorRotationRoot").gameObject;

            pirateScript.touchControl = pirateInstance.GetComponentInChildren<SeldeTorCharacterTouchControl>();
            pirateScript.touchControl.character = pirateScript;

            GameObject touchCntrlObj = pirateScript.touchControl.gameObject;

            weaponObj.SetActive(false);
		    touchCntrlObj.SetActive(false);
			
			pirateInstance2 = pirateInstance;
			clonePirate2= pirateScript;
        }
        else
        {
			pirateInstance.layer = LayerMask.NameToLayer("Player");
            weaponInstance.layer = LayerMask.NameToLayer("Player");
            pirateScript = pirateInstance.AddComponent("SeldeTorCharacter_Player") as SeldeTorCharacter;

            animator.gameObject.transform.Rotate(new Vector3(0, 105, 0));

            GameObject weaponObj = pirateInstance.transform.FindChild("IndicatorRotationRoot").gameObject;

            (pirateScript as SeldeTorCharacter_Player).indicatorRotationRoot = weaponObj;

            if (launchIndicatorPrefab != null)
            {
                GameObject indicator = UnityExtensions.InstantiateAsChild(weaponObj.transform, launchIndicatorPrefab);
                if (indicator != null)
                {
                    indicator.transform.localPosition = new Vector3(0, 0, 0);
                }
            }

			(pirateScript as SeldeTorCharacter_Player).launchVelocityIndicator = pirateInstance.GetComponentInChildren<LaunchVelocityIndicator>();
            (pirateScript as SeldeTorCharacter_Player).launchTrajectoryIndicator = pirateInstance.GetComponentInChildren<LaunchTrajectoryIndicator>();
            (pirateScript as SeldeTorCharacter_Player).launchTrajectoryIndicator.player = pirateScript as SeldeTorCharacter_Player;

            pirateScript.touchControl = pirateInstance.GetComponentInChildren<SeldeTorCharacterTouchControl>();
            pirateScript.touchControl.character = pirateScript;
			
			pirateInstance1 = pirateInstance;
        }
        
        pirateScript.objectMaterial = SeldeTorObject.ObjectMaterial.Flesh;
        pirateScript.pirateData = pirate;
        pirateScript.projectileOffset = new Vector3(0.65f, 0.9f, 0);

        weaponInstance.transform.position = pirateScript.GetProjectileHeldPosition();

        pirateScript.Anim = animator;
        pirateScript.weapon = weaponInstance.GetComponent<SeldeTorWeapon>();
        pirateScript.weapon.character = pirateScript;

        pirateScript.projectile = weaponInstance.GetComponentInChildren<SeldeTorProjectile>();
        // With no projectile in the weapon prefab, ProjectilePrefabOption can replace the default
        // prefab before one is instantiated under the weapon.
        if (pirateScript.projectile == null && pirateScript.weapon.defaultProjectilePrefab != null)
        {
            Object vfxprefabObj = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Projectiles/" + pirate.Weapon.ProjectilePrefabOption);
            if (vfxprefabObj != null)
            {
                pirateScript.weapon.defaultProjectilePrefab = vfxprefabObj as GameObject;
            }
            GameObject projIns = SLOTGame.InstantiateFX(pirateScript.weapon.defaultProjectilePrefab) as GameObject;
            if (projIns != null)
            {
                projIns.transform.parent = weaponInstance.transform;
                pirateScript.projectile = projIns.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;
            }
        }

        pirateScript.projectile.character = pirateScript;
        pirateScript.projectile.weapon = pirateScript.weapon;

        if (isAI)
        {
            SLOTGame.SetLayerRecursive(pirateScript.projectile.gameObject, LayerMask.NameToLayer("EnemyProjectile"));
        }
        else
        {
            SLOTGame.SetLayerRecursive(pirateScript.projectile.gameObject, LayerMask.NameToLayer("PlayerProjectile"));
        }

        // The held projectile stays hidden until it is launched.
        pirateScript.projectile.gameObject.SetActive(false);

        pirateScript.mCurrentAbilities.Clear();

        pirateScript.maxHP = pirate.MaxHP;
        if (pirateScript.rigidbody2D != null)
        {
            pirateScript.rigidbody2D.mass = pirate.Data.Mass;
        }

        // load physic material based on the pirate
        Component[] colliders = pirateScript.GetComponentsInChildren(typeof(Collider2D), true);
        
        foreach (Component component in colliders)
        {
            Collider2D collider = component as Collider2D;
            
            if (collider != null)
            {
                // The material is looked up by the pirate's id, and the shared object is edited
                // and assigned, so every collider using that id gets this pirate's friction and
                // bounciness.
                string physicMaterialId = pirate.Data.KFFID + "_PhysicsMaterial2D_Character";
                PhysicsMaterial2D physicMaterial2D = SLOTGameSingleton<SeldeTorPhysicsMaterialManager>.GetInstance().GetPhysicsMaterial(physicMaterialId);

                if (physicMaterial2D != null)
                {
                    physicMaterial2D.friction = pirate.Data.Friction;
                    physicMaterial2D.bounciness = pirate.Data.Bounciness;

                    collider.sharedMaterial = physicMaterial2D;
                }
            }
        }

        Rigidbody2D rigidbody2D = pirateInstance.GetComponent<Rigidbody2D>();
        rigidbody2D.isKinematic = true;

        // This runs last, so it replaces every layer assigned above, including those on inactive
        // children such as the projectile.
        Transform[] transforms = pirateInstance.GetComponentsInChildren<Transform>(true);

        foreach (Transform transform in transforms)
        {
            transform.gameObject.layer = spawnPoint.gameObject.layer;
        }

    }

    /// <summary>
    /// Clears the static instance only if it points at this object, so another live controller is
    /// not unregistered.
    /// </summary>
    void OnDestroy()
    {
        if (m_Instance == this)
        {
            APWeaponInstructionController.m_Instance = null;
        }
    }
}
