// Stand-in for the Mobage platform SDK (sign-in, bank, analytics): SocialService, the sign-in (guest, Mobage or
// Facebook account, session restore, logout), the social account read from the Facebook stand-in, and the bank's
// balance and shop (ASC). Answers arrive on a later frame through the game's NDKPlugin (see NativeCallbacks).
using System;
using System.Collections.Generic;
using System.IO;

namespace Mobage
{
	public class SocialService
	{
		public delegate void executeLoginWithParams_onCompleteCallback(CancelableAPIStatus status, Error error);
		public delegate void executeLogout_onCompleteCallback(SimpleAPIStatus status, Error error);
		public delegate void checkFacebookStatus_onCompleteCallback(SimpleAPIStatus status, Error error, string userId, string facebookId, string accessToken);
		public delegate void getFacebookId_onCompleteCallback(SimpleAPIStatus status, Error error, string userId, string facebookId);
		public delegate void getSocialAccount_onCompleteCallback(SimpleAPIStatus status, Error error, List<string> keys, List<string> values);
		public delegate void getCurrentBalance_onCompleteCallback(SimpleAPIStatus status, Error error, string currencyName, string currencyIconUri, int balance);
		public delegate void getASCItems_onCompleteCallback(SimpleAPIStatus status, Error error, List<ItemData> items);
		public delegate void purchaseASCItem_onCompleteCallback(CancelableAPIStatus status, Error error);

		const string CURRENCY_NAME = "Gold Coins";

		static readonly Random sRandom = new Random();
		/// <summary>The signed-in user's id, or null; the SDK's session.</summary>
		internal static string sUserId;
		/// <summary>The LOGIN_TYPE of the session: guest, mobage or facebook.</summary>
		internal static string sLoginType;

		/// <summary>Where the session is kept on the device, as the SDK keeps it: the user id and the login type.</summary>
		static string SessionPath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "MobageSession.txt"); }
		}

		/// <summary>
		/// keys/values name the login: LOGIN_TYPE guest, mobage or facebook signs in (keeping the user already
		/// signed in, else a new generated one) and answers OK; facebook needs a Facebook sign-in first, else Error.
		/// establish_session restores the session: OK when a user is signed in or one is kept on the device (from an
		/// earlier run), else Cancel, as the SDK answers when there is no session to restore. Any other type answers
		/// Error. A sign-in keeps its session on the device.
		/// </summary>
		public static void executeLoginWithParams(List<string> keys, List<string> values, executeLoginWithParams_onCompleteCallback onComplete)
		{
			string loginType = null;
			if (keys != null && values != null)
			{
				int index = keys.IndexOf("LOGIN_TYPE");
				if (index >= 0 && index < values.Count)
				{
					loginType = values[index];
				}
			}
			CancelableAPIStatus status = CancelableAPIStatus.CancelableAPIStatusOK;
			Error error = null;
			switch (loginType)
			{
			case "establish_session":
				if (sUserId == null && File.Exists(SessionPath))
				{
					string[] session = File.ReadAllLines(SessionPath);
					sUserId = session[0];
					sLoginType = session[1];
				}
				if (sUserId == null)
				{
					status = CancelableAPIStatus.CancelableAPIStatusCancel;
				}
				break;
			case "guest":
			case "mobage":
			case "facebook":
				if (loginType == "facebook" && !FB.IsLoggedIn)
				{
					status = CancelableAPIStatus.CancelableAPIStatusError;
					error = new Error(401, "Facebook is not logged in.");
					break;
				}
				if (sUserId == null)
				{
					sUserId = sRandom.Next(100000000, 1000000000).ToString();
				}
				sLoginType = loginType;
				File.WriteAllLines(SessionPath, new[] { sUserId, sLoginType });
				break;
			default:
				status = CancelableAPIStatus.CancelableAPIStatusError;
				error = new Error(400, "Unknown LOGIN_TYPE: " + loginType);
				break;
			}
			NativeCallbacks.Post("SocialService_executeLoginWithParamsCallbackPing", delegate
			{
				if (onComplete != null) onComplete(status, error);
			});
		}

		/// <summary>
		/// Ends the session, also on the device, and answers OK.
		/// </summary>
		public static void executeLogout(executeLogout_onCompleteCallback onComplete)
		{
			sUserId = null;
			sLoginType = null;
			File.Delete(SessionPath);
			NativeCallbacks.Post("SocialService_executeLogoutCallbackPing", delegate
			{
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusOK, null);
			});
		}

		/// <summary>
		/// Answers keys userId and facebookId with the signed-in user and the Facebook stand-in's user ("" when
		/// Facebook is not signed in); Error when nobody is signed in.
		/// </summary>
		public static void getSocialAccount(getSocialAccount_onCompleteCallback onComplete)
		{
			SimpleAPIStatus status = SimpleAPIStatus.SimpleAPIStatusOK;
			Error error = null;
			List<string> keys = null;
			List<string> values = null;
			if (sUserId == null)
			{
				status = SimpleAPIStatus.SimpleAPIStatusError;
				error = new Error(401, "No user is logged in.");
			}
			else
			{
				keys = new List<string> { "userId", "facebookId" };
				values = new List<string> { sUserId, FB.IsLoggedIn ? FB.UserId : "" };
			}
			NativeCallbacks.Post("SocialService_getSocialAccountCallbackPing", delegate
			{
				if (onComplete != null) onComplete(status, error, keys, values);
			});
		}

		/// <summary>
		/// Answers OK with the signed-in user (or "") and the Facebook stand-in's user id and token when Facebook is
		/// signed in; Error when it is not.
		/// </summary>
		public static void checkFacebookStatus(checkFacebookStatus_onCompleteCallback onComplete)
		{
			SimpleAPIStatus status = SimpleAPIStatus.SimpleAPIStatusOK;
			Error error = null;
			string userId = sUserId ?? "";
			string facebookId = null;
			string accessToken = null;
			if (FB.IsLoggedIn)
			{
				facebookId = FB.UserId;
				accessToken = FB.AccessToken;
			}
			else
			{
				status = SimpleAPIStatus.SimpleAPIStatusError;
				error = new Error(401, "Facebook is not logged in.");
			}
			NativeCallbacks.Post("SocialService_checkFacebookStatusCallbackPing", delegate
			{
				if (onComplete != null) onComplete(status, error, userId, facebookId, accessToken);
			});
		}

		/// <summary>
		/// Answers OK with the bank's balance: 0, as the bank is unpaid and nothing is ever bought.
		/// </summary>
		public static void getCurrentBalance(getCurrentBalance_onCompleteCallback onComplete)
		{
			NativeCallbacks.Post("SocialService_getCurrentBalanceCallbackPing", delegate
			{
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusOK, null, CURRENCY_NAME, "", 0);
			});
		}

		/// <summary>
		/// Answers OK with the bank's three gold coin packs (no images: imageUrl is empty).
		/// </summary>
		public static void getASCItems(getASCItems_onCompleteCallback onComplete)
		{
			List<ItemData> items = new List<ItemData>();
			items.Add(Item("gold_100", 100, 0.99f));
			items.Add(Item("gold_550", 550, 4.99f));
			items.Add(Item("gold_1200", 1200, 9.99f));
			NativeCallbacks.Post("SocialService_getASCItemsCallbackPing", delegate
			{
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusOK, null, items);
			});
		}

		static ItemData Item(string id, int coins, float cash)
		{
			ItemData item = new ItemData();
			item.itemId = id;
			item.name = coins + " " + CURRENCY_NAME;
			item.longDescription = "A pack of " + coins + " " + CURRENCY_NAME + ".";
			item.imageUrl = "";
			item.price = coins;
			item.currency = "USD";
			item.itemForCash = true;
			item.originPrice = cash;
			item.originPriceLabel = "$" + cash.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
			item.originCurrencyLabel = "$";
			return item;
		}

		/// <summary>
		/// Buys a shop item: refused (Error), as the bank is unpaid.
		/// </summary>
		public static void purchaseASCItem(ItemData item, purchaseASCItem_onCompleteCallback onComplete)
		{
			Error error = item == null ? new Error(400, "No item to purchase.") : new Error(402, "Payment refused.");
			NativeCallbacks.Post("SocialService_purchaseASCItemCallbackPing", delegate
			{
				if (onComplete != null) onComplete(CancelableAPIStatus.CancelableAPIStatusError, error);
			});
		}

		/// <summary>
		/// Opens the bank's own screen: only the screen's visible notifications follow (nothing is bought).
		/// </summary>
		public static void openBankDialog()
		{
			Mobage.ShowSDKScreen();
		}

		/// <summary>
		/// Opens the SDK's community screen: only the screen's visible notifications follow.
		/// </summary>
		public static void showCommunityUI()
		{
			Mobage.ShowSDKScreen();
		}
	}
}
