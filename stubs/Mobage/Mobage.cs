// Stand-in for the Mobage platform SDK (sign-in, bank, analytics): start-up (Mobage), token authorization (Auth) and
// analytics (Analytics). Answers arrive on a later frame through the game's NDKPlugin (see NativeCallbacks).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Mobage
{
	/// <summary>
	/// SDK start-up, the vendor id, and the notification that the SDK's own screens are shown or hidden.
	/// </summary>
	public class Mobage
	{
		public delegate void getMobageVendorId_onCompleteCallback(SimpleAPIStatus status, Error error, string vendorId);
		public delegate void MobageUIVisibleHandler(MobageUIVisibleNotification notification);

		/// <summary>Sent when an SDK screen opens (visible true) and closes (visible false).</summary>
		public class MobageUIVisibleNotification
		{
			public bool visible;
		}

		public static event MobageUIVisibleHandler MobageUIVisible;

		static readonly string sVendorId = Guid.NewGuid().ToString("D").ToUpperInvariant();

		/// <summary>
		/// Takes the environment and the app's credentials; the plain service needs none of them.
		/// </summary>
		public static void initializeMobageWithStandardParameters(ServerEnvironment environment, string appId, string appVersion,
				string consumerKey, string consumerSecret)
		{
		}

		/// <summary>
		/// Answers OK with the same generated id for the whole run.
		/// </summary>
		public static void getMobageVendorId(getMobageVendorId_onCompleteCallback onComplete)
		{
			NativeCallbacks.Post("Mobage_getMobageVendorIdCallbackPing", delegate
			{
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusOK, null, sVendorId);
			});
		}

		/// <summary>
		/// An SDK screen was opened: visible true on a later frame, then visible false on the frame after.
		/// </summary>
		internal static void ShowSDKScreen()
		{
			NativeCallbacks.Post("MobageProxies_MBMobageUIVisibleNotificationPing", delegate
			{
				RaiseUIVisible(true);
				NativeCallbacks.Post("MobageProxies_MBMobageUIVisibleNotificationPing", delegate
				{
					RaiseUIVisible(false);
				});
			});
		}

		static void RaiseUIVisible(bool visible)
		{
			MobageUIVisibleHandler handler = MobageUIVisible;
			if (handler != null)
			{
				MobageUIVisibleNotification notification = new MobageUIVisibleNotification();
				notification.visible = visible;
				handler(notification);
			}
		}
	}

	/// <summary>
	/// Authorizes the game server's OAuth request token for the signed-in user.
	/// </summary>
	public class Auth
	{
		public delegate void authorizeToken_onCompleteCallback(SimpleAPIStatus status, Error error, string verifier);

		/// <summary>
		/// Answers OK with the verifier: lowercase hex SHA-1 of the UTF-8 text "verifier:" + token (the game server
		/// stand-in checks it the same way). Fails when nobody is signed in or the token is empty.
		/// </summary>
		public static void authorizeToken(string token, authorizeToken_onCompleteCallback onComplete)
		{
			SimpleAPIStatus status = SimpleAPIStatus.SimpleAPIStatusOK;
			Error error = null;
			string verifier = null;
			if (SocialService.sUserId == null)
			{
				status = SimpleAPIStatus.SimpleAPIStatusError;
				error = new Error(401, "No user is logged in.");
			}
			else if (string.IsNullOrEmpty(token))
			{
				status = SimpleAPIStatus.SimpleAPIStatusError;
				error = new Error(400, "No token to authorize.");
			}
			else
			{
				verifier = Verifier(token);
			}
			NativeCallbacks.Post("Auth_authorizeTokenCallbackPing", delegate
			{
				if (onComplete != null) onComplete(status, error, verifier);
			});
		}

		static string Verifier(string token)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes("verifier:" + token));
			return System.Convert.ToHexString(hash).ToLowerInvariant();
		}
	}

	/// <summary>
	/// Analytics: every report is printed as one line as it arrives, and kept, in call order, in ReportedEvents.
	/// </summary>
	public class Analytics
	{
		/// <summary>One report: kind is "event", "game" or "error"; payload and playerState are set for "game" only.</summary>
		public class ReportedEvent
		{
			public string kind;
			public string name;
			public string payload;
			public string playerState;

			public override string ToString()
			{
				return kind + ":" + name + (kind == "game" ? "|" + payload + "|" + playerState : "");
			}
		}

		/// <summary>
		/// Every report so far, oldest first; tests read (and may clear) it. Lock it when reading from another thread.
		/// </summary>
		public static readonly List<ReportedEvent> ReportedEvents = new List<ReportedEvent>();

		public static void reportEvent(string eventString)
		{
			Add("event", eventString, null, null);
		}

		public static void reportGameEvent(string eventId, string payload, string playerState)
		{
			Add("game", eventId, payload, playerState);
		}

		public static void reportErrorEvent(string error)
		{
			Add("error", error, null, null);
		}

		static void Add(string kind, string name, string payload, string playerState)
		{
			ReportedEvent e = new ReportedEvent();
			e.kind = kind;
			e.name = name;
			e.payload = payload;
			e.playerState = playerState;
			lock (ReportedEvents)
			{
				ReportedEvents.Add(e);
			}
			Console.WriteLine("analytics: " + DateTime.Now.ToString("HH:mm:ss") + " " + e);
		}
	}
}
