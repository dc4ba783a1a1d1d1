// Stand-in for the Mobage platform SDK (sign-in, bank, analytics): the shared types (statuses, Error, Transaction,
// ItemData, ServerEnvironment) and Convert, which turns a callback token into the native string the ping-backs take.
using System;
using System.Runtime.InteropServices;

namespace Mobage
{
	/// <summary>Outcome of a call that cannot be cancelled by the user.</summary>
	public enum SimpleAPIStatus
	{
		SimpleAPIStatusOK,
		SimpleAPIStatusError
	}

	/// <summary>Outcome of a call that shows a dialog the user can cancel.</summary>
	public enum CancelableAPIStatus
	{
		CancelableAPIStatusOK,
		CancelableAPIStatusCancel,
		CancelableAPIStatusError
	}

	/// <summary>Which platform servers the SDK talks to.</summary>
	public enum ServerEnvironment
	{
		Sandbox,
		Production
	}

	/// <summary>
	/// The error handed to a callback whose call failed (null when it succeeded).
	/// </summary>
	public class Error
	{
		internal int mCode;
		internal string mDescription;

		internal Error(int code, string description)
		{
			mCode = code;
			mDescription = description;
		}

		public override string ToString()
		{
			return "Mobage.Error(" + mCode + ": " + mDescription + ")";
		}
	}

	/// <summary>
	/// A bank debit transaction, known by the id the game server issued for it.
	/// </summary>
	public class Transaction
	{
		internal string mId;
		internal string mState;

		internal Transaction(string id, string state)
		{
			mId = id;
			mState = state;
		}

		public override string ToString()
		{
			return "Mobage.Transaction(" + mId + ", " + mState + ")";
		}
	}

	/// <summary>
	/// An item of the bank's shop (ASC): price is the number of gold coins it buys, originPrice its cash price.
	/// </summary>
	public class ItemData
	{
		public string itemId;
		public string name;
		public string longDescription;
		public string imageUrl;
		public int price;
		public string currency;
		public bool itemForCash;
		public float originPrice;
		public string originPriceLabel;
		public string originCurrencyLabel;
	}

	/// <summary>
	/// Marshalling helper of the Unity bridge.
	/// </summary>
	public static class Convert
	{
		/// <summary>
		/// Copies the string to unmanaged memory as ANSI; the stand-in frees it when the ping-back comes back.
		/// </summary>
		public static IntPtr toC(string s)
		{
			return Marshal.StringToHGlobalAnsi(s);
		}
	}
}
