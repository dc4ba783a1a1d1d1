/*
 * Pairs a craft item with a count and converts the pair to and from an object keyed by DataID and
 * Amount. Every write to Amount, including the one in Deserialize, notifies the player info
 * singleton.
 */
using System.Text;
using System.Collections.Generic;

public class CraftQuantity : object
{
	public CraftItemData CraftItem;

	private int _Amount;

	public int Amount
	{
		get
		{
			return this._Amount;
		}
		set
		{
			this._Amount = value;
			// The setter has no equality check, so each assignment triggers a notification, even
			// one that stores the same value.
			PlayerInfoScript.GetInstance().OnCrewPurchasesChanged();
		}
	}

	public string Serialize()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{");
		stringBuilder.Append(PlayerInfoScript.MakeJS("DataID", this.CraftItem.KFFID) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("Amount", this.Amount) + ",");
		stringBuilder.Append("}");
		return stringBuilder.ToString();
	}

	public void Deserialize(Dictionary<string, object> dict)
	{
		string kffid = (string)dict["DataID"];
		this.CraftItem = CraftItemDataManager.Instance.GetData(kffid);
		// A missing key throws.
		this.Amount = System.Convert.ToInt32(dict["Amount"]);
	}
}
