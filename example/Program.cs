// The host's part, which the engine does in the game: sets the server stand-in's account, starts the
// game, clicks what a player would click and prints what the labels show.
using System;
using System.Linq;
using Chat;
using UI;
using UnityEngine;

static class Program
{
	/// <summary>
	/// The one server object the run works against: the player is uid 1 at city level 12, in
	/// kingdom channel 100 and alliance 7 on channel 200.
	/// </summary>
	static GameServer server = new GameServer { uid = 1, cityLevel = 12, kingdomChannelId = 100, allianceId = 7, allianceChannelId = 200, allianceSymbol = "lion" };

	static void Main()
	{
		// Player 1 matches the server's uid, so this is the player's own record.
		server.players[1] = new GameServer.Player { uid = 1, channelId = 1001, name = "Arthur", allianceTag = "KNT", allianceTitle = 4 };
		server.players[2] = new GameServer.Player { uid = 2, channelId = 1002, name = "Lancelot", allianceTag = "KNT" };
		server.items[201] = 1;
		server.lordTitles[2] = 0;
		// Sent to channel 100, the kingdom channel set above.
		server.messages.Add(new GameServer.Message { uid = 2, channelId = 100, text = "Hail, kingdom!" });
		// Published before the engine is created and started on the next line.
		GameServer.inst = server;
		new GameObject("GameEngine").AddComponent<GameEngine>().StartGame();
		Host.Frame(0f);
		Console.WriteLine("Started: " + GameEngine.IsReady() + ", player " + PlayerData.inst.userData.userName_Kingdom_Alliance_Name);

		UIManager.inst.OpenDlg("Chat/ChatDlg", null, true);
		ChatDlg chat = UIManager.inst.GetComponentInChildren<ChatDlg>();
		Say(chat, "Hello [everyone]");
		server.Say(2, 100, "Welcome, Arthur!");
		// Gives ChatScrollView.Update a frame in which to rebuild its rows, since the message
		// count has changed.
		Host.Frame(0.1f);
		Show(chat);
		chat.OnCloseButtonClick();

		UIManager.inst.OpenDlg("LordTitle/LordTitleDlg", null, true);
		LordTitleDlg titles = UIManager.inst.GetComponentInChildren<LordTitleDlg>();
		Host.Frame(0.3f);
		Console.WriteLine("Lord titles of " + Text(titles, "_labelPlayerName") + ":");
		// Level-2 catalogs are indented under their group, and a level-2 catalog is marked locked
		// while its _catalogLockStatus child is active.
		foreach (LordTitleCatalog catalog in titles.GetComponentsInChildren<LordTitleCatalog>())
			Console.WriteLine((catalog.CatalogLevel == 2 ? "    " : "  ") + catalog.CatalogName + (catalog.CatalogLevel == 2 && catalog.transform.Find("_catalogLockStatus").gameObject.activeSelf ? " (locked)" : ""));
		// Opens the group first, then picks a title inside it.
		titles.GetComponentsInChildren<LordTitleCatalog>().First(c => c.CatalogName == "War Titles").OnCatalogClicked();
		titles.GetComponentsInChildren<LordTitleCatalog>().First(c => c.CatalogName == "Conqueror").OnCatalogClicked();
		ShowTitle(titles);
		// The state is printed after each step: picked, unlocked, then activated.
		titles.OnUnlockAvatorClick();
		ShowTitle(titles);
		titles.OnActivateAvatorClick();
		ShowTitle(titles);
		// Newlines become " - " to keep the toast on one console line.
		Console.WriteLine("Toast: " + UIManager.inst.toast.label.text.Replace("\n", " - "));
	}

	/// <summary>
	/// Does what a player's typing does: sets the text, raises the change handler, presses send,
	/// and prints any toast shown. It then advances five seconds.
	/// </summary>
	static void Say(ChatDlg chat, string text)
	{
		chat.input.InputText = text;
		chat.OnTextChanged();
		chat.OnSendButtonClick();
		if (UIManager.inst.toast.label.gameObject.activeSelf)
			Console.WriteLine("Toast: " + UIManager.inst.toast.label.text);
		Host.Frame(5f);
	}

	static void Show(ChatDlg chat)
	{
		Console.WriteLine("[" + Text(chat, "channelTitle") + "]");
		foreach (ChatBar bar in chat.transform.Find("chatScrollView/msgTable").GetComponentsInChildren<ChatBar>())
			Console.WriteLine("  " + bar.senderLabel.text + ": " + bar.chatTextLabel.text);
	}

	static void ShowTitle(LordTitleDlg titles)
	{
		// Prints the activate button's text while that button is shown, else whether the unlock
		// button is enabled.
		Console.WriteLine("Picked: " + Text(titles, "_avatorObtainText") + " Benefits: " + string.Join(", ", titles.transform.Find("_benefitGrid").GetComponentsInChildren<LordTitleBenefitSolt>().Select(Benefit))
			+ (titles.transform.Find("_avatorActivateButton").gameObject.activeSelf ? " Button: " + Text(titles, "_avatorActivateButtonText") : " Unlock button enabled: " + titles.transform.Find("_avatorUnlockButton").GetComponent<UIButton>().isEnabled));
	}

	static string Benefit(LordTitleBenefitSolt slot)
	{
		return Text(slot, "_labelBenefitName") + " " + Text(slot, "_labelBenefitValue");
	}

	static string Text(Component view, string path)
	{
		// The path is relative to the view. A missing child makes Find return null, and the call
		// then throws.
		return view.transform.Find(path).GetComponent<UILabel>().text;
	}
}
