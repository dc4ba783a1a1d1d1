/*
 * Turns raw server reply strings into BridaFenInterface result objects for stage begin and end,
 * PvP begin and end, bonus stage begin and end, gacha spins, and ship or pirate purchases. Every
 * Process method takes the same path. It rejects empty input, has CyreRia.Utils.CheckTheResult
 * accept the raw text, takes the payload from CyreRia.Utils.GetResult, and deserializes it with
 * MiniJSON. It then walks the keys it knows and copies converted values into a freshly created
 * result. Any failure on that path sets mResult to UnknownError and returns at once; only a full
 * pass sets Success. The Convert helpers at the end build JSON array text from arrays and turn
 * MiniJSON lists back into typed arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;
using CyreRia;

/// <summary>
/// All members are static, so the parsers are called on the type itself. Each call builds and
/// returns its own result object and writes nothing to the static fields below, so one call never
/// sees another call's data.
/// </summary>
public class BridaFenInterfaceUtil
{
    /// <summary>
    /// These string-to-int lookups are declared without initializers, so each holds null until
    /// something assigns it. Indexing one before that throws NullReferenceException, and indexing a
    /// filled one with an absent key throws KeyNotFoundException rather than giving 0.
    /// </summary>
    static Dictionary<string, int> pirateTypes;
    static Dictionary<string, int> weaponTypes;
    static Dictionary<string, int> armorTypes;
    static Dictionary<string, int> accessoryTypes;
    static Dictionary<string, int> gemTypes;
    static Dictionary<string, int> stageIDs;
    static Dictionary<string, int> levelReqStageRankIDs;
    static Dictionary<string, int> stageRankIDs;
    static Dictionary<string, int> costTypeIDs;
    static Dictionary<string, int> itemIDs;
    static Dictionary<string, int> gachaCodes;
    static Dictionary<string, int> dnGachaCodes;
    static Dictionary<string, int> dnTransactionCodes;
    static Dictionary<string, int> dnPirateFusionCodes;
    static Dictionary<string, int> dnPirateSellCodes;
    static Dictionary<string, int> pirateInfoCodes;
    static Dictionary<string, int> gemsestCodes;
    static Dictionary<string, int> SpanshipprrestCodes;
    static Dictionary<string, int> SpwsandpirateCodes;
    static Dictionary<string, int> specificshipCodes;
    static Dictionary<string, int> specificPirateCodes;
    static Dictionary<string, int> extsaleCodes;
    static Dictionary<string, int> extsaleshipCodes;
    static Dictionary<string, int> extsalepirateCodes;
    static Dictionary<string, int> extsaleevolveCodes;
    //In App Store title Code
    static Dictionary<string, int> iapcodes;
    /// <summary>
    /// Like the lookups above, these purchase tables start out null and follow the same indexing
    /// rules.
    /// </summary>
    static Dictionary<string, int> iaptitlecodes;
    static Dictionary<string, int> iapfreshtitlecodes;
    static Dictionary<string, int> silverpackcodes;
    
    /// <summary>
    /// A System.Converter&lt;int, string&gt; delegate slot with no initializer; it stays null until
    /// assigned, and invoking it while null throws NullReferenceException.
    /// </summary>
    static Converter<int, string> myConverter;

    /// <summary>
    /// Parses the reply to starting a normal stage. Only lootDrops ends up in the result, as the
    /// per-slot flags in mPirateDropsLoot. lootChests is read with the same casts and indexing, so
    /// a malformed chest list still fails the whole call. Keys not named in the switch are skipped,
    /// and a reply with neither key still ends in Success.
    /// </summary>
    public static BridaFenInterface.StageBeginResult ProcessBeginStageData( string beginStateData )
    {
        BridaFenInterface.StageBeginResult beginRes = new BridaFenInterface.StageBeginResult();

        // Length is read before the try, so a null argument throws NullReferenceException out to
        // the caller instead of becoming UnknownError. Only an empty string is turned into an
        // error code here.
        if( beginStateData.Length == 0 )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        // The raw text must pass CyreRia.Utils.CheckTheResult before anything is parsed. A
        // rejection yields the same UnknownError as every other failure, so a caller can't tell a
        // rejected reply from malformed JSON by the code alone.
        if( !CyreRia.Utils.CheckTheResult( beginStateData ) )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }

        // Only the string returned by GetResult is parsed as JSON; the raw argument is not looked
        // at again after this point.
        string result = CyreRia.Utils.GetResult( beginStateData );
        if( result.Length == 0 )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        // Every cast, index and conversion below runs inside this try. A wrong JSON shape throws
        // InvalidCastException, a missing key read through an indexer throws KeyNotFoundException,
        // and an over-long list throws IndexOutOfRangeException. All of them land in the catch and
        // become UnknownError.
        try
        {
            Dictionary<string, object> dict;
            // MiniJSON yields Dictionary<string, object> for a JSON object and List<object> for an
            // array. This cast therefore requires the payload to be an object, and an array or
            // bare value throws here.
            dict = ( Dictionary<string, object> )MiniJSON.Json.Deserialize( result );
            foreach( KeyValuePair<string, object> obj in dict )
            {
                switch( obj.Key )
                {
                    case "lootDrops":
                        // Exactly three slots. A list of two flags fills slots 0 and 1 and leaves
                        // slot 2 false. A list of four throws when i reaches 3, which fails the
                        // whole call.
                        bool[] lootPirates = new bool[3];
                        int i = 0;
                        List<object> lootList = (List<object>)obj.Value;
                        foreach( var val in lootList )
                        {
                            // Indexing lootList by the counter i picks the same element the
                            // foreach is on. Convert.ToBoolean keeps a JSON true or false as is
                            // and treats a number as true when nonzero, so [1, 0, true] gives
                            // true, false, true.
                            lootPirates[i] = System.Convert.ToBoolean( lootList[i] );
                            i++;
                        }
                        // Assigned only when lootDrops is present. Without that key,
                        // mPirateDropsLoot keeps whatever value the result type starts with.
                        beginRes.mPirateDropsLoot = lootPirates;
                        break;
                    // Parsed the same way into its own three-slot array. More than three entries,
                    // or a value Convert.ToBoolean rejects, sends the whole reply to the catch.
                    case "lootChests":
                        bool[] lootChests = new bool[3];
                        int l = 0;
                        List<object> lootCList = (List<object>)obj.Value;
                        
                        foreach( var val in lootCList )
                        {
                            lootChests[l] = System.Convert.ToBoolean( lootCList[l] );
                            l++;
                        }
                        
                        break;
                    default:
                        break;
                }
            }
        }
        catch( Exception e )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }

        // Reached only when every key was handled without an exception.
        beginRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return beginRes;
    }

    /// <summary>
    /// Parses the reply to finishing a normal stage. xp, coin and stars are copied straight across.
    /// lootDropRewards and lootChestReward both append to mReceivedLoot, starRewards appends to
    /// mReceivedQuestRewards, and the two unlock keys keep only their first id. A failure partway
    /// through returns UnknownError with whatever was already added still in the lists, so callers
    /// must check mResult before reading anything else.
    /// </summary>
    public static BridaFenInterface.StageEndResult ProcessEndStageData( string endStageData )
    {
        BridaFenInterface.StageEndResult endRes = new BridaFenInterface.StageEndResult();

        if( endStageData.Length == 0 )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }
        if( !CyreRia.Utils.CheckTheResult( endStageData ) )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }

        string result = CyreRia.Utils.GetResult( endStageData );
        if( result.Length == 0 )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }
        // From here each key of the payload object is handled on its own. Items are appended in
        // the order the dictionaries enumerate, and keys not named in a switch are ignored.
        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize( result );
            foreach( KeyValuePair<string, object> obj in dict )
            {
                switch( obj.Key )
                {
                case "xp":
                    // MiniJSON stores JSON integers as long and fractions as double, so
                    // Convert.ToInt32 narrows. A value beyond the int range throws
                    // OverflowException, and a double rounds to the nearest even integer, so 2.5
                    // becomes 2.
                    endRes.mPlayerAndPirateExpChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "coin":
                    endRes.mSilverCoinsChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "stars":
                    endRes.mStageStars = System.Convert.ToInt32( obj.Value );
                    break;
                case "lootDropRewards":
                    List<object> rewardListl = (List<object>)obj.Value;
                    
                    if( rewardListl.Count > 0 )
                    {
                        // lootDropRewards is an array of objects. Each object may carry a gears
                        // key, an items key or both, and each such key with a non-empty list
                        // produces exactly one ReceivedItem.
                        foreach( var valR in rewardListl )
                        {
                            Dictionary<string, object> rewardInfol = (Dictionary<string, object>)valR;
                            foreach (var val in rewardInfol)
                            {
                                // A new item is made for every key of the reward object, before
                                // the key is checked. For any other key, or for an empty list, the
                                // item is dropped and nothing is added.
                                BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                                
                                // -1 marks a value the server did not send. A gear keeps -1 unless
                                // its xpForAutoFuse or coinForAutoSell key is present. The items
                                // branch never sets either field, so for items both stay -1.
                                receivedItem.mSilverCoinsChange = -1;
                                receivedItem.mExpChange = -1;

                                switch( val.Key )
                                {
                                    case "gears":
                                        List<object> gearList = (List<object>)val.Value;
                                        
                                        if( gearList.Count > 0 )
                                        {
                                            // Only the first gear object is read, so a list of
                                            // three gears here yields a single ReceivedItem built
                                            // from element 0.
                                            Dictionary<string, object> gearInfo = (Dictionary<string, object>)gearList[0];
                                            foreach( var val2 in gearInfo )
                                            {
                                                switch( val2.Key )
                                                {
                                                case "id":
                                                    int gearId = System.Convert.ToInt32( val2.Value );
                                                    // The reward type comes from passing gearId to
                                                    // SetRewardTypeFromBridaFenGearId. The raw id is
                                                    // stored next, so mItemIDBridaFen holds gearId once
                                                    // this case ends.
                                                    receivedItem.SetRewardTypeFromBridaFenGearId( gearId );
                                                    receivedItem.mItemIDBridaFen = gearId;
                                                    break;
                                                case "xpForAutoFuse":
                                                    receivedItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                case "coinForAutoSell":
                                                    receivedItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                default:
                                                    break;
                                                }
                                            }
                                            // Added once, after every key of the gear object has
                                            // been applied, so xp and coin values that arrive
                                            // after the id are included.
                                            endRes.mReceivedLoot.Add( receivedItem );
                                        }
                                        break;
                                    case "items":
                                        List<object> itemList = (List<object>)val.Value;
                                        if( itemList.Count > 0 )
                                        {
                                            // As with gears, only the first element of the items
                                            // list is read.
                                            Dictionary<string, object> itemInfo = (Dictionary<string, object>)itemList[0];
                                            foreach( var val2 in itemInfo )
                                            {
                                                switch( val2.Key )
                                                {
                                                case "id":
                                                    receivedItem.mItemIDBridaFen = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                case "type":
                                                    int type = System.Convert.ToInt32( val2.Value );
                                                    // A type of 7 maps straight to PremiumCoins. Any
                                                    // other type sets None, which hands the decision to
                                                    // the id-based lookup after the loop.
                                                    if( type == 7 )
                                                    {
                                                        receivedItem.mItemType = RewardType.PremiumCoins;
                                                    }
                                                    else
                                                    {
                                                        receivedItem.mItemType = RewardType.None;
                                                    }
                                                    break;
                                                case "quantity":
                                                    receivedItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                case "message":
                                                    receivedItem.mMessage = System.Convert.ToString( val2.Value );
                                                    break;
                                                default:
                                                    break;
                                                }
                                            }
                                            // Runs after the loop, so it sees the final id and
                                            // type whatever order the keys arrived in. With type 3
                                            // and id 40, None is set and the type is taken from id
                                            // 40. With type 7, PremiumCoins stands and the lookup
                                            // is skipped.
                                            if( receivedItem.mItemType == RewardType.None )
                                            {
                                                // If "id" was never sent, this resolves from
                                                // whatever mItemIDBridaFen held by default.
                                                receivedItem.SetItemTypeFromBridaFenItemId( receivedItem.mItemIDBridaFen );
                                            }
                                            endRes.mReceivedLoot.Add( receivedItem );
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case "lootChestReward":
                    // Unlike lootDropRewards, this value is a single object rather than an array,
                    // so its gears and items keys are read directly. Sending an array here throws
                    // InvalidCastException and fails the call.
                    Dictionary<string, object> rewardList = (Dictionary<string, object>)obj.Value;
                    
                    foreach (var val in rewardList)
                    {
                        BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                        
                        receivedItem.mSilverCoinsChange = -1;
                        receivedItem.mExpChange = -1;

                        switch( val.Key )
                        {
                            case "gears":
                                List<object> gearList = (List<object>)val.Value;
                                
                                if( gearList.Count > 0 )
                                {
                                    // Every element of the gears list is read here, not only the
                                    // first, and an Add to mReceivedLoot follows each element.
                                    foreach( var valR in gearList )
                                    {
                                        Dictionary<string, object> gearInfo = (Dictionary<string, object>)valR;
                                        foreach( var val2 in gearInfo )
                                        {
                                            switch( val2.Key )
                                            {
                                            case "id":
                                                int gearId = System.Convert.ToInt32( val2.Value );
                                                receivedItem.SetRewardTypeFromBridaFenGearId( gearId );
                                                receivedItem.mItemIDBridaFen = gearId;
                                                break;
                                            case "xpForAutoFuse":
                                                receivedItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                                break;
                                            case "coinForAutoSell":
                                                receivedItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                                break;
                                            default:
                                                break;
                                            }
                                        }
                                        // Chest rewards go into the same mReceivedLoot list as
                                        // drop rewards in this method, so the caller can't tell
                                        // the two sources apart by list.
                                        endRes.mReceivedLoot.Add( receivedItem );
                                    }
                                }
                                break;
                            case "items":
                                List<object> itemList = (List<object>)val.Value;
                                if( itemList.Count > 0 )
                                {
                                    // Every element of the items list is walked, and each gets the
                                    // same type-7 check and id fallback as the drop rewards.
                                    foreach( var valR in itemList )
                                    {
                                        Dictionary<string, object> itemInfo = (Dictionary<string, object>)valR;
                                        foreach( var val2 in itemInfo )
                                        {
                                            switch( val2.Key )
                                            {
                                            case "id":
                                                receivedItem.mItemIDBridaFen = System.Convert.ToInt32( val2.Value );
                                                break;
                                            case "type":
                                                int type = System.Convert.ToInt32( val2.Value );
                                                if( type == 7 )
                                                {
                                                    receivedItem.mItemType = RewardType.PremiumCoins;
                                                }
                                                else
                                                {
                                                    receivedItem.mItemType = RewardType.None;
                                                }
                                                break;
                                            case "quantity":
                                                receivedItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                                break;
                                            case "message":
                                                receivedItem.mMessage = System.Convert.ToString( val2.Value );
                                                break;
                                            default:
                                                break;
                                            }
                                        }
                                        if( receivedItem.mItemType == RewardType.None )
                                        {
                                            receivedItem.SetItemTypeFromBridaFenItemId( receivedItem.mItemIDBridaFen );
                                        }
                                        endRes.mReceivedLoot.Add( receivedItem );
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case "starRewards":
                    // starRewards is an array of objects shaped like the drop rewards. Its results
                    // go to mReceivedQuestRewards instead of mReceivedLoot.
                    List<object> questOjectList = (List<object>)obj.Value;
                    
                    foreach( var valQ in questOjectList )
                    {
                        Dictionary<string, object> questList = (Dictionary<string, object>)valQ;
                        
                        foreach( var val in questList )
                        {
                            switch( val.Key )
                            {
                            case "gears":
                                List<object> gearList = (List<object>)val.Value;
                                if( gearList.Count > 0 )
                                {
                                    // Here the item is created only once a non-empty gears list is
                                    // found, and again only element 0 is read.
                                    BridaFenInterface.ReceivedItem receivedQuestItem = new BridaFenInterface.ReceivedItem();
                                    
                                    receivedQuestItem.mSilverCoinsChange = -1;
                                    receivedQuestItem.mExpChange = -1;
                                    
                                    Dictionary<string, object> gearInfo = (Dictionary<string, object>)gearList[0];
                                    foreach( var val2 in gearInfo )
                                    {
                                        switch( val2.Key )
                                        {
                                        case "id":
                                            int gearId = System.Convert.ToInt32( val2.Value );
                                            receivedQuestItem.SetRewardTypeFromBridaFenGearId( gearId );
                                            receivedQuestItem.mItemIDBridaFen = gearId;
                                            break;
                                        case "xpForAutoFuse":
                                            receivedQuestItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                            break;
                                        case "coinForAutoSell":
                                            receivedQuestItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                            break;
                                        default:
                                            break;
                                        }
                                    }
                                    // Quest gears go only to mReceivedQuestRewards and never to
                                    // mReceivedLoot.
                                    endRes.mReceivedQuestRewards.Add( receivedQuestItem );
                                }
                                break;
                            case "items":
                                List<object> itemList = (List<object>)val.Value;
                                if( itemList.Count > 0 )
                                {
                                    BridaFenInterface.ReceivedItem receivedQuestItem = new BridaFenInterface.ReceivedItem();

                                    receivedQuestItem.mSilverCoinsChange = -1;
                                    receivedQuestItem.mExpChange = -1;

                                    Dictionary<string, object> itemInfo = (Dictionary<string, object>)itemList[0];
                                    foreach( var val2 in itemInfo )
                                    {
                                        switch( val2.Key )
                                        {
                                        case "id":
                                            receivedQuestItem.mItemIDBridaFen = System.Convert.ToInt32( val2.Value );
                                            break;
                                        case "type":
                                            int type = System.Convert.ToInt32( val2.Value );
                                            if( type == 7 )
                                            {
                                                receivedQuestItem.mItemType = RewardType.PremiumCoins;
                                            }
                                            else
                                            {
                                                receivedQuestItem.mItemType = RewardType.None;
                                            }
                                            break;
                                        case "quantity":
                                            receivedQuestItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                            break;
                                        case "message":
                                            receivedQuestItem.mMessage = System.Convert.ToString( val2.Value );
                                            break;
                                        default:
                                            break;
                                        }
                                    }
                                    if( receivedQuestItem.mItemType == RewardType.None )
                                    {
                                        receivedQuestItem.SetItemTypeFromBridaFenItemId( receivedQuestItem.mItemIDBridaFen );
                                    }
                                    // Added to the quest list after the id fallback, so its type
                                    // is already final.
                                    endRes.mReceivedQuestRewards.Add( receivedQuestItem );
                                }
                                break;
                            default:
                                break;
                            }
                        }
                    }
                    break;
                case "unlockedShipIds":
                    List<object> veiledShipList = (List<object>)obj.Value;
                    
                    if( veiledShipList.Count > 0 )
                    {
                        // Only the first id is kept. For [12, 15], mUnveiledShipID becomes 12 and
                        // 15 is ignored. An empty list leaves the field untouched.
                        endRes.mUnveiledShipID = System.Convert.ToInt32( veiledShipList[0] );
                    }
                    break;
                case "unveiledCharacterIds":
                    List<object> veiledCharacterList = (List<object>)obj.Value;

                    if( veiledCharacterList.Count > 0 )
                    {
                        // Character ids are kept as strings, so a numeric id 9 becomes "9". Again
                        // only the first entry counts.
                        endRes.mUnveiledPirateID = System.Convert.ToString( veiledCharacterList[0] );
                    }
                    break;
                default:
                    break;
                }
            }
        }
        catch( Exception e )
        {
            // Anything added to mReceivedLoot or mReceivedQuestRewards before the exception stays
            // in the returned object. Only mResult tells the caller that the reply was not fully
            // parsed.
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }

        endRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return endRes;
    }

    /// <summary>
    /// Parses the reply to starting a PvP match. After lootDrops is handled as for a normal stage,
    /// worldId, opponentInfo, its shipId and characters are read by direct indexing, so each one is
    /// required. If any is absent, the indexer throws KeyNotFoundException and the call returns
    /// UnknownError. The enemy team is written slot by slot into mPvpEnemyPirates.
    /// </summary>
    public static BridaFenInterface.StageBeginResult ProcessPVPBeginStageData( string beginStateData )
    {
        BridaFenInterface.StageBeginResult beginRes = new BridaFenInterface.StageBeginResult();
        
        if( beginStateData.Length == 0 )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        if( !CyreRia.Utils.CheckTheResult( beginStateData ) )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        
        string result = CyreRia.Utils.GetResult( beginStateData );
        if( result.Length == 0 )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        try
        {
            Dictionary<string, object> dict;
            dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize( result );
            // The counter is declared once and reset before each use, because both the lootDrops
            // loop and the characters loop index by it.
            int i = 0;
            foreach( KeyValuePair<string, object> obj in dict )
            {
                switch( obj.Key )
                {
                case "lootDrops":
                    bool[] lootPirates = new bool[3];
                    i = 0;
                    List<object> lootList = (List<object>)obj.Value;
                    foreach( var val in lootList )
                    {
                        lootPirates[i] = System.Convert.ToBoolean( lootList[i] );
                        i++;
                    }
                    beginRes.mPirateDropsLoot = lootPirates;
                    break;
                default:
                    break;
                }
            }
            // Read after the key loop, so its place in the JSON doesn't matter. A numeric string
            // such as "3" also converts, but a missing key fails the call.
            beginRes.mPvpWorld = System.Convert.ToInt32(dict["worldId"]);
            
            // opponentInfo must be a JSON object; any other shape throws InvalidCastException.
            Dictionary<string, object> opponentInfo = (Dictionary<string, object>)dict["opponentInfo"];
            // shipId must be present and convertible to int, or the call fails before any
            // character is read.
            int shipID = System.Convert.ToInt32(opponentInfo["shipId"]);

            // characters must be an array of objects. Each entry's position in it decides which
            // slot of mPvpEnemyPirates it fills.
            System.Collections.Generic.List<object> characteres = (List<object>)opponentInfo["characters"];
            i = 0;
            foreach( var val in characteres )
            {
                
                Dictionary<string, object> character = (Dictionary<string, object>)val;
                
                // mPvpEnemyPirates is indexed, not appended to, so it must already exist with room
                // for every character. A null array, or one shorter than the list, throws and the
                // reply becomes UnknownError. Slots past the last character keep their earlier
                // contents.
                beginRes.mPvpEnemyPirates[i] = new BridaFenInterface.EnemyPirate();
                
                // The accessory, armor and weapon objects are all required, each with both id and
                // xp. A character missing any of them fails the call.
                Dictionary<string, object> accessory = (Dictionary<string, object>)character["accessory"];
                beginRes.mPvpEnemyPirates[i].mAccessoryID = System.Convert.ToInt32(accessory["id"]);
                beginRes.mPvpEnemyPirates[i].mAccessoryXP = System.Convert.ToInt32(accessory["xp"]);

                Dictionary<string, object> armor = (Dictionary<string, object>)character["armor"];
                beginRes.mPvpEnemyPirates[i].mArmorID = System.Convert.ToInt32(armor["id"]);
                beginRes.mPvpEnemyPirates[i].mArmorXP = System.Convert.ToInt32(armor["xp"]);

                Dictionary<string, object> weapon = (Dictionary<string, object>)character["weapon"];
                beginRes.mPvpEnemyPirates[i].mWeaponID = System.Convert.ToInt32(weapon["id"]);
                beginRes.mPvpEnemyPirates[i].mWeaponXP = System.Convert.ToInt32(weapon["xp"]);
                
                // The character's own xp is read last. Slots filled before a later failure stay
                // filled in the returned object.
                beginRes.mPvpEnemyPirates[i].mXP = System.Convert.ToInt32(character["xp"]);
                
                i++;
            }

            
        }
        catch( Exception e )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        
        beginRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return beginRes;
    }

    /// <summary>
    /// Parses the reply to finishing a PvP match. It accepts xp, coin, repPoints, unlockedShipIds
    /// and lootDropRewards. There is no stars, chest, quest or character-unveil handling, so those
    /// keys are skipped if sent. Drop rewards are built exactly as in ProcessEndStageData and
    /// appended to mReceivedLoot.
    /// </summary>
    public static BridaFenInterface.StageEndResult ProcessPVPEndStageData( string endStageData )
    {
        BridaFenInterface.StageEndResult endRes = new BridaFenInterface.StageEndResult();

        if( endStageData.Length == 0 )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }
        if( !CyreRia.Utils.CheckTheResult( endStageData ) )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }

        string result = CyreRia.Utils.GetResult( endStageData );
        if( result.Length == 0 )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }
        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize( result );
            foreach( KeyValuePair<string, object> obj in dict )
            {
                switch( obj.Key )
                {
                case "xp":
                    endRes.mPlayerAndPirateExpChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "coin":
                    endRes.mSilverCoinsChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "repPoints":
                    // repPoints goes to mRankPointsChange, a field that neither of the non-PvP end
                    // parsers writes.
                    endRes.mRankPointsChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "unlockedShipIds":
                    List<object> veiledShipList = (List<object>)obj.Value;
                    
                    if( veiledShipList.Count > 0 )
                    {
                        endRes.mUnveiledShipID = System.Convert.ToInt32( veiledShipList[0] );
                    }
                    break;
                case "lootDropRewards":
                    List<object> rewardListl = (List<object>)obj.Value;
                    
                    if( rewardListl.Count > 0 )
                    {
                        foreach( var valR in rewardListl )
                        {
                            Dictionary<string, object> rewardInfol = (Dictionary<string, object>)valR;
                            foreach( var val in rewardInfol )
                            {
                                // As in the normal stage, one item per key of each reward object,
                                // with -1 for coin and xp until a gear supplies them.
                                BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                                
                                receivedItem.mSilverCoinsChange = -1;
                                receivedItem.mExpChange = -1;
                                
                                switch( val.Key )
                                {
                                case "gears":
                                    List<object> gearList = (List<object>)val.Value;
                                    
                                    if( gearList.Count > 0 )
                                    {
                                        Dictionary<string, object> gearInfo = (Dictionary<string, object>)gearList[0];
                                        foreach( var val2 in gearInfo )
                                        {
                                            switch( val2.Key )
                                            {
                                            case "id":
                                                int gearId = System.Convert.ToInt32( val2.Value );
                                                receivedItem.SetRewardTypeFromBridaFenGearId( gearId );
                                                receivedItem.mItemIDBridaFen = gearId;
                                                break;
                                            case "xpForAutoFuse":
                                                receivedItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                                break;
                                            case "coinForAutoSell":
                                                receivedItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                                break;
                                            default:
                                                break;
                                            }
                                        }
                                        endRes.mReceivedLoot.Add( receivedItem );
                                    }
                                    break;
                                case "items":
                                    List<object> itemList = (List<object>)val.Value;
                                    if( itemList.Count > 0 )
                                    {
                                        Dictionary<string, object> itemInfo = (Dictionary<string, object>)itemList[0];
                                        foreach( var val2 in itemInfo )
                                        {
                                            switch( val2.Key )
                                            {
                                            case "id":
                                                receivedItem.mItemIDBridaFen = System.Convert.ToInt32( val2.Value );
                                                break;
                                            case "type":
                                                int type = System.Convert.ToInt32( val2.Value );
                                                if( type == 7 )
                                                {
                                                    receivedItem.mItemType = RewardType.PremiumCoins;
                                                }
                                                else
                                                {
                                                    receivedItem.mItemType = RewardType.None;
                                                }
                                                break;
                                            case "quantity":
                                                receivedItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                                break;
                                            case "message":
                                                receivedItem.mMessage = System.Convert.ToString( val2.Value );
                                                break;
                                            default:
                                                break;
                                            }
                                        }
                                        if( receivedItem.mItemType == RewardType.None )
                                        {
                                            receivedItem.SetItemTypeFromBridaFenItemId( receivedItem.mItemIDBridaFen );
                                        }
                                        endRes.mReceivedLoot.Add( receivedItem );
                                    }
                                    break;
                                default:
                                    break;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
                }
            }
        }
        catch( Exception e )
        {
            // Scalars and loot already set stay set on failure, as in the other parsers.
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }

        endRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return endRes;
    }

    /// <summary>
    /// Parses the reply to starting a bonus stage. It differs from the normal stage start in three
    /// ways: the loot flag array has six slots, bonusStageInstanceId is kept in mStageInstanceID,
    /// and lootChests is not read at all.
    /// </summary>
    public static BridaFenInterface.BonusStageBeginResult ProcessBeginBonusStageData( string beginStateData )
    {
        BridaFenInterface.BonusStageBeginResult beginRes = new BridaFenInterface.BonusStageBeginResult();

        if( beginStateData.Length == 0 )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        if( !CyreRia.Utils.CheckTheResult( beginStateData ) )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }

        string result = CyreRia.Utils.GetResult( beginStateData );
        if( result.Length == 0 )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }
        try
        {
            Dictionary<string, object> dict;
            dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize( result );
            foreach( KeyValuePair<string, object> obj in dict )
            {
                switch( obj.Key )
                {
                case "lootDrops":
                    // Six slots instead of three. A list of six flags fills every slot, and a
                    // seventh entry throws and fails the call.
                    bool[] lootPirates = new bool[6];
                    int i = 0;
                    List<object> lootList = (List<object>)obj.Value;
                    foreach( var val in lootList )
                    {
                        lootPirates[i] = System.Convert.ToBoolean( lootList[i] );
                        i++;
                    }
                    beginRes.mPirateDropsLoot = lootPirates;
                    break;
                case "bonusStageInstanceId":
                    // Stored as a string whatever its JSON type, so a numeric id 42 becomes "42".
                    // If the key is absent, mStageInstanceID is left as the result type created
                    // it.
                    beginRes.mStageInstanceID = System.Convert.ToString( obj.Value );
                    break;
                default:
                    break;
                }
            }
        }
        catch( Exception e )
        {
            beginRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return beginRes;
        }

        beginRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return beginRes;
    }

    /// <summary>
    /// Parses the reply to finishing a bonus stage. It reads xp, coin, lootDropRewards,
    /// lootChestReward and unlockedShipIds, without stars, starRewards or unveiledCharacterIds.
    /// Drop rewards go to mReceivedLoot and chest rewards go to a separate mReceivedChest list, so
    /// here the two sources stay apart.
    /// </summary>
    public static BridaFenInterface.BonusStageEndResult ProcessEndBonusStageData( string endStageData )
    {
        BridaFenInterface.BonusStageEndResult endRes = new BridaFenInterface.BonusStageEndResult();

        if( endStageData.Length == 0 )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }
        if( !CyreRia.Utils.CheckTheResult( endStageData ) )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }

        string result = CyreRia.Utils.GetResult( endStageData );
        if( result.Length == 0 )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }
        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize( result );
            foreach( KeyValuePair<string, object> obj in dict )
            {
                switch( obj.Key )
                {
                case "xp":
                    endRes.mPlayerAndPirateExpChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "coin":
                    endRes.mSilverCoinsChange = System.Convert.ToInt32( obj.Value );
                    break;
                case "lootDropRewards":
                    List<object> rewardListl = (List<object>)obj.Value;
                    
                    if( rewardListl.Count > 0 )
                    {
                        foreach( var valR in rewardListl )
                        {
                            Dictionary<string, object> rewardInfol = (Dictionary<string, object>)valR;
                            foreach (var val in rewardInfol)
                            {
                                BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                                
                                receivedItem.mSilverCoinsChange = -1;
                                receivedItem.mExpChange = -1;

                                switch( val.Key )
                                {
                                    case "gears":
                                        List<object> gearList = (List<object>)val.Value;
                                        
                                        if( gearList.Count > 0 )
                                        {
                                            Dictionary<string, object> gearInfo = (Dictionary<string, object>)gearList[0];
                                            foreach( var val2 in gearInfo )
                                            {
                                                switch( val2.Key )
                                                {
                                                case "id":
                                                    int gearId = System.Convert.ToInt32( val2.Value );
                                                    receivedItem.SetRewardTypeFromBridaFenGearId( gearId );
                                                    receivedItem.mItemIDBridaFen = gearId;
                                                    break;
                                                case "xpForAutoFuse":
                                                    receivedItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                case "coinForAutoSell":
                                                    receivedItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                default:
                                                    break;
                                                }
                                            }
                                            endRes.mReceivedLoot.Add( receivedItem );
                                        }
                                        break;
                                    case "items":
                                        List<object> itemList = (List<object>)val.Value;
                                        if( itemList.Count > 0 )
                                        {
                                            Dictionary<string, object> itemInfo = (Dictionary<string, object>)itemList[0];
                                            foreach( var val2 in itemInfo )
                                            {
                                                switch( val2.Key )
                                                {
                                                case "id":
                                                    receivedItem.mItemIDBridaFen = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                case "type":
                                                    int type = System.Convert.ToInt32( val2.Value );
                                                    if( type == 7 )
                                                    {
                                                        receivedItem.mItemType = RewardType.PremiumCoins;
                                                    }
                                                    else
                                                    {
                                                        receivedItem.mItemType = RewardType.None;
                                                    }
                                                    break;
                                                case "quantity":
                                                    receivedItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                                    break;
                                                case "message":
                                                    receivedItem.mMessage = System.Convert.ToString( val2.Value );
                                                    break;
                                                default:
                                                    break;
                                                }
                                            }
                                            if( receivedItem.mItemType == RewardType.None )
                                            {
                                                receivedItem.SetItemTypeFromBridaFenItemId( receivedItem.mItemIDBridaFen );
                                            }
                                            endRes.mReceivedLoot.Add( receivedItem );
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    break;
                // Same single-object shape as the normal stage's lootChestReward, but every item
                // built here goes to mReceivedChest.
                case "lootChestReward":
                    Dictionary<string, object> rewardList = (Dictionary<string, object>)obj.Value;
                    
                    foreach (var val in rewardList)
                    {
                        BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                        
                        receivedItem.mSilverCoinsChange = -1;
                        receivedItem.mExpChange = -1;
                        
                        switch( val.Key )
                        {
                        case "gears":
                            List<object> gearList = (List<object>)val.Value;
                            
                            if( gearList.Count > 0 )
                            {
                                // Every gear in the list is read, each followed by its own Add.
                                foreach( var valR in gearList )
                                {
                                    Dictionary<string, object> gearInfo = (Dictionary<string, object>)valR;
                                    foreach( var val2 in gearInfo )
                                    {
                                        switch( val2.Key )
                                        {
                                        case "id":
                                            int gearId = System.Convert.ToInt32( val2.Value );
                                            receivedItem.SetRewardTypeFromBridaFenGearId( gearId );
                                            receivedItem.mItemIDBridaFen = gearId;
                                            break;
                                        case "xpForAutoFuse":
                                            receivedItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                            break;
                                        case "coinForAutoSell":
                                            receivedItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                            break;
                                        default:
                                            break;
                                        }
                                    }
                                    // Chest gears are kept out of mReceivedLoot in this method.
                                    endRes.mReceivedChest.Add( receivedItem );
                                }
                            }
                            break;
                        case "items":
                            List<object> itemList = (List<object>)val.Value;
                            if( itemList.Count > 0 )
                            {
                                foreach( var valR in itemList )
                                {
                                    Dictionary<string, object> itemInfo = (Dictionary<string, object>)valR;
                                    foreach( var val2 in itemInfo )
                                    {
                                        switch( val2.Key )
                                        {
                                        case "id":
                                            receivedItem.mItemIDBridaFen = System.Convert.ToInt32( val2.Value );
                                            break;
                                        case "type":
                                            int type = System.Convert.ToInt32( val2.Value );
                                            if( type == 7 )
                                            {
                                                receivedItem.mItemType = RewardType.PremiumCoins;
                                            }
                                            else
                                            {
                                                receivedItem.mItemType = RewardType.None;
                                            }
                                            break;
                                        case "quantity":
                                            receivedItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                            break;
                                        case "message":
                                            receivedItem.mMessage = System.Convert.ToString( val2.Value );
                                            break;
                                        default:
                                            break;
                                        }
                                    }
                                    // Same id fallback as every items branch: only a type other
                                    // than 7 triggers the lookup.
                                    if( receivedItem.mItemType == RewardType.None )
                                    {
                                        receivedItem.SetItemTypeFromBridaFenItemId( receivedItem.mItemIDBridaFen );
                                    }
                                    endRes.mReceivedChest.Add( receivedItem );
                                }
                            }
                            break;
                        default:
                            break;
                        }
                    }
                    break;
                case "unlockedShipIds":
                    List<object> veiledShipList = (List<object>)obj.Value;
                    
                    if( veiledShipList.Count > 0 )
                    {
                        // First ship id only, as in the other end parsers.
                        endRes.mUnveiledShipID = System.Convert.ToInt32( veiledShipList[0] );
                    }
                    break;
                default:
                    break;
                }
            }
        }
        catch( Exception e )
        {
            endRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return endRes;
        }

        endRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return endRes;
    }

    /// <summary>
    /// Parses a gacha spin reply. The payload is an array of objects, and each may hold a gears
    /// list, an items list or both. A gears entry sets mReceivedGear and an items entry sets
    /// mReceivedTreasure. When several entries carry the same kind, the later one replaces the
    /// earlier, so with two gear entries only the second survives.
    /// </summary>
    public static BridaFenInterface.GachaSpinResult ProcessSpinResult( string spinResult )
    {
        BridaFenInterface.GachaSpinResult spinRes = new BridaFenInterface.GachaSpinResult();
       
        if( spinResult.Length == 0 )
        {
            spinRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return spinRes;
        }
        if( !CyreRia.Utils.CheckTheResult( spinResult ) )
        {
            spinRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return spinRes;
        }

        string result = CyreRia.Utils.GetResult( spinResult );
       
        if( result.Length == 0 )
        {
            spinRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return spinRes;
        }
        
        try
        {
            List<object> gachasList;
            // Unlike the stage parsers, the top level must be a JSON array. An object here throws
            // InvalidCastException and the spin fails.
            gachasList = (List<object>)MiniJSON.Json.Deserialize( result );
            
            int i = 0;
            foreach( var val in gachasList )
            {
                Dictionary<string, object> gacha = (Dictionary<string, object>)val;
                
                foreach( KeyValuePair<string, object> obj in gacha )
                {
                    switch( obj.Key )
                    {
                    case "gears":
                        List<object> gearList = (List<object>)obj.Value;
                        if( gearList.Count > 0 )
                        {
                            BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                            
                            // Same -1 markers as stage loot; they stay unchanged unless the gear
                            // carries xpForAutoFuse or coinForAutoSell.
                            receivedItem.mSilverCoinsChange = -1;
                            receivedItem.mExpChange = -1;
                            
                            // Only element 0 of each gears list is used.
                            Dictionary<string, object> gearInfo = (Dictionary<string, object>)gearList[0];
                            foreach( var val2 in gearInfo )
                            {
                                switch( val2.Key )
                                {
                                case "id":
                                    int gearId = System.Convert.ToInt32( val2.Value );
                                    receivedItem.SetRewardTypeFromBridaFenGearId( gearId );
                                    receivedItem.mItemIDBridaFen = gearId;
                                    break;
                                case "xpForAutoFuse":
                                    receivedItem.mExpChange = System.Convert.ToInt32( val2.Value );
                                    break;
                                case "coinForAutoSell":
                                    receivedItem.mSilverCoinsChange = System.Convert.ToInt32( val2.Value );
                                    break;
                                default:
                                    break;
                                }
                            }
                            // An assignment, not a list add, so each later gears entry overwrites
                            // this field.
                            spinRes.mReceivedGear = receivedItem;
                        }
                        break;
                    case "items":
                        List<object> itemList = (List<object>)obj.Value;
                        if( itemList.Count > 0 )
                        {
                            BridaFenInterface.ReceivedItem receivedItem = new BridaFenInterface.ReceivedItem();
                            
                            receivedItem.mSilverCoinsChange = -1;
                            receivedItem.mExpChange = -1;
                            
                            Dictionary<string, object> itemInfo = (Dictionary<string, object>)itemList[0];
                            foreach( var val2 in itemInfo )
                            {
                                switch( val2.Key )
                                {
                                // Spin items never read a type key. The type always comes from the
                                // id through SetItemTypeFromBridaFenItemId, so there is no type-7
                                // PremiumCoins shortcut here.
                                case "id":
                                    int itemId = System.Convert.ToInt32( val2.Value );
                                    receivedItem.SetItemTypeFromBridaFenItemId( itemId );
                                    receivedItem.mItemIDBridaFen = itemId;
                                    break;
                                case "quantity":
                                    receivedItem.mQuantityChange = System.Convert.ToInt32( val2.Value );
                                    break;
                                case "message":
                                    receivedItem.mMessage = System.Convert.ToString( val2.Value );
                                    break;
                                default:
                                    break;
                                }
                            }
                            // Like mReceivedGear, the last item wins. With no items key at all,
                            // the field keeps its initial value.
                            spinRes.mReceivedTreasure = receivedItem;
                        }
                        break;
                    default:
                        break;
                    }
                }
            }
        }
        catch( Exception e )
        {
            spinRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return spinRes;
        }

        // Logged only on the success path, because failed parses return before this call.
        CyreRia.Utils.DLog( "H: exit from spin res process" );

        spinRes.mResult = BridaFenInterface.ServerResultCode.Success;
        return spinRes;
    }

    /// <summary>
    /// Parses the reply to buying a ship. The payload must be an object whose storeResult key holds
    /// an array of detail objects. productId, productType and quantity from each detail are copied
    /// to mitemId, mtype and mquantity. With more than one detail, the fields end up holding the
    /// last values seen, so details for products 5 and 8 leave mitemId at 8.
    /// </summary>
    public static BridaFenInterface.PurchaseShipResult ProcessShipTransactionResult( string transactionResult )
    {
        BridaFenInterface.PurchaseShipResult purchaseRes = new BridaFenInterface.PurchaseShipResult();

        if( transactionResult.Length == 0 )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }
        if( !CyreRia.Utils.CheckTheResult( transactionResult ) )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }

        string result = CyreRia.Utils.GetResult( transactionResult );
        if( result.Length == 0 )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }
        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize( result );
            
            System.Collections.Generic.List<object> storeResultDetailsList;
            // storeResult is required; without it the indexer throws KeyNotFoundException and the
            // call returns UnknownError.
            storeResultDetailsList = (List<object>)dict[ "storeResult" ];
            
            int i = 0;
            foreach( var val in storeResultDetailsList )
            {
                Dictionary<string,object> detailsInfo = (Dictionary<string, object>)val;
                
                foreach( KeyValuePair<string,object> obj in detailsInfo )
                {
                    switch( obj.Key )
                    {
                    case "productId":
                        // Each detail overwrites these fields, so a key missing from the last
                        // detail keeps the value from an earlier one. Details {productId 5,
                        // quantity 2} then {productId 8} give mitemId 8 and mquantity 2.
                        purchaseRes.mitemId = Convert.ToInt32( obj.Value );
                        break;
                    case "productType":
                        purchaseRes.mtype = Convert.ToInt32( obj.Value );
                        break;
                    case "quantity":
                        purchaseRes.mquantity = Convert.ToInt32( obj.Value );
                        break;
                    default:
                        break;
                    }
                }
            }
        }
        catch( Exception e )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }

        // The pirate purchase parser logs the same text, so the log line alone doesn't show which
        // one ran.
        CyreRia.Utils.DLog( "H: exit from transaction(buy) res process" );
        purchaseRes.mResult = BridaFenInterface.ServerResultCode.Success;

        return purchaseRes;
    }

    /// <summary>
    /// Parses the reply to buying a pirate. It copies the same three fields as the ship purchase,
    /// but the payload itself must be the array of detail objects, with no storeResult wrapper.
    /// Later details overwrite earlier ones field by field.
    /// </summary>
    public static BridaFenInterface.PurchasePirateResult ProcessPirateTransactionResult( string transactionResult )
    {
        BridaFenInterface.PurchasePirateResult purchaseRes = new 
            
            BridaFenInterface.PurchasePirateResult();
        
        if( transactionResult.Length == 0 )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }
        if( !CyreRia.Utils.CheckTheResult( transactionResult ) )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }
        
        string result = CyreRia.Utils.GetResult( transactionResult );
        if( result.Length == 0 )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }
        try
        {
            
            List<object> storeResultDetailsList;
            // Cast to the array directly; a wrapped object throws InvalidCastException here. An
            // empty array leaves all three fields unset and still returns Success.
            storeResultDetailsList = (List<object>)MiniJSON.Json.Deserialize( result );
            
            
            int i = 0;
            foreach( var val in storeResultDetailsList )
            {
                Dictionary<string,object> detailsInfo = (Dictionary<string, object>)val;
                
                foreach( KeyValuePair<string,object> obj in detailsInfo )
                {
                    
                    switch( obj.Key )
                    {
                    case "productId":
                        purchaseRes.mitemId = Convert.ToInt32( obj.Value );
                        break;
                    case "productType":
                        purchaseRes.mtype = Convert.ToInt32( obj.Value );
                        break;
                    case "quantity":
                        purchaseRes.mquantity = Convert.ToInt32( obj.Value );
                        break;
                    default:
                        break;
                    }
                    
                }
            }
        }
        catch( Exception e )
        {
            purchaseRes.mResult = BridaFenInterface.ServerResultCode.UnknownError;
            return purchaseRes;
        }
        
        CyreRia.Utils.DLog( "H: exit from transaction(buy) res process" );
        purchaseRes.mResult = BridaFenInterface.ServerResultCode.Success;

        return purchaseRes;
    }







    // Convert method

    public static string ConvertStringArrayToStringJoin( string[] array )
    {
        // Quotes each element by joining on a quote-comma-quote separator and wrapping the result
        // in [" and "], so {"a","b"} becomes ["a","b"]. Element text is copied verbatim between
        // the quotes, a null element joins as empty, and an empty array gives [""] rather than [].
        string joinResult = String.Join( "\",\"", array );
        return "[\"" + joinResult + "\"]";
    }

    public static string ConvertNestedStringArrayToStringJoin( string[] array )
    {
        // Joins with commas and wraps in brackets without adding quotes, so each element must
        // already be JSON text. {"[1,2]","[3]"} becomes [[1,2],[3]], and an empty array gives [].
        string joinResult = String.Join( ",", array );
        return "[" + joinResult + "]";
    }

    public static string ConvertIntArrayToStringJoin( int[] array )
    {
        // Each int is turned into text before the join, so {3, -1, 20} becomes [3,-1,20], and an
        // empty array gives [].
        string joinResult = String.Join( ",", Array.ConvertAll( array, x => x.ToString() ) );
        return "[" + joinResult + "]";
    }

    /// <summary>
    /// Takes a value in the form MiniJSON returns for a JSON array and converts each element with
    /// Convert.ToString, so [1, "a", true] gives "1", "a", "True". The argument must be a
    /// List&lt;object&gt;: anything else throws InvalidCastException, and a null argument throws
    /// NullReferenceException at Count. Nothing here catches, so callers see the exception.
    /// </summary>
    public static string[] ConvertStringToStringArray( System.Object keyword )
    {
        ArrayList s = new ArrayList();
        List<object> tempList = (List<object>)keyword;
        for( int i = 0; i < tempList.Count; i++ )
        {
            string val = System.Convert.ToString( tempList[i] );
            s.Add( val );
        }
        // ToArray with typeof(string) copies the collected values into a string[] of the same
        // length, and an empty list gives an empty array.
        return (string[])s.ToArray( typeof( string ) );
    }

    /// <summary>
    /// Same input rule as the string version. A MiniJSON long converts directly, a double rounds to
    /// the nearest integer with halves going to the even neighbour (2.5 to 2, 3.5 to 4), and a
    /// numeric string such as "17" is parsed.
    /// </summary>
    public static int[] ConvertStringToIntArray( System.Object keyword )
    {
        ArrayList s = new ArrayList();
        List<object> tempList = (List<object>)keyword;
        for( int i = 0; i < tempList.Count; i++ )
        {
            // A value outside the int range throws OverflowException and a non-numeric string
            // throws FormatException. Both propagate to the caller.
            int val = System.Convert.ToInt32( tempList[i] );
            s.Add( val );
        }
        // The ArrayList holds boxed ints, and ToArray(typeof(int)) unboxes them into an int[], so
        // [4, 9] gives {4, 9}.
        return (int[])s.ToArray( typeof( int ) );
    }
}
