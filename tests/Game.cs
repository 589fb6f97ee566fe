/*
 * Provides the shared harness used by all the tests. Account builds a world of three players with
 * a friend, an invite and a blocked word. Start installs that world as GameServer.inst and boots a
 * GameEngine. The other helpers open dialogs and popups through UIManager and read what is on
 * screen. Because the server, UI manager and player data are process-wide singletons, the assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's part for the tests: an account on the server stand-in, the start, and reading views.
static class Game
{
	public static GameServer Account()
	{
		var server = new GameServer { uid = 1, cityLevel = 12, kingdomChannelId = 100, allianceId = 7, allianceChannelId = 200, allianceSymbol = "lion" };
		server.players[1] = new GameServer.Player { uid = 1, channelId = 1001, name = "Arthur", allianceTag = "KNT", allianceTitle = 4 };
		server.players[2] = new GameServer.Player { uid = 2, channelId = 1002, name = "Lancelot", allianceTag = "KNT" };
		server.players[3] = new GameServer.Player { uid = 3, channelId = 1003, name = "Mordred" };
		server.friends.Add(2);
		server.invites.Add(3);
		server.blockedWords.Add("scam");
		return server;
	}

	public static GameServer Start(GameServer server = null)
	{
		Host.Reset();
		// The package flag is static and set by one chat test, so it is cleared before every
		// start.
		CustomDefine.torlaZoPackage = false;
		GameServer.inst = server ?? Account();
		new GameObject("GameEngine").AddComponent<GameEngine>().StartGame();
		Host.Frame(0f);
		return GameServer.inst;
	}

	// The client asks the server for the account again, as after a reconnect.
	public static void Login()
	{
		MessageHub.inst.GetPortByAction("player:login").SendRequest(null, null, false);
	}

	public static T Dlg<T>(string name, UIControler.UIParameter param = null) where T : Component
	{
		UIManager.inst.OpenDlg(name, param, true);
		return Open<T>();
	}

	public static T Popup<T>(string name, UIControler.UIParameter param = null) where T : Component
	{
		UIManager.inst.OpenPopup(name, param);
		return Open<T>();
	}

	public static T Open<T>() where T : Component
	{
		// LastOrDefault picks the last match in hierarchy order and gives null when none is open,
		// which tests use to check that something closed.
		return UIManager.inst.GetComponentsInChildren<T>().LastOrDefault();
	}

	public static T Find<T>(Component view, string path)
	{
		return view.transform.Find(path).GetComponent<T>();
	}

	public static string Text(Component view, string path)
	{
		return Find<UILabel>(view, path).text;
	}

	public static bool Shown(Component view, string path)
	{
		// activeInHierarchy is false when any parent is inactive, so a view hidden by its
		// container counts as not shown.
		return view.transform.Find(path).gameObject.activeInHierarchy;
	}

	public static string Toast()
	{
		return UIManager.inst.toast.label.gameObject.activeSelf ? UIManager.inst.toast.label.text : null;
	}

	// What the game logged while running the action.
	public static string Log(Action action)
	{
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		// The finally restores the console even when the action throws, so later output does not
		// go into the discarded writer.
		try { action(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}
}
