using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The engine's part for the game: loads the front end and runs frames at 30 a second, and reads typed lines as the
/// player's taps. "&lt;Component&gt; &lt;Handler&gt; [n]" sends Handler to the n-th object (from 0) holding that
/// component, as an NGUI button would; "wait &lt;seconds&gt;" runs frames before the next line; "tree" prints the
/// hierarchy with its label texts; "back" presses the back key; "quit" ends.
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 30f;

	public static void Main()
	{
		Process server = Scenes.StartServer(true);
		try {
			Scenes.Fill();
			Application.LoadLevel(Scenes.FrontEnd);
			BlockingCollection<string> lines = new BlockingCollection<string>();
			new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
			float waitUntil = 0f;
			while (true) {
				Stopwatch frame = Stopwatch.StartNew();
				EngineLoop.RunFrame(FrameTime);
				if (Time.realtimeSinceStartup >= waitUntil && lines.TryTake(out string command)) {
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
					else
						Tap(words);
				} else if (lines.IsCompleted && Time.realtimeSinceStartup >= waitUntil)
					break;
				int rest = (int)(FrameTime * 1000) - (int)frame.ElapsedMilliseconds;
				if (rest > 0)
					Thread.Sleep(rest);
			}
		} finally {
			server.Kill();
		}
	}

	/// <summary>Sends the handler to the object holding the named component, as a button wired to it would.</summary>
	public static void Tap(string[] words)
	{
		Type type = typeof(HomeScreenController).Assembly.GetType(words[0]) ?? typeof(UILabel).Assembly.GetType(words[0]);
		if (type == null || words.Length < 2) {
			Console.WriteLine("host: no component " + words[0]);
			return;
		}
		UnityEngine.Object[] holders = UnityEngine.Object.FindObjectsOfType(type);
		int index = words.Length > 2 ? int.Parse(words[2]) : 0;
		if (index >= holders.Length) {
			Console.WriteLine("host: no live " + words[0] + " #" + index);
			return;
		}
		Console.WriteLine("host: " + words[0] + " " + words[1]);
		((Component)holders[index]).gameObject.SendMessage(words[1], null, SendMessageOptions.RequireReceiver);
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
