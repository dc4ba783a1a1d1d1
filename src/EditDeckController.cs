/*
 * Runs the crew-preparation screen where the player picks a ship and places recruited pirates on
 * its slot nodes before a quest or duel. ShowEditDeck sorts the player's ships, copies the current
 * ship's crew into a working list and calls LoadSelectedShip. LoadSelectedShip spawns the ship
 * prefab, finds its slot nodes and calls PopulateCrewList, which spawns one card per recruited
 * pirate. GetClosestShipNode picks a slot for a dragged card's position, and
 * OnShipOccupantsChanged rebuilds the working list from the node occupants. Only OnClickOk writes
 * that list back to the saved current ship and saves.
 */
using UnityEngine;
using System.Collections.Generic;
using Holiday;
using Holiday.Crew;
public class EditDeckController : Singleton<EditDeckController>
{
	public delegate void ClickOkDelegate();
	
	/// <summary>
	/// Added to the depth of every widget in the spawned ship prefab so the ship draws above the
	/// mask and below nothing the cards need.
	/// </summary>
	public int DepthAddForShipPrefab = 11;
	
	public Transform CrewCardPrefab;
	public UIGrid CrewListGrid;
	public Transform CrewListReparentTarget;
	public UILabel CrewListShipName;
	public Transform CrewListShipLeftArrow;
	public Transform CrewListShipRightArrow;
	public Transform EditDeckOKButton;
	public Transform EditDeckPurchaseButton;
	public Transform EditDeckPurchaseBanner;
	public UILabel EditDeckPurchaseCost;
	public Transform EditDeckShipSpawnNode;
	public UILabel EditDeckPlayerCoins;
	public UIPlayTween ShowTween;
	public UIPlayTween DragTutorialTween;
	public UIPlayTween StopDragTutorialTween;
	
	// for toggling in editing
	private int mShowingCrewWeaponStats = 0;
	public UILabel PrepCrewImagesToggleButtonText;
	
	// new - level 
	public UITexture PrepBg;
	public UISprite[] PrepBgWaves;
	
	// required label
	public UILabel PrepRequiredLabel;
	public CrewMateOnShipItem[] PrepRequiredPiratesItems = new CrewMateOnShipItem[3];
	public UISprite[] PrepRecommendedPirates = new UISprite[3];
	public bool IsPvp = false;
	public bool IsBonus = false;
	
	public UILabel PrepPvpRepLabel;
	public UILabel PrepPvpBoostLabel;
	
	/// <summary>
	/// Upper bound on slot nodes searched in a ship prefab; prefabs with fewer nodes leave the
	/// remaining entries with a null transform.
	/// </summary>
	private const int MAX_SHIP_NODES = 20;
	private const int MAX_OCCUPIED_SHIP_NODES = 3;	// the original (i.e. for arena and duel) will still have just 3 occupied only
	
	private QuestData mSelectedQuestData;
	private GameObject	mSpawnedShipPrefab;
	
	private ClickOkDelegate mOnClickOkCallback;
	
	/// <summary>
	/// Pairs a slot node in the spawned ship with the card currently placed on it; a null occupant
	/// means the slot is empty.
	/// </summary>
	public class ShipNodeInfo
	{
		public Transform mTransform;
		public Transform mOccupant;
	}

	/// <summary>
	/// Entries are allocated once in Awake and reused for every ship, so only their fields change
	/// between ships.
	/// </summary>
	private ShipNodeInfo[] mShipNodeInfos = new ShipNodeInfo[MAX_SHIP_NODES];

	private List<GameObject> mSpawnedCrewCards = new List<GameObject>();

	/// <summary>
	/// Index into mSortedShips, not into the saved ship list; stays -1 until ShowEditDeck selects a
	/// ship.
	/// </summary>
	private int mShipIndexForEditing = -1;

	/// <summary>
	/// Working copy of the crew being edited, with slot numbers; the saved ship is only changed
	/// from this list on OK.
	/// </summary>
	private List<Ship.AssignedPirate> mAssignedPiratesForEditing = new List<Ship.AssignedPirate>();

	/// <summary>
	/// Player's ships ordered by their data sort order; ship navigation and the index above use
	/// this order.
	/// </summary>
	private List<Ship> mSortedShips = new List<Ship> ();
	
	/// <summary>
	/// Allocating the node entries here lets ClearCrewList and LoadSelectedShip write their fields
	/// without null checks.
	/// </summary>
	void Awake()
	{
		for (int i = 0; i < MAX_SHIP_NODES; i++)
		{
			mShipNodeInfos[i] = new ShipNodeInfo();
			mShipNodeInfos[i].mTransform = null;
			mShipNodeInfos[i].mOccupant = null;
		}
	}	
	
	/// <summary>
	/// Callback is stored and later run by OnClickOk after the edited crew is saved.
	/// </summary>
	public void ShowEditDeck(ClickOkDelegate callback, bool showTutorial)
	{
		mOnClickOkCallback = callback;
	
		ShowTween.SendClick();
		
		if (showTutorial) {
			DragTutorialTween.SendClick();
		}
		
		mSortedShips.Clear();
		// Copies the saved ships into a separate list so sorting does not reorder the saved data.
		foreach (Ship ship in PlayerInfoScript.GetInstance().SaveData.Ships) {
			mSortedShips.Add (ship);
		}
		mSortedShips.Sort (delegate(Ship x, Ship y) {
			return x.Data.SortOrder.CompareTo (y.Data.SortOrder);
		});
		
		Ship current_ship = PlayerInfoScript.GetInstance().GetCurrentShip();
		// Maps the current ship to a list index by subtracting one from its sort order, so a ship
		// with sort order 3 is edited at index 2; this holds when sort orders run 1, 2, 3 without
		// gaps.
		CopyFromRealShipBeforeEdit(current_ship.Data.SortOrder - 1);
		
		LoadSelectedShip();
	}
	
	/// <summary>
	/// Removes all spawned crew cards and marks every slot empty; used before repopulating so cards
	/// never duplicate.
	/// </summary>
	public void ClearCrewList()
	{
		mSpawnedCrewCards.ForEach(delegate(GameObject child)
		{
			// Unparenting first takes the card out of the grid at once, since Destroy only takes
			// effect at the end of the frame and the grid would still see it.
			child.transform.parent = null;
			Destroy(child);
		});
		
		mSpawnedCrewCards.Clear();
		
		foreach (ShipNodeInfo snode_info in mShipNodeInfos)
			snode_info.mOccupant = null;
	}
	
	/// <summary>
	/// Rebuilds everything that depends on the selected ship: prefab, slot nodes, arrows, name,
	/// background, purchase buttons and crew cards.
	/// </summary>
	private void LoadSelectedShip()
	{
		Ship selected_ship = mSortedShips[mShipIndexForEditing];
		
		if (mSpawnedShipPrefab != null)
		{
			Destroy(mSpawnedShipPrefab);
		}
		
		GameObject spawn = (GameObject)SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("UI/"+selected_ship.Data.UIPrefabName);
		mSpawnedShipPrefab = spawn.InstantiateAsChild(EditDeckShipSpawnNode);	
		
		foreach (UIWidget widget in mSpawnedShipPrefab.GetComponentsInChildren<UIWidget>()) {
			widget.depth += DepthAddForShipPrefab;//make sure pirate card is above the mask	
		}
		
		// Clears nodes from the previous ship so a prefab with fewer nodes does not keep stale
		// transforms.
		for (int i = 0; i<MAX_SHIP_NODES; i++)
		{
			mShipNodeInfos[i].mTransform = null;
		}
		
		// Node names are one-based, so entry 0 looks up "Button_Postion_1"; the search stops at
		// the first missing name.
		for (int i = 0; i < MAX_SHIP_NODES; i++) {
			string node_name = "Nodes/Button_Postion_" + (i+1) + "_CrewMate";
			mShipNodeInfos[i].mTransform = mSpawnedShipPrefab.transform.Find(node_name);
			if (mShipNodeInfos[i].mTransform == null) {
				break;
			}

			// Slots are hidden on ships that are neither unveiled nor purchased.
			mShipNodeInfos[i].mTransform.gameObject.SetActive(selected_ship.Unveiled || selected_ship.Purchased);
		}
		
		// The arrows bound navigation: left only past the first ship, right only up to the highest
		// ship the player may see.
		CrewListShipLeftArrow.gameObject.SetActive (mShipIndexForEditing > 0);
		CrewListShipRightArrow.gameObject.SetActive (mShipIndexForEditing < PlayerInfoScript.GetInstance().GetHighestVisibleShipIndex() );
		
		UITexture ship_texture = mSpawnedShipPrefab.transform.FindChild ("Texture_Ship").GetComponent<UITexture>();
		// Ships not yet revealed show "???" and a black silhouette instead of the name and
		// texture.
		if (selected_ship.Unveiled || selected_ship.Purchased) {
			CrewListShipName.text = selected_ship.Data.Name;
			ship_texture.color = Color.white;
		} else {
			CrewListShipName.text = "???";
			ship_texture.color = Color.black;
		}
		
		// The quest used for backgrounds and required markers comes from the duel screen in PvP,
		// otherwise from the bonus node or the last clicked map node.
		if (IsPvp) {
			mSelectedQuestData = DuelScreenController.Instance.GetLastClickedQuest();
		}
		else if (QuestMapController.Instance.IsBonusPrep()) {
			mSelectedQuestData = QuestMapController.Instance.GetBonusClickedNodeQuest ();	
		}
		else {
			mSelectedQuestData = QuestMapController.Instance.GetLastClickedNodeQuest();
		}
		
		if (mSelectedQuestData != null)
		{
			// Empty wave or background names leave the current art unchanged.
			if (mSelectedQuestData.PrepBGWave != string.Empty) {
				foreach (UISprite bg_wave in PrepBgWaves) {
					bg_wave.spriteName = mSelectedQuestData.PrepBGWave;
				}
			}
			
			if (mSelectedQuestData.PrepBG != string.Empty) {
				PrepBg.gameObject.SetTexture("UI/" + mSelectedQuestData.PrepBG);
			}
		}

		// Purchased ships show OK, unveiled but unpurchased ones show the price and purchase
		// button, and hidden ones show neither; OnShipOccupantsChanged later resets the OK button
		// by crew count.
		if (selected_ship.Purchased) {
			EditDeckOKButton.gameObject.SetActive (true);
			
			EditDeckPurchaseButton.gameObject.SetActive (false);
			EditDeckPurchaseBanner.gameObject.SetActive (false);
		} else {
			EditDeckOKButton.gameObject.SetActive (false);
			
			if (selected_ship.Unveiled) {
				EditDeckPurchaseButton.gameObject.SetActive (true);
				EditDeckPurchaseBanner.gameObject.SetActive (true);
				EditDeckPurchaseCost.text = selected_ship.Data.PurchaseCost.ToString ();
			} else {
				EditDeckPurchaseButton.gameObject.SetActive (false);
				EditDeckPurchaseBanner.gameObject.SetActive (false);
			}
		}
		
		PopulateCrewList();
		
		EditDeckPlayerCoins.text = PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString();
	}

	/// <summary>
	/// Spawns a card per recruited pirate in sort order, snaps pirates already in the working list
	/// onto their slots, then refreshes markers, OK state and view mode.
	/// </summary>
	public void PopulateCrewList()
	{
		ClearCrewList();

		int index = 0;
		
		List<Pirate> sortedPirates = new List<Pirate>();
		foreach (Pirate pirate in PlayerInfoScript.GetInstance().SaveData.Pirates) {
			if (!pirate.Recruited) {
				continue;
			}
			sortedPirates.Add(pirate);
		}
		
		// Null entries sort first and are skipped in the loop below.
		sortedPirates.Sort (delegate(Pirate x, Pirate y) {
			if (x == null && y == null) return 0;
			else if (x == null) return -1;
			else if (y == null) return 1;

			return x.Data.SortOrder.CompareTo (y.Data.SortOrder);
		});
		
		foreach (Pirate pirate in sortedPirates) {
			if (pirate == null) continue;
			
			Transform crew_card = CrewListGrid.gameObject.transform.InstantiateAsChild(CrewCardPrefab);
			mSpawnedCrewCards.Add (crew_card.gameObject);
			
			CrewListDragDropItem acont = crew_card.GetComponent<CrewListDragDropItem>();
			acont.EarlyInit();
			acont.SetOriginalParent(CrewListGrid.transform);
			acont.SetPirateData(pirate);
			// Zero-padded names, such as "001" and "012", keep the grid's alphabetical order equal
			// to the list order.
			crew_card.name = (index+1).ToString ("D3");

			acont.PirateName.text = pirate.Data.Name;
			acont.PiratePortrait.spriteName = pirate.Data.HudSprite;
				
			acont.PirateWeapon.gameObject.SetTexture("Icons_" + pirate.Weapon.Type + "/" + pirate.Weapon.UITexture);
			
			acont.PirateWeaponFrame.gameObject.SetTexture("UI/" + pirate.Weapon.GetRarityFrameTexture());

			acont.PirateStatATK.text = pirate.Attack.ToString ();
			acont.PirateStatHP.text = pirate.MaxHP.ToString ();
			acont.PirateLevel.text = PirateXPTable.Instance.GetCurrentLevel (pirate.XP).ToString ();
			
			// Matches by the pirate's data ID, so a card lands on the slot stored in the working
			// list for that pirate.
			Ship.AssignedPirate assigned = mAssignedPiratesForEditing.Find (obj => obj.mPirate.Data.KFFID == pirate.Data.KFFID);
			if (assigned != null) {
				acont.SnapToNode (mShipNodeInfos[assigned.mSlot], true, CrewListReparentTarget);
				acont.UpdateDragTweens();
			}
			
			index++;
		}
		
		// Runs before OnShipOccupantsChanged so the required items hold their pirates when their
		// check marks are updated.
		PopulateRequiredPirates();
		
		CrewListGrid.Reposition();
		OnShipOccupantsChanged();
		
		if (IsPvp) {
			// Takes the view mode from the owning screen so the edit screen shows the same card
			// view.
			mShowingCrewWeaponStats = DuelScreenController.Instance.mShowingCrewWeaponStats;
		} else {
			mShowingCrewWeaponStats = QuestMapController.Instance.mShowingCrewWeaponStats;
		}

		// refresh the images
		RefreshCrewImagesInEdit();
		
		//pvp label
		if (PrepPvpRepLabel != null) {
			PrepPvpRepLabel.gameObject.SetActive(IsPvp);
		}
		
		if (PrepPvpBoostLabel != null) {
			PrepPvpBoostLabel.gameObject.SetActive(IsPvp);
		}
	}
	
	/// <summary>
	/// In PvP, recomputes the reward text each frame, so the bonus follows the current crew.
	/// Example: coefficient 0.5, exponent 1 and enemy base HP totalling 300 give floor(150) = 150;
	/// a multiplier of 0.2 adds 30 for 180.
	/// </summary>
	void Update()
	{
		if (IsPvp && mSelectedQuestData != null && PrepPvpRepLabel != null)
		{
			int totalBaseHP = 0;
			foreach (Pirate pirate in mSelectedQuestData.EnemyCrew.Crew) {
				if (pirate != null) {
					totalBaseHP += pirate.BaseHP;
				}
			}
			
			double repCoefficient = KeyValuesDataManager.Instance.GetPvpReppointCoefficient();
			double repExponent = KeyValuesDataManager.Instance.GetPvpReppointExponent();
			
			// Reppoint = coefficient*[enemy_pirates_total_base_HP^exponent]
			// Repoint value rounded down to the nearest integer value
			double rep = System.Math.Floor(repCoefficient*System.Math.Pow(totalBaseHP, repExponent));
			
			double multiplier = DuelScreenController.Instance.GetPvpRepRecommendedMultiplier(mAssignedPiratesForEditing);
			rep += rep*multiplier;
			
			PrepPvpRepLabel.text = "Beat the pirate and earn \n[00ff00]" + System.Math.Round(rep) + "[FFFFFF] Rep PT!";
		}
	}
	
	/// <summary>
	/// Advances the counter on the owning screen and mirrors it here so both screens stay in step,
	/// then refreshes both.
	/// </summary>
	public void ClickCrewImagesToggleInEdit() {
		if (IsPvp) {
			mShowingCrewWeaponStats = DuelScreenController.Instance.mShowingCrewWeaponStats = DuelScreenController.Instance.mShowingCrewWeaponStats+1;
			DuelScreenController.Instance.RefreshCrewImages();
		} else {
			mShowingCrewWeaponStats = QuestMapController.Instance.mShowingCrewWeaponStats = QuestMapController.Instance.mShowingCrewWeaponStats+1;		
			QuestMapController.Instance.RefreshCrewImages(false);
		}
		RefreshCrewImagesInEdit();
	}
	
	public void RefreshCrewImagesInEdit() {		
		// Example: a counter of 4 gives 1, which shows the weapon group; the button text names the
		// next view, "View Stats".
		int status_to_show = (mShowingCrewWeaponStats % 3);
		string toggle_text = string.Empty;
		switch(status_to_show) {
		case 0:
			toggle_text = "View Weapons";
			break;
		case 1:
			toggle_text = "View Stats";
			break;
		case 2:
			toggle_text = "View Crew";
			break;
		}
		PrepCrewImagesToggleButtonText.text = toggle_text;
		
		for (int i = 0; i < 3; ++i)	// IsInEdit must be true...
		{
			PrepRequiredPiratesItems[i].ToggleGroupVisibility(status_to_show, false);
		}
		
		foreach (GameObject crew_card in mSpawnedCrewCards) {
			CrewListDragDropItem crew_card_info = crew_card.GetComponent<CrewListDragDropItem>();
			if (crew_card_info != null) {
				crew_card_info.PiratePortraitGroup.SetActive (status_to_show == 0);
				crew_card_info.PirateWeaponGroup.SetActive (status_to_show == 1);
				crew_card_info.PirateStatsGroup.SetActive (status_to_show == 2);
				
				// Plays the swap tween on each card every time the view changes.
				crew_card_info.IconSwapScaleTween.SendClick();
			}
		}
	}
	
	/// <summary>
	/// Fills up to three marker items: in PvP from the current weekly set's recommended list,
	/// otherwise from the quest's required list, falling back to its recommended list only when no
	/// required ID is set.
	/// </summary>
	private void PopulateRequiredPirates()
	{
		// Pvp
		if (IsPvp) {
			PrepRequiredLabel.text = "Recommended";
			PrepRequiredLabel.color = Color.Lerp (Color.red, Color.yellow, 0.5f);
			int pirateCount = 0;
			// Seconds since the Unix epoch, used to pick the weekly reward set active now.
			int currentTime = (int) (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds; 
			WeeklyLeaderboardRewardData pvpRewardData = WeeklyLeaderboardRewardDataManager.Instance.GetCurrentRewardSet(currentTime);
			
			foreach (string pirateId in pvpRewardData.RecommendedPirates)
			{
				if (pirateId != string.Empty)
				{
					Pirate pirate = GetRealPirate(pirateId);
					
					PrepRequiredPiratesItems[pirateCount].mPirate = pirate;
					pirateCount++;
				}
			}
			
			PrepRequiredLabel.gameObject.SetActive(!(pirateCount == 0));
			
			for (int i = 0; i < 3; ++i)	// IsInEdit must be true...
			{
				if (i < pirateCount) {
					PrepRequiredPiratesItems[i].Populate(false);
					PrepRequiredPiratesItems[i].IsInEdit = true;
					PrepRequiredPiratesItems[i].IsInRequiredPrep = true;
					PrepRequiredPiratesItems[i].gameObject.SetActive(true);
				} else {
					PrepRequiredPiratesItems[i].gameObject.SetActive(false);
				}
			}	
		}

		if (!IsPvp) {
			int pirateCount = 0;
			QuestData questData = QuestMapController.Instance.GetLastClickedNodeQuest();
			
			// Falls back to the bonus node quest when no map node was clicked; with neither, all
			// markers are hidden.
			if (questData == null) {
				questData = QuestMapController.Instance.GetBonusClickedNodeQuest();
			}
			
			if (questData == null)
			{
				PrepRequiredLabel.gameObject.SetActive(false);
				
				foreach (CrewMateOnShipItem requiredPirateItem in PrepRequiredPiratesItems)
				{
					requiredPirateItem.gameObject.SetActive(false);
				}
				
				return;
			}
			
			foreach (string pirateId in questData.RequiredPirates) {
				if (pirateId != string.Empty)
				{
					Pirate pirate = GetRealPirate(pirateId);
	
					PrepRequiredPiratesItems[pirateCount].mPirate = pirate;
					pirateCount++;
					
					// Label switches to red "Required" when at least one required ID exists.
					PrepRequiredLabel.text = "Required";
					PrepRequiredLabel.color = Color.red;
				}
			}
			
			if (pirateCount == 0)
			{
				foreach (string pirateId in questData.RecommendedPirates)
				{
					if (pirateId != string.Empty)
					{
						Pirate pirate = GetRealPirate(pirateId);
						
						PrepRequiredPiratesItems[pirateCount].mPirate = pirate;
						pirateCount++;
						
						PrepRequiredLabel.text = "Recommended";
						PrepRequiredLabel.color = Color.Lerp (Color.red, Color.yellow, 0.5f);
					}
				}
			}
			
			// The label shows only when at least one marker item was filled.
			PrepRequiredLabel.gameObject.SetActive(!(pirateCount == 0));

			for (int i = 0; i < 3; ++i)	// IsInEdit must be true...
			{
				if (i < pirateCount) {
					PrepRequiredPiratesItems[i].Populate(false);
					PrepRequiredPiratesItems[i].IsInEdit = true;
					PrepRequiredPiratesItems[i].IsInRequiredPrep = true;
					PrepRequiredPiratesItems[i].gameObject.SetActive(true);
				} else {
					PrepRequiredPiratesItems[i].gameObject.SetActive(false);
				}
			}	
		}
		
		// Bonus mode hides every marker after they were filled above.
		if (IsBonus) {
			foreach (CrewMateOnShipItem requiredPirateItem in PrepRequiredPiratesItems) {
				requiredPirateItem.gameObject.SetActive(false);
			}
			PrepRequiredLabel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Resolves an ID to the player's owned pirate; if not owned, tries the ID that pirate upgrades
	/// to, so an upgraded form counts. The result can be null when neither is owned.
	/// </summary>
	private Pirate GetRealPirate(string str)
	{
		Pirate pirate = PlayerInfoScript.GetInstance().GetPirate (str);
		
		if (pirate == null)
		{
			PirateData pd = PirateDataManager.Instance.GetData(str);
			pirate = PlayerInfoScript.GetInstance().GetPirate (pd.UpgradesToID);
		}
		
		return (pirate);
	}
	
	/// <summary>
	/// Updates the check mark on each filled marker item from the working crew list.
	/// </summary>
	private void UpdateRequiredStatusOnRequiredPirate()
	{
		foreach (CrewMateOnShipItem requiredPirateItem in PrepRequiredPiratesItems)
		{
			if (requiredPirateItem.mPirate != null)
			{
				requiredPirateItem.IconGlowForRequired.gameObject.SetActive(false);
				bool hasItem = !HasRequired(requiredPirateItem.mPirate.Data.KFFID) || !HasRecommended(requiredPirateItem.mPirate.Data.KFFID);
				requiredPirateItem.IconCheckForRequired.gameObject.SetActive(!hasItem);
			}
		}
	}
	
	/// <summary>
	/// Labels each crew card as "Required" in red or "Recommended" in orange; required wins when
	/// both apply, and unmarked cards hide the label and glow.
	/// </summary>
	private void UpdateRequiredStatusOnPirateList()
	{
		foreach (GameObject crew_card in mSpawnedCrewCards) {
			CrewListDragDropItem crew_card_info = crew_card.GetComponent<CrewListDragDropItem>();

			// for the labels to show
			Pirate pirate = crew_card_info.GetPirateData();
			if (crew_card_info.LabelForRequired != null) {
				if (IsRequired(pirate)) {
					crew_card_info.LabelForRequired.text = "Required";
				} else if (IsRecommented(pirate)) {
					crew_card_info.LabelForRequired.text = "Recommended";
				}

				crew_card_info.LabelForRequired.gameObject.SetActive(IsRequired(pirate) || IsRecommented(pirate));
				crew_card_info.IconGlowForRequired.gameObject.SetActive(IsRequired(pirate) || IsRecommented(pirate));
				crew_card_info.LabelForRequired.color = (IsRequired(pirate)) ? Color.red : Color.Lerp (Color.red, Color.yellow, 0.5f);
				crew_card_info.IconGlowForRequired.color = (IsRequired(pirate)) ? Color.red : Color.Lerp (Color.red, Color.yellow, 0.5f);	
			}
		}
	}
	
	/// <summary>
	/// Compares the pirate's base form against the selected quest's required IDs. When UpgradesToID
	/// is null or lacks the pirate's own ID, the base form is looked up; otherwise the pirate's own
	/// data is used.
	/// </summary>
	private bool IsRequired(Pirate pirate)
	{
		bool isRequired = false;
		
		PirateData questData = null;
		string upgradesToId = pirate.Data.UpgradesToID;
		string lornetiaId = pirate.Data.KFFID;
		if (upgradesToId == null || (lornetiaId != null && !upgradesToId.Contains(lornetiaId)))
		{
			// not an upgraded pirate, find the none upgraded pirate id to compare
			questData = GetNonUpgradedPirate(pirate);	
		}
		else
		{
			// this is already a non upgraded pirate, use it as it is to compare
			questData = pirate.Data;
		}
		
		if (pirate != null && mSelectedQuestData != null)
		{
			foreach (string pirateId in mSelectedQuestData.RequiredPirates) {
				if (questData.KFFID == pirateId) {
					isRequired = true;
				}
			}
		}
		
		return (isRequired);				
	}
	
	/// <summary>
	/// Same base-form comparison as IsRequired, but against the quest's recommended IDs.
	/// </summary>
	private bool IsRecommented(Pirate pirate)
	{
		PirateData questData = null;
		string upgradesToId = pirate.Data.UpgradesToID;
		string lornetiaId = pirate.Data.KFFID;
		if (upgradesToId == null || (lornetiaId != null && !upgradesToId.Contains(lornetiaId)))
		{
			// not an upgraded pirate, find the none upgraded pirate id to compare
			questData = GetNonUpgradedPirate(pirate);	
		}
		else
		{
			// this is already a non upgraded pirate, use it as it is to compare
			questData = pirate.Data;
		}
		
		bool isRecommended = false;
		if (pirate != null && mSelectedQuestData != null)
		{
			foreach (string pirateId in mSelectedQuestData.RecommendedPirates) {
				if (questData.KFFID == pirateId) {
					isRecommended = true;
				}
			}
		}
		
		return (isRecommended);				
	}

	/// <summary>
	/// Returns the first database entry whose UpgradesToID is this pirate's ID, meaning the form it
	/// upgrades from; with no match the pirate's own data is returned.
	/// </summary>
	private PirateData GetNonUpgradedPirate(Pirate pirate)
	{
		PirateData returnData = pirate.Data;
		List<PirateData> pirates = PirateDataManager.Instance.GetDatabase();
		foreach (PirateData pirateData in pirates)
		{
			// check if the original pirate has an upgraded
			if (pirate.Data.KFFID == pirateData.UpgradesToID)
			{
				returnData = pirateData;
				break;
			}
		}
		
		return returnData;	
	}
	
	private bool HasRequired(string pirateId)
	{
		// Starts true when the quest's first required entry is empty, so a quest with no
		// requirement counts as met.
		bool hasIt = mSelectedQuestData.RequiredPirates[0] == string.Empty;
		foreach (Ship.AssignedPirate assigned in mAssignedPiratesForEditing) {
			if (assigned.mPirate.Data.KFFID == pirateId)
			{
				hasIt = true;
			}
		}
		
		return (hasIt);			
	}
	
	private bool HasRecommended(string pirateId)
	{
		if (!IsPvp) {	
			bool hasIt = mSelectedQuestData.RecommendedPirates[0] == string.Empty;
			foreach (Ship.AssignedPirate assigned in mAssignedPiratesForEditing) {
				if (assigned.mPirate.Data.KFFID == pirateId) 
				{
					hasIt = true;
				}
			}
			
			return (hasIt);
		}
		else
		{
			// PvP reads the weekly set active now; a null recommended list counts as met.
			int currentTime = (int) (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds; 
			WeeklyLeaderboardRewardData pvpRewardData = WeeklyLeaderboardRewardDataManager.Instance.GetCurrentRewardSet(currentTime);
			
			if (pvpRewardData.RecommendedPirates != null) {
				bool hasIt = pvpRewardData.RecommendedPirates[0] == string.Empty;
				foreach (Ship.AssignedPirate assigned in mAssignedPiratesForEditing) {
					if (assigned.mPirate.Data.KFFID == pirateId) {
						hasIt = true;
					}
				}
				
				return (hasIt);
			}
			else
			{
				return true;
			}
		}
	}
	
	/// <summary>
	/// Returns the slot nearest the given position, or null when the ship is not purchased, has no
	/// nodes, or placing would exceed three occupied slots.
	/// </summary>
	public ShipNodeInfo GetClosestShipNode(Transform trans)
	{
		Ship selected_ship = mSortedShips[mShipIndexForEditing];
		
		if (!selected_ship.Purchased) {
			return null;
		}

		int num_occupied = 0;
		// Counts slots held by other cards; the dragged card's own slot is excluded so moving it
		// between slots is not counted twice.
		for (int i = 0; i < mShipNodeInfos.Length; ++i)
		{
			if (mShipNodeInfos[i].mOccupant != null && mShipNodeInfos[i].mOccupant != trans)
			{
				num_occupied++;
			}
		}
		
		Vector3 v = trans.position;
		float closeness = 0.0f;
		ShipNodeInfo result = null;
		foreach (ShipNodeInfo ni in mShipNodeInfos)
		{
			if (ni.mTransform == null) continue;
			float d = (ni.mTransform.position - v).magnitude;
			
			if (result == null || d < closeness)
			{
				closeness = d;
				result = ni;
			}
		}
		
		if (result == null)
		{
			return (null);
		}
		
		// Example: with three other slots filled, an empty nearest slot makes four, which is
		// rejected; an occupied nearest slot keeps three and is allowed.
		if (result.mOccupant == null)
		{
			num_occupied++;
		}
		
		if (num_occupied > MAX_OCCUPIED_SHIP_NODES)
		{
			return (null);
		}
		
		// During the edit-deck tutorial the first slot is redirected to the second.
		if (result == mShipNodeInfos[0] && TutorialController.GetInstance().GetTutorialState() == TutorialState.EditDeck) {
			result = mShipNodeInfos[1];
		}
		
		return result;
	}
	
	/// <summary>
	/// Call after any slot occupant changes; rebuilds the working list with each occupant's slot
	/// index.
	/// </summary>
	public void OnShipOccupantsChanged()
	{
		// Runs before the loop because it can turn glows on, and the loop then switches them off
		// for cards placed on the ship.
		UpdateRequiredStatusOnPirateList();
		mAssignedPiratesForEditing.Clear();
		for (int i = 0; i < mShipNodeInfos.Length; ++i)
		{
			ShipNodeInfo ni = mShipNodeInfos[i];
			if (ni.mOccupant != null)
			{
				CrewListDragDropItem acont = ni.mOccupant.GetComponent<CrewListDragDropItem>();
				
				Ship.AssignedPirate assigned = new Ship.AssignedPirate();
				assigned.mPirate = acont.GetPirateData();
				assigned.mSlot = i;
				mAssignedPiratesForEditing.Add(assigned);
				acont.IconGlowForRequired.gameObject.SetActive(false);	//dont remove this!
			}
		}
		
		//update check status on required icon
		UpdateRequiredStatusOnRequiredPirate();
		
		// OK is shown only with exactly three pirates placed, which CopyToRealShipAfterEdit relies
		// on when it reads three entries.
		EditDeckOKButton.gameObject.SetActive (mAssignedPiratesForEditing.Count == 3);
	}

	/// <summary>
	/// Steps back past ships hidden until owned, landing on a purchased or visible ship; the left
	/// arrow is shown only past the first ship.
	/// </summary>
	public void OnPrevShipClicked()
	{
		while (true) {
			--mShipIndexForEditing;
			Ship ship = mSortedShips[mShipIndexForEditing];
			if (ship.Purchased || !ship.Data.HideUntilOwned) {
				break;
			}
		}

		// Switching ship replaces the working list with that ship's saved crew.
		CopyFromRealShipBeforeEdit(mShipIndexForEditing);
		LoadSelectedShip();
	}
	
	/// <summary>
	/// Steps forward past ships hidden until owned; the right arrow gates how far this goes.
	/// </summary>
	public void OnNextShipClicked()
	{
		while (true) {
			++mShipIndexForEditing;
			Ship ship = mSortedShips[mShipIndexForEditing];
			if (ship.Purchased || !ship.Data.HideUntilOwned) {
				break;
			}			
		}

		CopyFromRealShipBeforeEdit(mShipIndexForEditing);
		LoadSelectedShip();
	}
	
	public void OnPurchaseClicked()
	{
		Ship selected_ship = mSortedShips[mShipIndexForEditing];
		
		SimplePopupController.Instance.ShowPurchasePrompt("purchase "+selected_ship.Data.Name, selected_ship.Data.PurchaseCost, ConfirmShipPurchase);
	}
	
	/// <summary>
	/// Runs after the player confirms the prompt; shows the loading icon until the server callback
	/// returns.
	/// </summary>
	private void ConfirmShipPurchase()
	{
		Ship selected_ship = mSortedShips[mShipIndexForEditing];
		
		BridaFenInterface.PurchaseShipRequest request = new BridaFenInterface.PurchaseShipRequest();
		request.mOffer = selected_ship.Data.FoundStoreOffer;
		
		LoadIconController.Show();
		
		BridaFenInterface.CallPurchaseShip(PurchaseShipCallback, request);
	}
	
	/// <summary>
	/// On success marks the ship purchased and reloads the screen so slots and the OK button
	/// appear; the coin label refreshes whatever the result.
	/// </summary>
	private void PurchaseShipCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.PurchaseShipResult result = resultObj as BridaFenInterface.PurchaseShipResult;		
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			Ship selected_ship = mSortedShips[mShipIndexForEditing];
			selected_ship.Purchased = true;
			BridaFenInterface.OkToUpdateUserData();
			
			LoadSelectedShip();
		}
		
		EditDeckPlayerCoins.text = PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString();
	}
	
	/// <summary>
	/// Writes the edited crew to the saved current ship, saves, then runs the callback from
	/// ShowEditDeck.
	/// </summary>
	public void OnClickOk()
	{
		CopyToRealShipAfterEdit();

		PlayerInfoScript.GetInstance().Save(null);
		mOnClickOkCallback.Invoke();
	}

	/// <summary>
	/// Makes the given index the edited ship and fills the working list with new entries copying
	/// each slot and pirate, so slot changes do not touch the ship's list.
	/// </summary>
	private void CopyFromRealShipBeforeEdit(int shipIndex)
	{
		mShipIndexForEditing = shipIndex;

		Ship real_ship = mSortedShips[shipIndex];

		// Checks the ship's crew against the player's pirates before it is copied.
		real_ship.VerifyAgainstUnlockedPirates();
		
		mAssignedPiratesForEditing.Clear();
		foreach (Ship.AssignedPirate assigned in real_ship.AssignedPirates)
		{
			Ship.AssignedPirate backup_assigned = new Ship.AssignedPirate();
			backup_assigned.mSlot = assigned.mSlot;
			backup_assigned.mPirate = assigned.mPirate;
			mAssignedPiratesForEditing.Add(backup_assigned);
		}
	}
	
	private void CopyToRealShipAfterEdit()
	{
		// copy back changes into PlayerInfoScript		
		Ship edited_ship = mSortedShips[mShipIndexForEditing];

		// search for the exact match to the player's data so we can update saved highlighted ship
		int edited_ship_index = -1;
		// Indexes the saved list with the sorted list's count; both lists hold the same ships, so
		// the search finds the edited ship's saved position.
		for (int i=0; i<mSortedShips.Count; ++i) {
			if (PlayerInfoScript.GetInstance().SaveData.Ships[i].Data.DeNAID == edited_ship.Data.DeNAID) {
				edited_ship_index = i;
				break;
			}
		}

		// set the highlighted ship
		PlayerInfoScript.GetInstance().SaveData.HighlightedShipIndex = edited_ship_index;
		
		// get current ship based on highlighted ship
		Ship current_ship = PlayerInfoScript.GetInstance().GetCurrentShip();
		
		// reassign current ship pirates
		current_ship.AssignedPirates.Clear();
		// Reads exactly three working entries; the OK button only appears when three are placed.
		for (int i = 0; i < MAX_OCCUPIED_SHIP_NODES; ++i) {
			current_ship.AssignPirate(mAssignedPiratesForEditing[i].mPirate, mAssignedPiratesForEditing[i].mSlot);
		}
	}
	
	public float GetGridYPos()
	{
		return this.CrewListGrid.transform.position.y;
	}
	
	public void ShowBank()
	{
		BankScreenController.Instance.Show();
	}
	
	public void UnhideSkullFX()
	{
	}
	
	/// <summary>
	/// Clears the singleton reference so the instance accessor does not return a destroyed object.
	/// </summary>
	void OnDestroy()
	{
		if (m_Instance == this)
		{
			m_Instance = null;		
		}
	}
}
