using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The engine's part for the game: loads the front end and runs frames at 30 a second, and reads typed lines as the
/// player's taps. "&lt;Component&gt; &lt;Handler&gt; [n]" sends Handler to the n-th object (from 0) holding that
/// component, as an NGUI button would; "drag" moves a finger over the objects (see Drag); "wait &lt;seconds&gt;" runs
/// frames before the next line; "tree" prints the hierarchy with its label texts; "back" presses the back key; "quit" ends.
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 30f;

	public static void Main()
	{
		Process server = Scenes.StartServer(true);
		try
		{
			Scenes.Fill();
			Application.LoadLevel(Scenes.FrontEnd);
			BlockingCollection<string> lines = new BlockingCollection<string>();
			new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
			float waitUntil = 0f;
			while (true)
			{
				Stopwatch frame = Stopwatch.StartNew();
				EngineLoop.RunFrame(FrameTime);
				if (Time.realtimeSinceStartup >= waitUntil && lines.TryTake(out string command))
				{
					string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
						continue;
					if (words[0] == "quit")
						break;
					if (words[0] == "wait" && words.Length > 1)
						waitUntil = Time.realtimeSinceStartup + float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
					else if (words[0] == "tree")
						Console.Write(Tree());
					else if (words[0] == "back")
						EngineLoop.PressKey(KeyCode.Escape);
					else if (words[0] == "drag")
						Drag(words);
					else
						Tap(words);
				}
				else if (lines.IsCompleted && Time.realtimeSinceStartup >= waitUntil)
					break;
				int rest = (int)(FrameTime * 1000) - (int)frame.ElapsedMilliseconds;
				if (rest > 0)
					Thread.Sleep(rest);
			}
		}
		finally
		{
			server.Kill();
		}
	}

	/// <summary>Sends the handler to the object holding the named component, as a button wired to it would.</summary>
	public static void Tap(string[] words)
	{
		GameObject target = Holder(words[0], words.Length > 2 ? words[2] : "0");
		if (target == null || words.Length < 2 || Locked(words))
			return;
		Console.WriteLine("host: " + words[0] + " " + words[1]);
		target.SendMessage(words[1], null, SendMessageOptions.RequireReceiver);
	}

	/// <summary>
	/// "drag &lt;Component&gt; &lt;n&gt; &lt;dx&gt; &lt;dy&gt; [&lt;Component&gt; &lt;m&gt;]": a finger down on the n-th object holding
	/// the component, moved by dx dy screen pixels, let go over the m-th object holding the other component (else over
	/// nothing), then lifted, with the events and touch state NGUI's camera gives the touched objects.
	/// </summary>
	public static void Drag(string[] words)
	{
		GameObject pressed = words.Length > 4 ? Holder(words[1], words[2]) : null;
		GameObject surface = words.Length > 6 ? Holder(words[5], words[6]) : null;
		if (pressed == null || words.Length > 6 && surface == null || Locked(words))
			return;
		Console.WriteLine("host: " + string.Join(" ", words));
		Camera camera = NGUITools.FindCameraForLayer(pressed.layer) ?? Camera.main;
		Vector2 start = camera != null ? (Vector2)camera.WorldToScreenPoint(pressed.transform.position) : Vector2.zero;
		Vector2 delta = new Vector2(float.Parse(words[3], CultureInfo.InvariantCulture), float.Parse(words[4], CultureInfo.InvariantCulture));
		UICamera.currentTouchID = 0;
		UICamera.currentTouch = UICamera.GetTouch(0);
		UICamera.currentTouch.pos = UICamera.lastTouchPosition = start;
		UICamera.currentTouch.totalDelta = Vector2.zero;
		UICamera.hoveredObject = pressed;
		pressed.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		UICamera.currentTouch.pos = UICamera.lastTouchPosition = start + delta;
		UICamera.currentTouch.totalDelta = delta;
		pressed.SendMessage("OnDragStart", null, SendMessageOptions.DontRequireReceiver);
		pressed.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		UICamera.hoveredObject = surface;
		if (surface != null)
			surface.SendMessage("OnDrop", pressed, SendMessageOptions.DontRequireReceiver);
		pressed.SendMessage("OnDragEnd", null, SendMessageOptions.DontRequireReceiver);
		pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>The object of the n-th live component of that type (from 0), or null, said on the console.</summary>
	static GameObject Holder(string component, string n)
	{
		Type type = typeof(HomeScreenController).Assembly.GetType(component) ?? typeof(UILabel).Assembly.GetType(component);
		if (type == null)
		{
			Console.WriteLine("host: no component " + component);
			return null;
		}
		UnityEngine.Object[] holders = UnityEngine.Object.FindObjectsOfType(type);
		int index = int.Parse(n);
		if (index >= holders.Length)
		{
			Console.WriteLine("host: no live " + component + " #" + index);
			return null;
		}
		return ((Component)holders[index]).gameObject;
	}

	/// <summary>While the toolkit's input is locked (a call in progress shows the busy icon), a touch is dropped.</summary>
	static bool Locked(string[] words)
	{
		if (UICamera.IsInputLocked())
			Console.WriteLine("host: input locked, dropped: " + string.Join(" ", words));
		return UICamera.IsInputLocked();
	}

	/// <summary>The active hierarchy, one object a line, with the text of its labels.</summary>
	public static string Tree()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject root in UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.parent == null).Select(t => t.gameObject))
			Print(root.transform, 0, text);
		return text.ToString();
	}

	static void Print(Transform node, int depth, StringBuilder text)
	{
		if (!node.gameObject.activeInHierarchy)
			return;
		text.Append(new string(' ', depth * 2)).Append(node.name);
		UILabel label = node.GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(label.text))
			text.Append(": \"").Append(label.text).Append('"');
		text.AppendLine();
		foreach (Transform child in node)
			Print(child, depth + 1, text);
	}
}
