using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static BridaFenInterface;

/// <summary>
/// Runs the chest-opening reveal as coroutines. The chest sequence and the result-screen variant
/// share the same fly-to-destination steps, and both end with AddGearController.OnPopupFinished.
/// </summary>
public class GachaOpenSequencer : Singleton<GachaOpenSequencer> {
	
	public AudioClip gachaButtonPress;
	
	public GameObject gachaPrefab;

	public AudioClip gachaStartSound;
	
	public AudioClip keyInsertSound;
	
	public AudioClip chestOpenSound;
	
	public GameObject chestOpenFXPrefab;
	
	public AudioClip itemZoomSound;
	
	public GameObject gearRevealFXPrefab;
	
	public AudioClip gearSwitchSound;
	
	public AudioClip gearFlyingSound;
	
	public GameObject gearLevelUpFXPrefab;

	public bool debugTrigger = false;
	// Debug gacha open contents test
	private bool debugGotGear = true;
	private bool debugGotTresure = true;

	private GameObject gachaObj;
	private GameObject gachaOpenFXObj;
	
	private AddGearController addGearCtrlr;
	
	private GameObject spawnChar;
	
	// Use this for initialization
	void Start () {
		this.addGearCtrlr = Singleton<AddGearController>.Instance;
	}
	
	/// <summary>
	/// The coroutine runs on this component, so it stops if this object is disabled or destroyed.
	/// rewardGear must not be null; rewardTreasure may be null.
	/// </summary>
	public void TriggerGachaSequence( GachaType gachaType, ReceivedItem mRewardGear, ReceivedItem mRewardTreasure) {
		StartCoroutine(GachaOpenSequence(gachaType, mRewardGear, mRewardTreasure));
	}
	
	private IEnumerator GachaOpenSequence(GachaType gachaType, ReceivedItem rewardGear, ReceivedItem rewardTreasure) {

		// Get gear and treasure from rewards
		GearData gearData = GearDataManager.Instance.GetData(rewardGear.mItemIDBridaFen);
		CraftItemData treasureData = null;
		if (rewardTreasure != null) {
			treasureData = CraftItemDataManager.Instance.GetData(rewardTreasure.mItemIDBridaFen);
		}

		// Instantiate gacha machine prefab
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(this.gachaButtonPress);
		
		this.gachaObj = SLOTGame.InstantiateFX(this.gachaPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
		
		GachaObjectSet gachaObjSet = this.gachaObj.GetComponent<GachaObjectSet>();
		
		Animator chestAnim = gachaObjSet.chestAnim;

		// Hide Textures
		foreach (UITexture tx in gachaObjSet.uiRarityTexs) {
			tx.gameObject.SetTexture("UI/Frame_Plain");
		}
		// The chest texture is picked by gacha type, and any type not listed falls back to the
		// silver chest.
		gachaObjSet.chestMesh.sharedMaterial.mainTexture = GetResourceTexture(GetTextureName(gachaType));
		
		yield return new WaitForSeconds(0.5f);
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(this.gachaStartSound);
		
		chestAnim.gameObject.SetActive(true);
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(this.keyInsertSound);
		yield return new WaitForSeconds(1.0f);
		
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(this.chestOpenSound);
		yield return new WaitForSeconds(0.5f);

		yield return new WaitForSeconds(0.2f);
		SLOTGame.InstantiateFX(this.chestOpenFXPrefab, this.chestOpenFXPrefab.transform.position, Quaternion.Euler(Vector3.zero));
		
		yield return new WaitForSeconds(0.5f);
		chestAnim.gameObject.SetActive(false);

		// These flags are rebuilt from the looked-up data on every run, so their initial values
		// never affect a sequence.
		this.debugGotGear = (gearData != null);
		this.debugGotTresure = (treasureData != null);
		// Enable question mark images for the received items
		gachaObjSet.questionObj1.SetActive(this.debugGotGear);
		gachaObjSet.questionObj2.SetActive(this.debugGotTresure);
		// Two items use destinations 1 and 2. A lone gear takes the centre slot 0 and the treasure
		// mark is parked at questionHide. With neither item found, the marks stay where they are.
		if (gearData != null && treasureData != null) {
			gachaObjSet.questionObj1.transform.position = gachaObjSet.questionDests[1].position;
			gachaObjSet.questionObj2.transform.position = gachaObjSet.questionDests[2].position;
		} else if (gearData != null) {
			// move gear q-mark to center
			gachaObjSet.questionObj1.transform.position = gachaObjSet.questionDests[0].position;
			gachaObjSet.questionObj2.transform.position = gachaObjSet.questionHide.position;
		}

		yield return new WaitForSeconds(1.5f);

		if (treasureData != null) {
			// Slides the treasure mark out of view so the gear reveal has the centre to itself.
			SetTweenTransform(gachaObjSet.questionObj2.transform, gachaObjSet.questionDests[2], gachaObjSet.questionHide, 0.5f);
		}

		// Process first item from reward if exists (always gear.)
		yield return StartCoroutine(ProcessItem(0, gachaObjSet, gachaObjSet.questionObj1.transform, gachaObjSet.questionObj1.transform, rewardGear, (treasureData != null) ));

		// Process second item from reward if exists (always treasure.)
		if (treasureData != null) {
			UICamera.LockInput();
			yield return StartCoroutine(ProcessItem(1, gachaObjSet, gachaObjSet.questionObj2.transform, gachaObjSet.questionObj2.transform, rewardTreasure, false));
			UICamera.UnlockInput();
		}

		// With no treasure pass, the gacha set and crew member are still in the scene.
		if (treasureData == null) {
			if (this.spawnChar != null) {
				Destroy(this.spawnChar);
			}
			Destroy(this.gachaObj);
		}

		// Cleared so the next sequence spawns a fresh crew member. ProcessItem only spawns one
		// while this is null, so the gear and treasure passes share one character.
		this.spawnChar = null;

		// ** After the affect sequence finish the post-reward process.
		Singleton<AddGearController>.Instance.OnPopupFinished();

		Resources.UnloadUnusedAssets();
	}

	private Texture2D GetResourceTexture(string texName) {
		Texture2D tx = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Props/GachaChest/" + texName) as Texture2D;
		return tx;
	}
	
	/// <summary>
	/// n selects slot 0 or 1 in the per-item arrays (icons, textures, rarity frames, count labels,
	/// trails). The treasure branch destroys the whole gacha object, so a treasure must be the last
	/// item processed.
	/// </summary>
	private IEnumerator ProcessItem(int n, GachaObjectSet gachaObjSet, Transform targetTr, Transform startPos, ReceivedItem reward, bool gotTreasure) {
		bool isGear = reward.IsGear();

		// Get gear and treasure from rewards
		GearData gearData = null;
		CraftItemData treasureData = null;
		if (isGear) {
			gearData = GearDataManager.Instance.GetData(reward.mItemIDBridaFen);
		} else {
			treasureData = CraftItemDataManager.Instance.GetData(reward.mItemIDBridaFen);
		}
		
		float twDuration = 1.0f;

		// Item zooms in
		this.SetTweenTransform(targetTr, startPos, gachaObjSet.questionZoom, twDuration);
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(itemZoomSound);
		yield return new WaitForSeconds(twDuration);
		
		// Spawn FX for revealed gear			
		SLOTGame.InstantiateFX(this.gearRevealFXPrefab, gachaObjSet.questionZoom.transform.position, Quaternion.Euler(Vector3.zero));
		
		// Show actual gear
		gachaObjSet.uiIconSprites[n].gameObject.SetActive(false);

		gachaObjSet.uiTextures[n].gameObject.SetActive(true);
		gachaObjSet.iconNameLabel.gameObject.SetActive(true);
		
		// *** Set icon texture
		string iconPath = isGear ? "Icons_" + gearData.Type.ToString() + "/" + gearData.UITexture : "Icons_Treasure/" + treasureData.Icon;
		gachaObjSet.uiTextures[n].gameObject.SetTexture(iconPath);

		if (isGear) {
			// *** Set Icon label texts
			gachaObjSet.iconNameLabel.text = gearData.Name;
			gachaObjSet.uiItemCountLabels[n].text = string.Empty;
		} else {
			// *** Set Icon label texts
			gachaObjSet.iconNameLabel.text = treasureData.Name;
			// For example, a quantity of 3 reads " X 3". Gear leaves the count blank.
			gachaObjSet.uiItemCountLabels[n].text = " X " + reward.mQuantityChange;
		}
		
		if(isGear)
		{
			// Only gear gets a rarity frame. Treasure keeps the plain frame set at the start of
			// the sequence.
			gachaObjSet.uiRarityTexs[n].gameObject.SetTexture("UI/" + gearData.GetRarityFrameTexture());
		}
		
		yield return new WaitForSeconds(1.0f);

		gachaObjSet.uiRarityTexs[n].gameObject.SetActive(false);
		
		// Hide q-mark objects and Item zoom object
		this.SetTweenAlpha(gachaObjSet.blackPanel.transform, 1f, 0f, twDuration);	
		
		if (isGear) {
			Singleton<AddGearController>.Instance.NewGearTween.SendMessage("OnClick");
		} else {
			Singleton<AddGearController>.Instance.ShowTreasureTween.SendClick();
		}
		
		// Update UI backup value in AddGearController
		Singleton<AddGearController>.Instance.FillExistingGearData(reward);
		
		// Always holds two entries: [0] is the end of the flight path in the gacha set, and [1] is
		// the AddGearController UI element that gets punched on arrival.
		List<Transform> destTrs = GetDestinationTransforms(reward, gachaObjSet);

		// pull base icon to center
		Vector3 scaleTo = new Vector3(0.1f, 0.1f, 0.1f);
		// The shrink takes 1.5s but the flight takes 1s, so the icon is deactivated before it
		// reaches 0.1 scale.
		iTween.ScaleTo(targetTr.gameObject, iTween.Hash("scale", scaleTo, "time", 1.5f, "easetype", "easeInSine"));
		
		// move gear along arc to top corner
		float flyDuration = isGear ? 1f : 1f;
		gachaObjSet.PlayTweenAlongPath(flyDuration, targetTr.gameObject, gachaObjSet, gachaObjSet.path[0], destTrs[0] );
		gachaObjSet.trails[n].gameObject.SetActive(true);
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(gearFlyingSound);

		// Spawned once per sequence from the gear's owner. The treasure pass reuses this character
		// because gear always goes first.
		if (this.spawnChar == null) {
			this.spawnChar = this.GetSpawnCharacter(gearData, gachaObjSet.spawnTr);
		}
		
		if (gearData != null) {
			this.SetAnimOnChar(this.spawnChar, gearData.Group);
		}
		yield return new WaitForSeconds(flyDuration);
		
		gachaObjSet.trails[n].gameObject.SetActive(false);
		targetTr.gameObject.SetActive(false);
		
		// The reward is granted only after the icon has landed.
		Singleton<AddGearController>.Instance.GrantReward(reward, new AddGearController.CallbackDelegate(Singleton<GachaScreenController>.Instance.OnItemRewardComplete));
		
		Vector3 punchAmount = new Vector3(1f, 1f, 1f);
		iTween.PunchScale(destTrs[1].gameObject, iTween.Hash("amount", punchAmount, "time", 1.0f));
		
		SLOTGame.InstantiateFX(this.gearRevealFXPrefab, destTrs[0].position, Quaternion.Euler( Vector3.zero ));

		// for numbers, and lvl bar tween IN
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(this.gearSwitchSound);


		if (isGear)
		{
			PlayVictoryAnimOnChar(this.spawnChar);
			
			// Wait until the AddGearController is done tweening in the gear
			bool falseOnce = !Singleton<AddGearController>.Instance.mPauseForGearTween;
			
			while (!Singleton<AddGearController>.Instance.mPauseForGearTween) {
				yield return null;
			}
			
			if(!falseOnce) 
			{
				yield return new WaitForSeconds(1.0f);
			}
			// A little bit of a wait to let the victory animation happen
			yield return new WaitForSeconds(1.0f);
			
			// It is ok to SetActive(false) for models here b/c models are supposed to be children of spawnTr.
			this.spawnChar.SetActive(false);

			// Hide gear appraiser
			Singleton<AddGearController>.Instance.HideNewGearTween.SendClick();

			gachaObjSet.iconNameLabel.gameObject.SetActive(false);
		}
		else {
			// Waid for treasureTransaction
			yield return new WaitForSeconds(3.0f);
			
			Destroy(this.spawnChar);
			
			Singleton<AddGearController>.Instance.HideTreasureTween.SendClick();

			// The treasure pass is always given gotTreasure false, so the black-panel tween below
			// never runs on this destroyed set.
			Destroy(gachaObjSet.gameObject);
		}	
		
		yield return new WaitForSeconds(0.5f);
		
		if (gotTreasure) {
			// starting another gacha open sequence, wait for fade out
			this.SetTweenAlpha(gachaObjSet.blackPanel.transform, 0f, 1f, twDuration*0.2f);
		}
	}

	public void GearLevelUpAnim(GameObject obj) {
		UITweener[] tweens = obj.GetComponents<UITweener>();
		foreach (UITweener t in tweens) {
			t.ResetToBeginning();
			t.PlayForward();
		}
		
		GameObject dummyFXObj = SLOTGame.InstantiateFX(this.gearLevelUpFXPrefab, obj.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
	}
	
	// Punch lable and add tweencolor
	public void GearStatsUpAnim(UILabel lbl, Color color) {

		// Removes any running punch so repeated stat-ups restart from scale 1 instead of stacking.
		iTween punchTween = lbl.GetComponent<iTween>();
		if (punchTween != null) {
			Destroy(punchTween);
		}

		lbl.gameObject.transform.localScale = Vector3.one;

		Vector3 punchAmount = new Vector3(1f, 1f, 1f);
		iTween.PunchScale(lbl.gameObject, iTween.Hash("amount", punchAmount, "time", 0.7f, "name", "punchForStat"));
		
		// The TweenColor is added on first use and reused afterwards. Each call goes from white to
		// the given colour over 0.3s.
		TweenColor tc = lbl.GetComponent<TweenColor>();
		if (tc == null) {
			tc = lbl.gameObject.AddComponent<TweenColor>();
		}
		tc.from = Color.white;
		tc.to = color;
		tc.duration = 0.3f;
		tc.ResetToBeginning();
		tc.PlayForward();
	}

	public void TriggerGachaAtResult(ReceivedItem reward) {
		StartCoroutine(this.ProcessItemForResult(reward));
	}

	/// <summary>
	/// Result-screen variant for a single item. It skips the chest and question marks and exits
	/// silently if no gear or treasure record is found.
	/// </summary>
	private IEnumerator ProcessItemForResult(ReceivedItem reward)
	{
		// Get gear and treasure from rewards
		GearData gearData = null;
		CraftItemData treasureData = null;
		bool isGear = reward.IsGear();
		if (isGear) {
			gearData = GearDataManager.Instance.GetData(reward.mItemIDBridaFen);
		} else {
			treasureData = CraftItemDataManager.Instance.GetData(reward.mItemIDBridaFen);
		}

		if (gearData == null && treasureData == null) { yield break; }

		// Instantiate gacha machine prefab
		this.gachaObj = SLOTGame.InstantiateFX(this.gachaPrefab, this.gachaPrefab.transform.position, Quaternion.Euler(Vector3.zero)) as GameObject;
		
		GachaObjectSet gachaObjSet = this.gachaObj.GetComponent<GachaObjectSet>();
		Transform startTr = gachaObjSet.uiTextures[0].transform;

		gachaObjSet.uiTextures[0].gameObject.SetActive(true);
		gachaObjSet.iconNameLabel.gameObject.SetActive(true);
		
		// *** Set icon texture
		string iconPath = isGear ? "Icons_" + gearData.Type.ToString() + "/" + gearData.UITexture : "Icons_Treasure/" + treasureData.Icon;
		gachaObjSet.uiTextures[0].gameObject.SetTexture(iconPath);
		
		if (isGear) {
			// *** Set Icon label texts
			gachaObjSet.iconNameLabel.text = gearData.Name;
			gachaObjSet.uiItemCountLabels[0].text = string.Empty;
		} else {
			// *** Set Icon label texts
			gachaObjSet.iconNameLabel.text = treasureData.Name;
			gachaObjSet.uiItemCountLabels[0].text = "X" + reward.mQuantityChange;
		}
		
		if (isGear) {
			Singleton<AddGearController>.Instance.NewGearTween.SendMessage("OnClick");
		} else {
			Singleton<AddGearController>.Instance.ShowTreasureTween.SendClick();
		}
		
		// Update UI backup value in AddGearController
		Singleton<AddGearController>.Instance.FillExistingGearData(reward);
		
		List<Transform> destTrs = GetDestinationTransforms(reward, gachaObjSet);
		Transform targetTr = startTr;

		// pull base icon to center
		Vector3 scaleTo = new Vector3(0.1f, 0.1f, 0.1f);
		iTween.ScaleTo(targetTr.gameObject, iTween.Hash("scale", scaleTo, "time", 1.0f, "easetype", "easeInSine"));
		
		// move gear along arc to top corner
		float flyDuration = isGear ? 1f : 1f;
		// This icon was never zoomed in, so it is snapped to the start of the path before flying.
		targetTr.position = gachaObjSet.path[0].position;
		gachaObjSet.PlayTweenAlongPath(flyDuration, targetTr.gameObject, gachaObjSet, gachaObjSet.path[0], destTrs[0] );
		gachaObjSet.trails[0].gameObject.SetActive(true);
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(gearFlyingSound);
		
		yield return new WaitForSeconds(flyDuration);
		
		gachaObjSet.trails[0].gameObject.SetActive(false);
		targetTr.gameObject.SetActive(false);
		
		Vector3 punchAmount = new Vector3(1f, 1f, 1f);
		iTween.PunchScale(destTrs[1].gameObject, iTween.Hash("amount", punchAmount, "time", 1.0f));
		
		SLOTGame.InstantiateFX(this.gearRevealFXPrefab, destTrs[0].position, Quaternion.Euler( Vector3.zero ));

		// StageResultController is told right after the icon lands, before the gear or treasure
		// panel closes.
		Singleton<StageResultController>.Instance.OnCrateOpenTweenFinished(reward);

		// for numbers, and lvl bar tween IN
		SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(this.gearSwitchSound);

		if (isGear)
		{
			this.spawnChar = this.GetSpawnCharacter(gearData, gachaObjSet.spawnTr);
			this.PlayVictoryAnimOnChar(this.spawnChar);
	
			// Wait until the AddGearController is done tweening in the gear
			while (!Singleton<AddGearController>.Instance.mPauseForGearTween) {
				yield return null;
			}

			// A little bit of a wait to let the victory animation happen
			yield return new WaitForSeconds(1.0f);
			
			// Hide gear appraiser
			Singleton<AddGearController>.Instance.HideNewGearTween.SendClick();
		}
		else {
			// Waid for treasureTransaction
			yield return new WaitForSeconds(3.0f);

			Singleton<AddGearController>.Instance.HideTreasureTween.SendClick();
		}	

		gachaObjSet.iconNameLabel.gameObject.SetActive(false);
		
		// Destroyed spawned objects in result
		Destroy(gachaObjSet.gameObject);

		yield return new WaitForSeconds(0.5f);

		Singleton<AddGearController>.Instance.OnPopupFinished();
	}
	
	/// <summary>
	/// The character shown is the pirate that owns this gear, looked up through PlayerInfoScript.
	/// </summary>
	private GameObject GetSpawnCharacter(GearData gearData, Transform spawnTr) {
		GameObject displayedChar = null;
		Pirate owner = PlayerInfoScript.GetInstance().GetOwnerOfGear(gearData);
		displayedChar = this.GetSpawnCharacter(owner.Data, spawnTr);
		return displayedChar;
	}
	
	/// <summary>
	/// Loads "Crews/&lt;Prefab&gt;" as a child of spawnTr and returns null if it fails to load. The
	/// prefab must carry SeldeTorFXOnCollision, a 2D collider and an IndicatorRotationRoot child.
	/// </summary>
	public GameObject GetSpawnCharacter(PirateData pirateData, Transform spawnTr) {
		// Use character to show victory animation with the gear
		GameObject spawnChar = null;
		// Instantiate pirate character prefab
		GameObject pirateObj = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Crews/" + pirateData.Prefab) as GameObject;
		if (pirateObj != null) {
			// Instantiate pirate character
			spawnChar = spawnTr.InstantiateAsChild(pirateObj);
			// The display copy has its collision FX, collider and Rigidbody2D removed so it takes
			// no part in physics or gameplay effects.
			spawnChar.GetComponent<SeldeTorFXOnCollision>().enabled = false;
			spawnChar.collider2D.enabled = false;
			Rigidbody2D rb = spawnChar.GetComponent<Rigidbody2D>();
			Destroy(rb);
			
			// Set all child transforms to the default layer to make it visible in the follow camera
			foreach (Transform tr in spawnChar.GetComponentsInChildren<Transform>()) {
				// Copies spawnTr's layer onto the whole hierarchy so the camera that renders
				// spawnTr also renders the character.
				tr.gameObject.layer = spawnTr.gameObject.layer;
			}
			
			// deactivate indicators
			spawnChar.transform.FindChild("IndicatorRotationRoot").gameObject.SetActive(false);
			
			spawnChar.transform.localScale = new Vector3(100f, 100f, 100f);
			spawnChar.transform.Rotate(new Vector3(0f, 120f, 0f));
		}
		return spawnChar;
	}
	
	public void PlayVictoryAnimOnChar(GameObject pirateInstance) {
		List<Animator> wingAnims = new List<Animator>();
		Animator animObj = null;
		// Inactive children are included, and only the first Animator found is driven.
		Animator[] animObjs = pirateInstance.transform.GetComponentsInChildren<Animator>(true);
		if (animObjs.Length > 0) {
			animObj = animObjs[0];
		}
		if (animObj != null) {
			wingAnims.Add( animObj );
			CrewAnimController.GetInstance().PlayVictoryAnim( wingAnims, false );
		}
	}
	
	public void SetAnimOnChar(GameObject pirateInstance,string weaponGroup) {
		// Get Anim on the PirateController
		Animator animObj = null;
		Animator[] animObjs = pirateInstance.transform.GetComponentsInChildren<Animator>(true);
		if (animObjs.Length > 0) {
			animObj = animObjs[0];
		}
		if (animObj != null) {
			RuntimeAnimatorController weaponCtrl = CrewAnimController.GetInstance().GetWeaponAnimController(weaponGroup);
			if (weaponCtrl != null) {
				animObj.runtimeAnimatorController = weaponCtrl;
			} else {
				CrewAnimController.GetInstance().GetWeaponAnimController("Barrel");	
			}
		}
	}
	

	/// <summary>
	/// Gets the destination transforms.
	/// </summary>
	/// <returns>The destination transforms.</returns>
	/// <param name="reward">Reward.</param>
	/// <param name="gachaObjSet">Gacha object set.</param>
	private List<Transform> GetDestinationTransforms(ReceivedItem reward, GachaObjectSet gachaObjSet) {
		List<Transform> destTrs = new List<Transform>();
		// Treasure item destination
		if (reward.mItemType == RewardType.CraftItem) {
			destTrs.Add(gachaObjSet.pathDestTreasure);
			destTrs.Add(Singleton<AddGearController>.Instance.TreasureCount.transform);
			return destTrs;
		}
		// Set the destinations (world positions)
		if (reward.mSilverCoinsChange > 0) {
			// Gear is not displayed, instead it will spawn at the silverCoin label
			destTrs.Add(gachaObjSet.pathDestCoin);
			destTrs.Add(Singleton<AddGearController>.Instance.SellCoinIcon.transform);
		} else {
			GearData existingGearData = Singleton<AddGearController>.Instance.GetExistingGearData(reward);
			// Because of short-circuiting, existingGearData is only read when mExpChange > 0.
			if (reward.mExpChange > 0 && Singleton<AddGearController>.Instance.mCurrentGear.Rarity <= existingGearData.Rarity) {
				destTrs.Add(gachaObjSet.pathDestExp);
				destTrs.Add(Singleton<AddGearController>.Instance.BetterGearXPBar.transform);
			}
			else {
				destTrs.Add(gachaObjSet.pathDestGear);
				destTrs.Add(Singleton<AddGearController>.Instance.BetterGearOldIconTex.parent.transform);
			}
		}
		return destTrs;
	}
	
	/// <summary>
	/// The transform must carry a TweenAlpha. It is reset before playing so each call starts from
	/// 'from'.
	/// </summary>
	private void SetTweenAlpha(Transform questionObjTr, float from, float to, float duration) {
		TweenAlpha tw = questionObjTr.GetComponent<TweenAlpha>();
		tw.from = from;
		tw.to = to;	
		tw.duration = duration;
		tw.ResetToBeginning();
		tw.PlayForward();
	}
	
	/// <summary>
	/// The transform must carry a TweenTransform. It is reset before playing so each call starts
	/// from 'from'.
	/// </summary>
	private void SetTweenTransform(Transform questionObjTr, Transform from, Transform to, float duration) {
		TweenTransform tw = questionObjTr.GetComponent<TweenTransform>();
		tw.from = from;
		tw.to = to;
		tw.duration = duration;
		tw.ResetToBeginning();
		tw.PlayForward();
	}
	
	private string GetTextureName(GachaType gachaType) {
		// default (Standard)
		string texName = "SilverChest_D";
		switch( gachaType ) {
			case GachaType.Standard:
				texName = "SilverChest_D";
				break;
			case GachaType.PremiumCoins:
				texName = "GoldChest_D";
				break;
			case GachaType.SpecialCoins:
				texName = "SpecialChest_D";
				break;
		}

		return texName;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
