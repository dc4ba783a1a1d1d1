using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the scene files would hold: each level the game loads, with the game's root components in it, and the game
/// server stand-in the client is pointed at.
/// </summary>
public static class Scenes
{
	public static string FrontEnd;

	/// <summary>Fills the engine's scene table under the names SceneFlowManager gives its scenes.</summary>
	public static void Fill()
	{
		string[] names = SceneNames();
		FrontEnd = names[(int)SceneFlowManager.Scene.FrontEnd];
		EngineLoop.Scenes[FrontEnd] = new Type[] {
			typeof(SceneFlowManager), typeof(BridaFenManager), typeof(HomeScreenController), typeof(SimplePopupController),
			typeof(InfoPopupController), typeof(LoadIconController), typeof(AndroidBackDetection), typeof(BusyIcon),
			typeof(SLOTGame), typeof(DebugFlagsScript), typeof(SLOTMusic), typeof(QuestMapController), typeof(APMapPath),
			typeof(APWeaponInstructionController), typeof(GachaScreenController), typeof(GachaOpenSequencer),
			typeof(AddGearController), typeof(CrewQuartersController), typeof(CrewDetailsController), typeof(CrewModelManager),
			typeof(EditDeckController), typeof(StoreScreenController), typeof(BankScreenController),
			typeof(FriendListController), typeof(DuelScreenController), typeof(LeaderboardsController) };
		EngineLoop.Scenes[names[(int)SceneFlowManager.Scene.Battle]] = new Type[] {
			typeof(SeldeTor), typeof(SeldeTorCamera), typeof(BattleHudController), typeof(StageResultController),
			typeof(APAbilitySequencer), typeof(BonusFriendController), typeof(AddGearController), typeof(GachaOpenSequencer),
			typeof(SimplePopupController), typeof(SLOTGame), typeof(SLOTMusic), typeof(DebugFlagsScript) };
		EngineLoop.Scenes[names[(int)SceneFlowManager.Scene.StageScene]] = new Type[] { typeof(LoadingScreenScript) };
		EngineLoop.SceneBuilt = Wire;
	}

	/// <summary>The stage numbers on each world's map, as the front end's scene lays them out.</summary>
	static readonly int[][] MapNodes = { new int[] { 1, 2, 3, 4, 5, 6 }, new int[] { 7, 8, 9 } };

	/// <summary>What the scene files hold beyond plain placeholders: the prefabs the screens copy and the map's nodes.</summary>
	static void Wire(string scene, Component[] roots)
	{
		foreach (Component root in roots) {
			if (root is QuestMapController map) {
				map.NodePrefab = EngineLoop.Prefab(typeof(QuestMapNode), "QuestMapNode").transform;
				foreach (int[] world in MapNodes) {
					Transform group = new GameObject("World" + (map.MapNodeGroups.Count + 1)).transform;
					group.parent = map.BaseNodeParent;
					foreach (int stage in world) {
						GameObject position = new GameObject("Node" + stage);
						position.transform.parent = group;
						position.AddComponent<QuestMapNodePosition>().NodeID = stage;
					}
					map.MapNodeGroups.Add(group);
				}
			}
		}
	}

	/// <summary>The level names SceneFlowManager maps its scenes to, read from it once its Start has run.</summary>
	static string[] SceneNames()
	{
		GameObject probe = new GameObject("SceneNames");
		probe.SetActive(false);
		SceneFlowManager flow = probe.AddComponent<SceneFlowManager>();
		try {
			typeof(SceneFlowManager).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(flow, null);
		} catch (TargetInvocationException) {
		}
		string[] names = (string[])typeof(SceneFlowManager).GetField("mSceneMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(flow);
		EngineLoop.Reset();
		return names;
	}

	/// <summary>Starts the game server stand-in on a free port of this machine and points the client at it.</summary>
	public static Process StartServer(bool echo)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		string server = Path.Combine(AppContext.BaseDirectory, "GameServer.dll");
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + server + "\" " + port) { RedirectStandardOutput = true, UseShellExecute = false };
		Process process = Process.Start(start);
		process.StandardOutput.ReadLine();
		new System.Threading.Thread(() => {
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null)
				if (echo)
					Console.WriteLine("server: " + line);
		}) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/");
		return process;
	}
}
