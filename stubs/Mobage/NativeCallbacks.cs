// Stand-in for the Mobage platform SDK (sign-in, bank, analytics): the native side's callback route. Each answer is
// kept under a fresh token; on a later frame the token is sent to the game's "NDKPlugin" object as the native side's
// UnitySendMessage does, NDKPlugin hands it to the native ping-back of that name (libNDKPlugin.so), the ping-back
// calls the dispatcher below, and the answer runs when the ping-back has returned.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Mobage
{
	internal static class NativeCallbacks
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void Dispatcher(IntPtr name, IntPtr token);

		[DllImport("NDKPlugin")]
		static extern void NDK_SetDispatcher(Dispatcher dispatcher);

		struct Message
		{
			public string handler;
			public string token;
			public int frame;
		}

		struct Pending
		{
			public string pingBack;
			public Action answer;
		}

		const string RECEIVER = "NDKPlugin";

		static readonly object sLock = new object();
		static readonly List<Message> sQueue = new List<Message>();
		static readonly Dictionary<string, Pending> sPending = new Dictionary<string, Pending>();
		static readonly List<Action> sReady = new List<Action>();
		// Kept in a static field for as long as the process lives: the native side holds its function pointer.
		static Dispatcher sDispatcher;
		static CallbackPump sPump;
		static int sLastToken = 0;

		/// <summary>
		/// Keeps the answer under a fresh token and sends the token to NDKPlugin's handler of that name on a later
		/// frame. handler is a method name of NDKPlugin, e.g. "Auth_authorizeTokenCallbackPing".
		/// </summary>
		internal static void Post(string handler, Action answer)
		{
			EnsureStarted();
			lock (sLock)
			{
				string token = "mbcb-" + (++sLastToken);
				Pending pending = new Pending();
				pending.pingBack = PingBackName(handler);
				pending.answer = answer;
				sPending[token] = pending;
				Message message = new Message();
				message.handler = handler;
				message.token = token;
				message.frame = Time.frameCount;
				sQueue.Add(message);
			}
		}

		/// <summary>
		/// The native function NDKPlugin's handler calls: "Auth_authorizeTokenCallbackPing" goes to
		/// "MBCAuth_authorizeTokenCallbackPingBack", "MobageProxies_MBMobageUIVisibleNotificationPing" to
		/// "MBMobageUIVisibleNotificationPingBack".
		/// </summary>
		static string PingBackName(string handler)
		{
			int proxies = handler.IndexOf("Proxies_");
			if (proxies >= 0)
			{
				return handler.Substring(proxies + "Proxies_".Length) + "Back";
			}
			return "MBC" + handler + "Back";
		}

		static void EnsureStarted()
		{
			if (sDispatcher == null)
			{
				sDispatcher = OnPingBack;
				try
				{
					NDK_SetDispatcher(sDispatcher);
				}
				catch (Exception e)
				{
					Debug.Log("Mobage: the native library NDKPlugin could not be loaded, no callback will arrive: " + e.Message);
				}
			}
			if (sPump == null)
			{
				// A pump that existed and is gone went with the engine's objects (a reset): what it still held
				// belonged to that run and is dropped.
				if (!ReferenceEquals(sPump, null))
				{
					lock (sLock)
					{
						sQueue.Clear();
						sPending.Clear();
						sReady.Clear();
					}
				}
				GameObject go = new GameObject("MobageCallbackPump");
				sPump = go.AddComponent<CallbackPump>();
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
		}

		/// <summary>
		/// Called by the pump each frame: sends each token posted on an earlier frame, oldest first, to the NDKPlugin
		/// object, then runs the answer its ping-back released. With no such object the message is lost, as on a
		/// device, and its answer never arrives. An exception from the game's callback leaves this Update (the engine
		/// logs it); the tokens still due go out on the next frame.
		/// </summary>
		internal static void DeliverDue()
		{
			RunReady();
			int frame = Time.frameCount;
			while (true)
			{
				Message message = new Message();
				bool found = false;
				lock (sLock)
				{
					for (int i = 0; i < sQueue.Count; i++)
					{
						if (sQueue[i].frame < frame)
						{
							message = sQueue[i];
							sQueue.RemoveAt(i);
							found = true;
							break;
						}
					}
				}
				if (!found)
				{
					break;
				}
				GameObject receiver = FindReceiver();
				if (receiver != null)
				{
					receiver.SendMessage(message.handler, message.token);
				}
				// A token is good for one answer: one that did not come back through its ping-back is dropped.
				lock (sLock)
				{
					sPending.Remove(message.token);
				}
				RunReady();
			}
		}

		static void RunReady()
		{
			while (true)
			{
				Action answer;
				lock (sLock)
				{
					if (sReady.Count == 0)
					{
						return;
					}
					answer = sReady[0];
					sReady.RemoveAt(0);
				}
				answer();
			}
		}

		static GameObject FindReceiver()
		{
			foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
			{
				if (o.name == RECEIVER)
				{
					return (GameObject)o;
				}
			}
			return null;
		}

		/// <summary>
		/// The dispatcher every native ping-back calls with its own name and the token. Releases the answer kept under
		/// the token if the ping-back is the one it was sent for; the answer runs as soon as the ping-back has
		/// returned (same frame), so no game code runs inside native frames.
		/// </summary>
		static void OnPingBack(IntPtr name, IntPtr token)
		{
			string pingBack = Marshal.PtrToStringAnsi(name);
			string key = Marshal.PtrToStringAnsi(token);
			// The token was allocated by Convert.toC for this call and is not used after it.
			Marshal.FreeHGlobal(token);
			lock (sLock)
			{
				Pending pending;
				if (key != null && sPending.TryGetValue(key, out pending) && pending.pingBack == pingBack)
				{
					sPending.Remove(key);
					sReady.Add(pending.answer);
				}
			}
		}
	}

	/// <summary>
	/// The stand-in's own object (kept across scene loads): its Update delivers the tokens that are due.
	/// </summary>
	internal class CallbackPump : MonoBehaviour
	{
		void Update()
		{
			NativeCallbacks.DeliverDue();
		}
	}
}
