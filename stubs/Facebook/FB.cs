// Stand-in for the Facebook Unity SDK (old 4.x API: FB, FBResult, FbDebug and the delegates): a plain sign-in with a
// generated user and token, and app requests answered at once. No network.
using System;
using System.Collections.Generic;
using MiniJSON;

/// <summary>Called when FB.Init has finished.</summary>
public delegate void InitDelegate();
/// <summary>Called when the SDK's overlay hides or shows the game.</summary>
public delegate void HideUnityDelegate(bool isGameShown);
/// <summary>Called with the result of a login or an app request.</summary>
public delegate void FacebookDelegate(FBResult result);

/// <summary>
/// The answer handed to a FacebookDelegate; Text is the JSON the SDK returns.
/// </summary>
public class FBResult
{
	string mText;

	internal FBResult(string text)
	{
		mText = text;
	}

	public string Text
	{
		get { return mText; }
	}
}

/// <summary>
/// The SDK's log: writes to the engine log.
/// </summary>
public class FbDebug
{
	public static void Log(string msg)
	{
		UnityEngine.Debug.Log("FB: " + msg);
	}
}

/// <summary>
/// Facebook sign-in: Init always succeeds, Login signs in a generated user with a generated token (kept until the
/// process ends), AppRequest answers with a generated request id and its recipients. Callbacks are called at once.
/// </summary>
public static class FB
{
	static readonly Random sRandom = new Random();
	static int sRequestCount = 0;

	/// <summary>The signed-in user's id, or null; read by the Mobage stand-in.</summary>
	internal static string UserId;
	/// <summary>The signed-in user's access token, or null; read by the Mobage stand-in.</summary>
	internal static string AccessToken;

	public static bool IsLoggedIn
	{
		get { return UserId != null; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// Signs in (the same user again if already signed in) and answers with the SDK's login JSON.
	/// </summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		if (UserId == null)
		{
			UserId = "1000" + sRandom.Next(10000000, 100000000).ToString();
			AccessToken = "FBTOKEN" + Guid.NewGuid().ToString("N");
		}
		Dictionary<string, object> result = new Dictionary<string, object>();
		result.Add("is_logged_in", true);
		result.Add("user_id", UserId);
		result.Add("access_token", AccessToken);
		result.Add("granted_scopes", scope ?? "");
		result.Add("expiration_timestamp", DateTimeOffset.UtcNow.AddDays(60).ToUnixTimeSeconds().ToString());
		if (callback != null)
		{
			callback(new FBResult(Json.Serialize(result)));
		}
	}

	/// <summary>
	/// Sends an app request: answers {"request":id,"to":[...]} with the recipients given, or an error when no user
	/// is signed in.
	/// </summary>
	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		if (UserId == null)
		{
			result.Add("error_code", 190);
			result.Add("error", "The user is not logged in.");
		}
		else
		{
			sRequestCount++;
			result.Add("request", (UserId + sRequestCount.ToString("D4")));
			result.Add("to", new List<string>(to ?? new string[0]));
		}
		if (callback != null)
		{
			callback(new FBResult(Json.Serialize(result)));
		}
	}
}

namespace Facebook
{
	/// <summary>Keeps the namespace in the assembly so the game's `using Facebook;` resolves; nothing uses it.</summary>
	internal static class NamespaceAnchor
	{
	}
}
