/*
 * Parses JSON account data held as strings and copies it into the singleton player state returned
 * by PlayerInfoScript.GetInstance(). SaveUserData stores a full payload in a static field.
 * ProcessUserData later splits that payload with CyreRia.Utils into gamer, progress and gifts
 * sections and runs PopulateUserData, PopulateProgressData and PopulateGiftsData in that order
 * with update set to false. ProcessUpdatedUserData runs the same chain on a delta payload with
 * update set to true, which skips tutorial restoration, the weekly reset and world unlocking. Each
 * Populate method swallows any exception, so a malformed section keeps every field it had already
 * written before the failure.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Stateless apart from the stored payload; every member is static and writes into the shared
/// PlayerInfoScript instance.
/// </summary>
public class BridaFenInterfaceUser
{
	/// <summary>
	/// Holds the last non-empty payload given to SaveUserData. ProcessUserData and
	/// ProcessBonusStageInfo read it, so SaveUserData must run first or they see an empty string.
	/// </summary>
	static string mMasterUserdata = string.Empty;

	/// <summary>
	/// An empty string is ignored and the previous payload is kept; a null argument throws on the
	/// Length check.
	/// </summary>
	public static void SaveUserData( string completeData )
	{
		if ( completeData.Length != 0 )
		{
			mMasterUserdata = completeData;
		}
	}

	/// <summary>
	/// Walks the top-level keys of the gamer JSON object and writes each recognised section into
	/// the player state; unknown keys are ignored. timestamp is the payload time in seconds and
	/// turns absolute server times into relative ones; update is true for a delta and false for a
	/// full load.
	/// </summary>
	public static void PopulateUserData( string gamer, int timestamp, bool update )
	{
		try 
		{

			// -1 means the key was not present, so the code after the loop can tell a delta
			// without weekly points from a real value.
			int weeklyRepPoints = -1;

			// MiniJSON returns objects as Dictionary<string, object> and arrays as List<object>.
			// The casts below rely on that shape, and a mismatch throws into the empty catch,
			// which ends the whole parse.
			Dictionary<string, System.Object> dictionary = Json.Deserialize (gamer) as Dictionary<string, System.Object>;
			foreach( KeyValuePair<string, System.Object> objPair in dictionary )
			{
				switch ( objPair.Key ) 
				{
				case "characters":
					Dictionary<string, System.Object> characters = (Dictionary<string, System.Object>)objPair.Value;
					foreach( KeyValuePair<string, System.Object> objCharacterPair in characters )
					{
						Dictionary<string, System.Object> characterEntry = (Dictionary<string, System.Object>)objCharacterPair.Value;
						// Character keys are 1-based while GetPirate takes a 0-based index, so key
						// "3" selects pirate 2.
						int pirateID = Convert.ToInt32(objCharacterPair.Key) - 1;
						Pirate pirate = PlayerInfoScript.GetInstance().GetPirate( pirateID );

						foreach( KeyValuePair<string, System.Object> objCharacterEntryPair in characterEntry )
						{
							switch ( objCharacterEntryPair.Key ) 
							{
							case "id":
								break;
							// Replaces the pirate's data record with the one whose id matches
							// characterRankId.
							case "characterRankId":
								int pirateDataID = Convert.ToInt32( objCharacterEntryPair.Value );
								pirate.Data = PirateDataManager.Instance.GetData( pirateDataID );
								break;
							case "xp":
								pirate.XP = Convert.ToInt32( objCharacterEntryPair.Value );
								break;
							case "rank":
								break;
							case "status":
								// Any status other than 1 or 2, including 0 or a negative value,
								// hides the pirate and marks it unrecruited.
								int piratestatus = Convert.ToInt32( objCharacterEntryPair.Value );
								//Unveiled and Unrecruited is set to 1
								//Unveiled and Recruited is set to 2
								if( piratestatus == 1 )
								{
									pirate.Unveiled = true;
									pirate.Recruited = false;
								}
								else if( piratestatus == 2 )
								{
									pirate.Unveiled = true;
									pirate.Recruited = true;
								}
								else
								{
									pirate.Unveiled = false;
									pirate.Recruited = false;
								}
								break;
							// Weapon, armor and accessory entries share one shape: "id" selects
							// the GearData record and "xp" sets the matching XP field. Other keys
							// are skipped.
							case "weapon":
								Dictionary<string, System.Object> weaponEntry = (Dictionary<string, System.Object>)objCharacterEntryPair.Value;
								foreach( KeyValuePair<string, System.Object> objWeaponPair in weaponEntry )
								{
									switch( objWeaponPair.Key )
									{
									case "id":
										int weaponGearId = Convert.ToInt32( objWeaponPair.Value );
										GearData weapon = GearDataManager.Instance.GetData( weaponGearId );
										pirate.Weapon = weapon;
										break;
									case "xp":
										pirate.WeaponXP = Convert.ToInt32( objWeaponPair.Value );
										break;
									}
								}
								break;
							case "armor":
								Dictionary<string, System.Object> armorEntry = (Dictionary<string, System.Object>)objCharacterEntryPair.Value;
								foreach( KeyValuePair<string, System.Object> objArmorPair in armorEntry )
								{
									switch( objArmorPair.Key )
									{
									case "id":
										int armorGearId = Convert.ToInt32( objArmorPair.Value );
										GearData armor = GearDataManager.Instance.GetData( armorGearId );
										pirate.Armor = armor;
										break;
									case "xp":
										pirate.ArmorXP = Convert.ToInt32( objArmorPair.Value );
										break;
									}
								}
								break;
							case "accessory":
								Dictionary<string, System.Object> accessoryEntry = (Dictionary<string, System.Object>)objCharacterEntryPair.Value;
								foreach( KeyValuePair<string, System.Object> objAccessoryPair in accessoryEntry )
								{
									switch( objAccessoryPair.Key )
									{
									case "id":
										int accessoryGearId = Convert.ToInt32( objAccessoryPair.Value );
										GearData accessory = GearDataManager.Instance.GetData( accessoryGearId );
										pirate.Accessory = accessory;
										break;
									case "xp":
										pirate.AccessoryXP = Convert.ToInt32( objAccessoryPair.Value );
										break;
									}
								}
								break;
							}
						}
					}
					break;
				case "items":
					Dictionary<string, System.Object> items = (Dictionary<string, System.Object>)objPair.Value;
					foreach( KeyValuePair<string, System.Object> objItemPair in items )
					{
						// The dictionary key supplies the item id, but an "itemId" field inside
						// the entry overrides it. The quantity stays -1 when the entry has no
						// "quantity".
						Dictionary<string, System.Object> itemsEntry =  (Dictionary<string, System.Object>)objItemPair.Value;

						int itemId = Convert.ToInt32( objItemPair.Key );
						int itemQuantity = -1;

						foreach( KeyValuePair<string, System.Object> objItemEntryPair in itemsEntry )
						{
							switch( objItemEntryPair.Key )
							{
							case "itemId":
								itemId = Convert.ToInt32( objItemEntryPair.Value );
								break;
							case "quantity":
								itemQuantity = Convert.ToInt32( objItemEntryPair.Value );
								break;
							}
						}

						// Id 1001 sets the coin count, 2001 sets the standard key count, 2002
						// changes nothing, and any other id is treated as a craft item. Ids with
						// no CraftItemData are dropped.
						if( itemId == 1001 )
						{
							PlayerInfoScript.GetInstance().SaveData.Coins = itemQuantity;
						}
						else if( itemId == 2001 )
						{
							PlayerInfoScript.GetInstance().SaveData.StandardKeys = itemQuantity;
						}
						else if ( itemId == 2002 )
						{
							//goldkeys
						}
						else
						{
							CraftItemData craftItemData = CraftItemDataManager.Instance.GetData( itemId );

							if( craftItemData != null )
							{
								CraftQuantity craftQuantity = PlayerInfoScript.GetInstance().GetCraftQuantity( craftItemData );
								craftQuantity.Amount = itemQuantity;
							}
						}
					}
					break;

				case "ships":
					Dictionary<string, System.Object> ships = (Dictionary<string, System.Object>)objPair.Value;
					foreach( KeyValuePair<string, System.Object> shipPair in ships )
					{
						Dictionary<string, System.Object> shipEntry =  (Dictionary<string, System.Object>)shipPair.Value;

						// As with items, an "id" field inside the entry replaces the key. The
						// status stays -1 when it is absent.
						int shipId = Convert.ToInt32( shipPair.Key );
						int shipStatus = -1;

						foreach( KeyValuePair<string, System.Object> shipEntryPair in shipEntry )
						{
							switch( shipEntryPair.Key )
							{
							case "id":
								shipId = Convert.ToInt32( shipEntryPair.Value );
								break;
							case "status":
								shipStatus = Convert.ToInt32( shipEntryPair.Value );
								break;
							}
						}

						// Ships with no ShipData are skipped. Otherwise status 1 unveils the ship
						// without purchasing it, status 2 sets both flags, and anything else,
						// including a missing status, clears both.
						ShipData shipData = ShipDataManager.Instance.GetData( shipId );

						if( shipData != null )
						{
							Ship ship = PlayerInfoScript.GetInstance().GetShip( shipData.KFFID );

							//Unveiled and Unpurchased is set to 1
							//Unveiled and Purchased is set to 2

							if( shipStatus == 1 )
							{
								ship.Unveiled = true;
								ship.Purchased = false;
							}
							else if( shipStatus == 2 )
							{
								ship.Unveiled = true;
								ship.Purchased = true;
							}
							else
							{
								ship.Unveiled = false;
								ship.Purchased = false;
							}
						}
					}
					break;

				case "news":
					// News ids are appended to ReadNewsItems; nothing here clears the list or
					// removes duplicates.
					List<object> newsList = ( List<object> )objPair.Value;
					for( int i = 0; i < newsList.Count; ++i )
					{
						int newsId = Convert.ToInt32( newsList [ i ] );
						PlayerInfoScript.GetInstance().SaveData.ReadNewsItems.Add( newsId );
					}
					break;

				case "gifts":
					Dictionary<string, System.Object> gifts = (Dictionary<string, System.Object>)objPair.Value;
					foreach( KeyValuePair<string, System.Object> giftPair in gifts )
					{
						Dictionary<string, System.Object> giftEntry =  (Dictionary<string, System.Object>)giftPair.Value;

						// Gift parsing here matches PopulateGiftsData. Every field defaults to -1
						// and msg defaults to empty until a key supplies it.
						int giftId = Convert.ToInt32( giftPair.Key );
						int type = -1;
						int value = -1;
						int quantity = -1;
						int expireAt = -1;
						int receivedAt = -1;
						string msg = string.Empty;

						foreach( KeyValuePair<string, System.Object> giftEntryPair in giftEntry )
						{
							switch (giftEntryPair.Key) 
							{
							case "type":
								type = Convert.ToInt32( giftEntryPair.Value );
								break;
							case "value":
								value = Convert.ToInt32( giftEntryPair.Value );
								break;
							case "quantity":
								quantity = Convert.ToInt32( giftEntryPair.Value );
								break;
							case "expireAt":
								// Converted to seconds left. With timestamp 1000 and expireAt 1300
								// the result is 300; an expiry already in the past is clamped to
								// 0.
								expireAt = Convert.ToInt32( giftEntryPair.Value ) - timestamp;
								if( expireAt < 0 )
								{
									expireAt = 0;
								}
								break;
							case "receivedAt":
								// Converted to seconds elapsed, and a receive time later than
								// timestamp has its sign flipped. With timestamp 1000 and
								// receivedAt 880 the result is 120, which mMinutesAgo turns into 2
								// by integer division.
								receivedAt = timestamp - Convert.ToInt32( giftEntryPair.Value );
								if( receivedAt < 0 )
								{
									receivedAt *= -1;
								}
								break;
							case "msg":
								msg = Convert.ToString( giftEntryPair.Value );
								break;
							}
						}
					
						BridaFenInterface.UnclaimedGift newGift = new BridaFenInterface.UnclaimedGift();
						newGift.mMinutesAgo = receivedAt / 60;
						newGift.mQuantity = quantity;
						newGift.mExpireAt = expireAt;
						newGift.mType = type;
						newGift.mValue = value;
						newGift.mGiftId = giftId;

						string giftName = string.Empty;

						// Types 1, 3, 5, 6 and 7 map to GiftType values and default names. Any
						// other type leaves mGiftType at its default and gets the name "Unknown
						// Gift". A non-empty msg replaces the default name.
						if( type == 3 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.ShipGift;
							giftName = "Ship Gift";
						}
						else if( type == 5 )//Treasure "Pack"
						{
							newGift.mGiftType = BridaFenInterface.GiftType.TreasurePackGift;
							giftName = "Treasure Pack Gift";
						}
						else if( type == 6 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.PirateGift;
							giftName = "Pirate Gift";
						}
						else if( type == 7 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.PremiumCurrencyGift;
							giftName = "Gold Coin Gift";
						}
						else if( type == 1 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.CurrencyGift;
							giftName = "Currency Gift";
						}
						else
						{
							giftName = "Unknown Gift";
						}

						if( msg == string.Empty )
						{
							newGift.mName = giftName;
						}
						else
						{
							newGift.mName = msg;
						}

						// Each parsed gift is appended to SaveData.Gifts.
						PlayerInfoScript.GetInstance().SaveData.Gifts.Add( newGift );	
					}
					break;

				case "nickname":
					String playerName = Convert.ToString( objPair.Value );
					PlayerInfoScript.GetInstance().SaveData.PlayerName = playerName;
					break;

				case "stats":
					Dictionary<string, System.Object> stats = (Dictionary<string, System.Object>)objPair.Value;

					foreach( KeyValuePair<string, System.Object> statsPair in stats )
					{
						switch( statsPair.Key )
						{
						case "battleEnergyRecoverAt":
							// Seconds until battle energy is full, clamped to 0 when the recovery
							// time has already passed.
							int batteryNextMaxTime = Convert.ToInt32( statsPair.Value ) - timestamp;
							if( batteryNextMaxTime < 0 )
							{
								batteryNextMaxTime = 0;
							}

							PlayerInfoScript.GetInstance().SaveData.BattleEnergySecondsUntilMax = batteryNextMaxTime;
							break;

						case "xp":
							int xp = Convert.ToInt32( statsPair.Value );
							PlayerInfoScript.GetInstance().SaveData.XP = xp;
							break;
						}
					}
					break;	
				
				case "tutorialStates":
					// Tutorial state is only restored on a full load, so a delta cannot move the
					// tutorial controllers.
					if (!update) 
					{
						List<object> tutorialStates = (List<object>)objPair.Value;

						// The first array element is the main tutorial state and is cast directly
						// to TutorialState. A missing element counts as 0, and 0 also reports
						// JustStarted to analytics.
						int temp1 = 0;
						if( tutorialStates.Count > 0 )
						{
							temp1 = Convert.ToInt32( tutorialStates [ 0 ] );
						}
						PlayerInfoScript.GetInstance().SaveData.TutorialState = temp1;
						TutorialController.GetInstance().GoToTutorialState( (TutorialState)temp1, false, false );
						
						if (temp1 == 0) 
						{
							TutorialController.GetInstance().ReportAnalytics(TutorialState.JustStarted);
						}
					
						int temp2 = 0;
						if( tutorialStates.Count > 1 )
						{
							temp2 = Convert.ToInt32( tutorialStates [ 1 ] );
						}
						// The second element is a bit field: bit 0 means the ability tutorial was
						// shown, bit 1 means PvP is finished and bit 2 means the blacksmith
						// tutorial is finished. For example, 5 sets the ability and blacksmith
						// flags and leaves PvP unfinished.
						bool abilityTutorialShown = ( (temp2 & 1) != 0 );
						bool pvpTutorialFinished = ( (temp2 & 2) != 0 );
						bool blacksmithTutorialFinished = ( (temp2 & 4) != 0 ); 
						
						PlayerInfoScript.GetInstance().SaveData.AbilityTutorialShown = abilityTutorialShown;
						
						PlayerInfoScript.GetInstance().SaveData.PvpTutorialFinished = pvpTutorialFinished;
						TutorialController.GetInstance().GoToPvpTutorialState( pvpTutorialFinished ? PvpTutorialState.PvpTutorialFinished : PvpTutorialState.None, false, false );

						PlayerInfoScript.GetInstance().SaveData.BlacksmithTutorialFinished = blacksmithTutorialFinished;
						TutorialController.GetInstance().GoToBlacksmithTutorialState( blacksmithTutorialFinished ? BlacksmithTutorialState.BlacksmithTutorialFinished : BlacksmithTutorialState.None, false, false );
						
						int temp3 = 0;
						if( tutorialStates.Count > 2 )
						{
							temp3 = Convert.ToInt32(tutorialStates[2]);
						}
						
						// The third element holds one bit per pirate in SaveData.Pirates order,
						// and the int width caps this at 32 pirates. For example, 6 marks pirates
						// 1 and 2 as having seen the weapon tutorial.
						for( int i = 0; i < PlayerInfoScript.GetInstance().SaveData.Pirates.Count && i < 32; ++i )
						{
							Pirate pirate = PlayerInfoScript.GetInstance().SaveData.Pirates[ i ];
							bool weaponTutorialShown = ( (temp3 & ( 1 << i ) ) != 0 );
					
							pirate.WeaponTutorialShown = weaponTutorialShown;
						}
					}
					break;
				
				case "repPoints":
					PlayerInfoScript.GetInstance().SaveData.RepPoints = Convert.ToInt32( objPair.Value );
					break;
				
				case "weeklyRepPoints":
					// Only captured here and applied after the loop, where a missing value is
					// handled.
					weeklyRepPoints = Convert.ToInt32( objPair.Value );
					break;
				
				case "lastPvpAttacked":
					int lastTimeAttacked = Convert.ToInt32( objPair.Value );
					PlayerInfoScript.GetInstance().SaveData.LastTimeAttacked = lastTimeAttacked;
					break;

				case "lastHelpRequested":
					int lastTimeBonusHelpRequested = Convert.ToInt32( objPair.Value );
					PlayerInfoScript.GetInstance().SaveData.LastTimeBonusHelpRequested = lastTimeBonusHelpRequested;
					break;

				case "inviteStampCount":
					PlayerInfoScript.GetInstance().SaveData.FriendInvitesAccepted = Convert.ToInt32( objPair.Value );
					break;

				case "inviteBonusStart":
					int friendInviteBonusStarted = Convert.ToInt32( objPair.Value );
					// The remaining bonus time is the configured duration minus the seconds since
					// the start. With a duration of 86400 and a start 3600 seconds before
					// timestamp, the result is 82800. No clamp is applied, so an expired bonus
					// gives a negative value.
					int secondsSinceFriendBonusStarted = timestamp - friendInviteBonusStarted;
					PlayerInfoScript.GetInstance().SaveData.FriendInviteEventTimeUntilEnd = KeyValuesDataManager.Instance.GetFriendInviteBonusDuration() - secondsSinceFriendBonusStarted;
					break;

				case "pvpShipAndCrew":
					break;
				}
			}

			// On a full load, a missing weeklyRepPoints resets the value to 0. On a delta, the
			// value is only written when the key was present.
			if ( !update || weeklyRepPoints != -1 )
			{
				if( weeklyRepPoints == -1 )
				{
					weeklyRepPoints = 0;
				}
				PlayerInfoScript.GetInstance().SaveData.WeeklyRepPoints = weeklyRepPoints;
			}

			// Runs after all sections so CheckBonusStage sees the updated state; it is skipped if
			// any earlier step threw.
			PlayerInfoScript.GetInstance().StateData.mBonusStageInfo = BridaFenInterface.CheckBonusStage();

		} 
		catch( Exception )
		{
		} 
		finally
		{

		}

	}

	/// <summary>
	/// Reads the progress JSON, where only "stages" has an effect. Stage keys are QuestData ids,
	/// and each "stars" value is written through SetQuestStars at that quest's index.
	/// </summary>
	public static void PopulateProgressData( string gamerprogress, bool update )
	{
		try 
		{
			Dictionary<string, System.Object> progressDictionary = Json.Deserialize (gamerprogress) as Dictionary<string, System.Object>;
			foreach( KeyValuePair<string, System.Object> objPair in progressDictionary )
			{
				switch ( objPair.Key ) 
				{
				case "regions":
					break;

				case "stages": //NOTE Quest is referenced as a Stage here.
					PlayerInfoScript playerInfo = PlayerInfoScript.GetInstance();
					Dictionary<string, System.Object> stages = (Dictionary<string, System.Object>)objPair.Value;
					int topCompletedStageId = 0;

					foreach( KeyValuePair<string, System.Object> objStagePair in stages )
					{
						Dictionary<string, System.Object> stageEntry = (Dictionary<string, System.Object>)objStagePair.Value;
						int stageId = Convert.ToInt32( objStagePair.Key );

						// Tracks the highest stage id key seen; with keys 4, 12 and 7 the result
						// is 12.
						if( topCompletedStageId < stageId )
						{
							topCompletedStageId = stageId;
						}

						QuestData stageData = QuestDataManager.Instance.GetData( stageId );

						foreach( KeyValuePair<string, System.Object> objStageEntryPair in stageEntry )
						{
							switch( objStageEntryPair.Key )
							{
							case "status":
								break;
							case "stageId":
								break;
							case "stars":
								int stars = Convert.ToInt32( objStageEntryPair.Value );
								// For an id with no QuestData, stageData is null, so this access
								// throws and the catch ends the parse.
								playerInfo.SetQuestStars( stageData.QuestIndex, stars );
								break;
							case "isGotLootChest":
								break;
							}
						}

					}

					// Full load only: stores the top id as TopCompletedQuestIndex and unlocks the
					// world of the next quest (id 13 in the example). When no next quest exists,
					// it unlocks the world of the top quest itself. With no stage entries the top
					// id stays 0, so the lookup uses id 1.
					if( !update )
					{
						playerInfo.SaveData.TopCompletedQuestIndex = topCompletedStageId;

						QuestData nextStage = QuestDataManager.Instance.GetData( topCompletedStageId + 1 );

						if( nextStage != null )
						{
							PlayerInfoScript.GetInstance().SetWorldAsUnlocked( nextStage.World );
						}
						else
						{
							QuestData lastStage = QuestDataManager.Instance.GetData( topCompletedStageId );
							PlayerInfoScript.GetInstance().SetWorldAsUnlocked( lastStage.World );
						}
					}

					break;
				
				case "timestamp":
					break;

				}
			}

		} 
		catch( Exception )
		{
		} 
		finally
		{

		}
	}

	/// <summary>
	/// Gift parsing here matches the "gifts" section of PopulateUserData but reads a separate gifts
	/// payload. Its top-level "gifts" key is the only one handled, and each gift is appended
	/// without clearing existing ones.
	/// </summary>
	public static void PopulateGiftsData( string gamergifts, int timestamp )
	{
		try 
		{
			Dictionary<string, System.Object> giftsDictionary = Json.Deserialize (gamergifts) as Dictionary<string, System.Object>;
			foreach( KeyValuePair<string, System.Object> objPair in giftsDictionary )
			{
				switch ( objPair.Key ) 
				{
				case "gifts":
					Dictionary<string, System.Object> gifts = (Dictionary<string, System.Object>)objPair.Value;
					foreach( KeyValuePair<string, System.Object> giftPair in gifts )
					{
						Dictionary<string, System.Object> giftEntry =  (Dictionary<string, System.Object>)giftPair.Value;

						int giftId = Convert.ToInt32( giftPair.Key );
						int type = -1;
						int value = -1;
						int quantity = -1;
						int expireAt = -1;
						int receivedAt = -1;
						string msg =string.Empty;

						foreach( KeyValuePair<string, System.Object> giftEntryPair in giftEntry )
						{
							switch (giftEntryPair.Key) 
							{
							case "type":
								type = Convert.ToInt32( giftEntryPair.Value );
								break;
							case "value":
								value = Convert.ToInt32( giftEntryPair.Value );
								break;
							case "quantity":
								quantity = Convert.ToInt32( giftEntryPair.Value );
								break;
							case "expireAt":
								expireAt = Convert.ToInt32( giftEntryPair.Value ) - timestamp;
								if( expireAt < 0 )
								{
									expireAt = 0;
								}
								break;
							case "receivedAt":
								receivedAt = timestamp - Convert.ToInt32( giftEntryPair.Value );
								if( receivedAt < 0 )
								{
									receivedAt *= -1;
								}
								break;
							case "msg":
								msg = Convert.ToString( giftEntryPair.Value );
								break;
							}
						}
						
						BridaFenInterface.UnclaimedGift newGift = new BridaFenInterface.UnclaimedGift();
						newGift.mMinutesAgo = receivedAt / 60;
						newGift.mQuantity = quantity;
						newGift.mExpireAt = expireAt;
						newGift.mType = type;
						newGift.mValue = value;
						newGift.mGiftId = giftId;

						string giftName = string.Empty;

						if( type == 3 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.ShipGift;
							giftName = "Ship Gift";
						}
						else if( type == 5 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.TreasurePackGift;
							giftName = "Treasure Pack Gift";
						}
						else if( type == 6 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.PirateGift;
							giftName = "Pirate Gift";
						}
						else if( type == 7 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.PremiumCurrencyGift;
							giftName = "Gold Coin Gift";
						}
						else if( type == 1 )
						{
							newGift.mGiftType = BridaFenInterface.GiftType.CurrencyGift;
							giftName = "Currency Gift";
						}
						else
						{
							giftName = "Unknown Gift";
						}

						if( msg == string.Empty )
						{
							newGift.mName = giftName;
						}
						else
						{
							newGift.mName = msg;
						}
						
						PlayerInfoScript.GetInstance().SaveData.Gifts.Add( newGift );	
					}
					break;
				}
			}
		} 
		catch( Exception )
		{
		} 
		finally
		{

		}
	}

	/// <summary>
	/// Returns a new BonusStageInfo built from the "bonusStage" object. It returns null when the
	/// key is absent, when the JSON is not an object, or when parsing throws. Fields with no
	/// matching key keep their defaults.
	/// </summary>
	public static BridaFenInterface.BonusStageInfo PopulateBonusStageData( string gamer, int timestamp )
	{
		try 
		{
			Dictionary<string, object> gamerDictionary = Json.Deserialize (gamer) as Dictionary<string, object>;
			if( gamerDictionary.ContainsKey( "bonusStage" ) )
			{
				Dictionary<string, System.Object> bonusStageDictionary = (Dictionary<string, System.Object>)gamerDictionary[ "bonusStage" ];
				BridaFenInterface.BonusStageInfo bonusStageInfo = new BridaFenInterface.BonusStageInfo();
				
				string rawLogResults = "";

				foreach( KeyValuePair<string, System.Object> objPair in bonusStageDictionary )
				{
					switch ( objPair.Key ) 
					{
					case "stageId":
						bonusStageInfo.mStageID = Convert.ToInt32( objPair.Value );
						break;
					
					case "end":
						// Seconds until the bonus stage ends, clamped to 0 once the end time has
						// passed.
						bonusStageInfo.mSecondsUntilEnd = Convert.ToInt32( objPair.Value ) - timestamp;
						if( bonusStageInfo.mSecondsUntilEnd < 0 )
						{
							bonusStageInfo.mSecondsUntilEnd = 0;
						}
						break;
					
					case "startTimestamps":
						// A value that is not a list leaves mStartTimestamps unset; otherwise each
						// entry is converted to an int in order.
						List<object> timestampsList = objPair.Value as List<object>;

						if( timestampsList != null )
						{
							rawLogResults = "\nBonusStage Timestamp Count: " + timestampsList.Count;

							int[] timestamps = new int[ timestampsList.Count ];
							for( int i = 0; i < timestampsList.Count; ++i )
							{
								object entry = timestampsList[ i ];
								rawLogResults += "\nTimestamp " + i + ": " + ( entry != null ? entry.ToString() : "null" );
								timestamps[ i ] = Convert.ToInt32( timestampsList[ i ] );
							}
							bonusStageInfo.mStartTimestamps = timestamps;
						}
						else
						{
							rawLogResults = "BonusStage startTimestamps: null" + "\nType: " + ( objPair.Value != null ? objPair.Value.GetType().ToString() : "null" );
						}
						break;

					}
				}

				return bonusStageInfo;
			}
			return null;
		} 
		catch( Exception )
		{
		} 
		finally
		{

		}

		return null;
	}

	/// <summary>
	/// Reads the bonus stage from the stored payload. Unlike ProcessUserData, it does not call
	/// CheckTheResult. It returns null when the updated or gamer section is empty.
	/// </summary>
	public static BridaFenInterface.BonusStageInfo ProcessBonusStageInfo()
	{
		int timestamp = Convert.ToInt32( CyreRia.Utils.GetTimestamp( mMasterUserdata ) );
		string updated = CyreRia.Utils.GetUpdated( mMasterUserdata );
		if( updated.Length == 0 ) 
		{
			return null;
		}
		string gamer = CyreRia.Utils.GetGamer( updated );
		if( gamer.Length == 0 ) 
		{
			return null;
		}
	
		return PopulateBonusStageData( gamer, timestamp );
	}

	/// <summary>
	/// Full load. Returns false when no payload is stored, when CheckTheResult rejects it, or when
	/// the updated or gamer section is empty. Otherwise it returns true, even if a parser failed
	/// internally, because the parsers swallow exceptions.
	/// </summary>
	public static bool ProcessUserData()
	{
		if( mMasterUserdata.Length == 0 ) 
		{
			return false;// error condition
		}
		
		if( CyreRia.Utils.CheckTheResult( mMasterUserdata ) == false )
		{
			return false;
		}
		int timestamp = Convert.ToInt32( CyreRia.Utils.GetTimestamp( mMasterUserdata ) );

		string updated = CyreRia.Utils.GetUpdated( mMasterUserdata );
		if( updated.Length == 0 ) 
		{
			 return false;
		}

		string gamer = CyreRia.Utils.GetGamer( updated );
		if( gamer.Length == 0 ) 
		{
			return false;
		}

		// Clears stars and hides every ship before parsing, so quests and ships missing from the
		// payload end up with no stars and hidden. Only the ships listed in the payload are set
		// again.
		PlayerInfoScript.GetInstance().SaveData.QuestStars.Clear();

		foreach (Ship ship	 in PlayerInfoScript.GetInstance().SaveData.Ships) 
		{
			ship.Unveiled = ship.Purchased = false;
		}
		
		PopulateUserData( gamer, timestamp, false );
		
		string gamerProgress = CyreRia.Utils.GetGamerProgress( updated );
		if( gamer.Length == 0 ) 
		{
			return false;
		}

		PopulateProgressData( gamerProgress, false );
		
		string gamerGifts = CyreRia.Utils.GetGamerGifts( updated );
		// A missing gifts section still counts as success.
		if( gamerGifts.Length == 0 ) 
		{
			return true;
		}
		
		PopulateGiftsData( gamerGifts, timestamp );
		
		return true;
	}

	/// <summary>
	/// Applies a delta without clearing anything first, so only values present in it change. Only a
	/// CheckTheResult failure returns false. An empty delta or an empty updated, gamer, progress or
	/// gifts section counts as success and stops the chain at that point.
	/// </summary>
	public static bool ProcessUpdatedUserData( string deltaJson )
	{
		if( deltaJson.Length == 0 )
		{
			return true; //Nothing to do.
		}

		if( CyreRia.Utils.CheckTheResult( deltaJson ) == false )
		{
			return false;
		}
		int timestamp = Convert.ToInt32( CyreRia.Utils.GetTimestamp( deltaJson ) );
		
		string updated = CyreRia.Utils.GetUpdated( deltaJson );
		if( updated.Length == 0 ) 
		{
			return true;
		}

		string gamer = CyreRia.Utils.GetGamer( updated );
		if( gamer.Length == 0 ) 
		{
			return true;
		}
		
		// update is true here, so tutorial state, the weekly reset and world unlocking are left as
		// they were.
		PopulateUserData( gamer, timestamp, true );

		string gamerProgress = CyreRia.Utils.GetGamerProgress( updated );
		if( gamerProgress.Length == 0 ) 
		{
			return true;
		}

		PopulateProgressData( gamerProgress, true );
		
		string gamerGifts = CyreRia.Utils.GetGamerGifts( updated );
		if( gamerGifts.Length == 0 ) 
		{
			return true;
		}
		
		PopulateGiftsData( gamerGifts, timestamp );

		return true;
	}
}
