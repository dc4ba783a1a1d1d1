using System.Globalization;
using System.IO;

/// <summary>
/// Our data container for the Blueprints/KeyValues.json: the game's tuning values, one named
/// value a row. A value that is not in the table reads as 0.
/// </summary>
public class KeyValuesDataManager : DataManager<KeyValueData>
{
	public KeyValuesDataManager(string path)
	{
		FilePath = path;
	}

	private static KeyValuesDataManager _instance = null;
	public static KeyValuesDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new KeyValuesDataManager(Path.Combine("Blueprints", "KeyValues.json"));
			}
			return _instance;
		}
	}

	private double GetValue(string key)
	{
		KeyValueData data = GetData(key);
		return data != null ? double.Parse(data.Value, CultureInfo.InvariantCulture) : 0;
	}

	public int GetMaxBattleEnergy()
	{
		return (int)GetValue("MaxBattleEnergy");
	}

	/// <summary>
	/// Seconds to recover one battle energy.
	/// </summary>
	public float GetBattleEnergyRecoverTime()
	{
		return (float)GetValue("BattleEnergyRecoverTime");
	}

	/// <summary>
	/// A and b of the PvP reward floor(a * enemyCrewHP ^ b).
	/// </summary>
	public double GetPvpReppointCoefficient()
	{
		return GetValue("PvpReppointCoefficient");
	}

	public double GetPvpReppointExponent()
	{
		return GetValue("PvpReppointExponent");
	}

	/// <summary>
	/// Chance (0 to 1) of the debug switch that simulates a failed request.
	/// </summary>
	public double GetCommunicationErrorProbabulity()
	{
		return GetValue("CommunicationErrorProbability");
	}

	/// <summary>
	/// Seconds the friend invite bonus lasts once started.
	/// </summary>
	public int GetFriendInviteBonusDuration()
	{
		return (int)GetValue("FriendInviteBonusDuration");
	}

	public int GetPvpRoundCount()
	{
		return (int)GetValue("PvpRoundCount");
	}

	/// <summary>
	/// The share of rep points added for a crew with this many of the week's recommended pirates:
	/// the boost of one, times their number.
	/// </summary>
	public double GetRecommendedCharRepBoost(int count)
	{
		return count * GetValue("RecommendedCharRepBoost");
	}
}
