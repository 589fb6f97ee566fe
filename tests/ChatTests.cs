/*
 * Tests the main chat dialog end to end after booting the game on a server built by Game.Account.
 * Chats wraps opening the dialog, typing, sending, and reading rendered rows, server-side messages
 * and contact lists. Text reaches the dialog through Type, which sets the input and then fires
 * OnTextChanged. Send adds OnSendButtonClick, so the text checks run before the send. Sent reads
 * the server's message list rather than the screen, which lets a test tell text shown only locally
 * from text that reached the server.
 */
using System;
using System.Linq;
using Chat;
using UI;
using UnityEngine;
using Xunit;

static class Chats
{
	public static ChatDlg Open(ChatDlg.Parameter param = null)
	{
		return Game.Dlg<ChatDlg>("Chat/ChatDlg", param);
	}

	public static ChatBar[] Bars(ChatDlg chat)
	{
		return chat.transform.Find("chatScrollView/msgTable").GetComponentsInChildren<ChatBar>();
	}

	public static string[] Rows(ChatDlg chat)
	{
		// Rows gives one "sender: text" string per bar in hierarchy order, so the newest message
		// is last.
		return Bars(chat).Select(b => b.senderLabel.text + ": " + b.chatTextLabel.text).ToArray();
	}

	public static void Type(ChatDlg chat, string text)
	{
		chat.input.InputText = text;
		// OnTextChanged has to follow the assignment, because the bracket replacement, length cap
		// and send-button state checked by the typing test appear only after it.
		chat.OnTextChanged();
	}

	public static void Send(ChatDlg chat, string text)
	{
		Type(chat, text);
		chat.OnSendButtonClick();
	}

	// What the player sent to the channel, as the server has it.
	public static string[] Sent(GameServer server, long channelId)
	{
		// uid 1 is the local player's account in Game.Account, so this leaves out messages other
		// players put on the same channel.
		return server.messages.Where(m => m.channelId == channelId && m.uid == 1).Select(m => m.text).ToArray();
	}

	public static string[] Contacts(Component view, string grid)
	{
		return view.transform.Find(grid).GetComponentsInChildren<ContactBar>().Select(b => b.contactName.text).ToArray();
	}
}

public class ChatTests
{
	[Fact]
	public void OpeningShowsTheKingdomWithItsHistory()
	{
		GameServer server = Game.Start();
		server.messages.Add(new GameServer.Message { uid = 2, channelId = 100, text = "Hail!" });
		// The flag is cleared first so the test can see that opening the dialog set it back to
		// true.
		UIManager.inst.publicHUD.chatMiniDlg.isKingdomChannel = false;
		ChatDlg chat = Chats.Open();
		Assert.Equal("Kingdom", Game.Text(chat, "channelTitle"));
		Assert.Equal((int)ChatTabType.kingdom, Game.Find<PageTabsMonitor>(chat, "tabs").currentTab);
		Assert.Equal(new[] { "Lancelot: Hail!" }, Chats.Rows(chat));
		Assert.True(UIManager.inst.publicHUD.chatMiniDlg.isKingdomChannel);
		Assert.False(chat.ModButton.gameObject.activeSelf);
		Assert.False(chat.input.IsUseMegahone() || chat.input.megaphoneSprite.gameObject.activeSelf);
	}

	[Fact]
	public void ParametersOpenAllianceConversationFriendsOrMegaphone()
	{
		GameServer server = Game.Start();
		// Channel 1001 belongs to uid 1, so this message from uid 2 is the history that the
		// personal view of uid 2 shows.
		server.messages.Add(new GameServer.Message { uid = 2, channelId = 1001, text = "Psst" });
		ChatDlg chat = Chats.Open(new ChatDlg.Parameter { channelType = ChatDlg.Parameter.ChannelType.alliance });
		Assert.Equal("Alliance", Game.Text(chat, "channelTitle"));
		Assert.False(UIManager.inst.publicHUD.chatMiniDlg.isKingdomChannel);
		UIManager.inst.CloseDlg();
		chat = Chats.Open(new ChatDlg.Parameter { channelType = ChatDlg.Parameter.ChannelType.personal, privateUid = 2 });
		Assert.Equal("Lancelot", Game.Text(chat, "channelTitle"));
		Assert.Equal(new[] { "Lancelot: Psst" }, Chats.Rows(chat));
		UIManager.inst.CloseDlg();
		// With no channel type set, isOpenFriend opens the contact popup, which here lists the
		// pending invite uid 3 rather than the friend. isOpenMegaphone switches the input to
		// megaphone mode.
		chat = Chats.Open(new ChatDlg.Parameter { isOpenFriend = true, isOpenMegaphone = true });
		Assert.Equal(new[] { "Mordred" }, Chats.Contacts(Game.Open<ChatContactPopup>(), "contactDlg/contactList/contactGrid"));
		Assert.True(chat.input.IsUseMegahone() && chat.input.megaphoneSprite.gameObject.activeSelf);
	}

	[Fact]
	public void TabsSwitchChannelsAndModeratorsToggleModMode()
	{
		GameServer server = Game.Account();
		server.players[1].moderator = true;
		Game.Start(server);
		ChatDlg chat = Chats.Open();
		Assert.True(chat.ModButton.gameObject.activeSelf);
		// Running the onClick delegates clicks the mod button as a real button would. The switch
		// to the alliance tab then has to turn mod mode off again.
		EventDelegate.Execute(chat.ModButton.onClick);
		Assert.True(PlayerData.inst.moderatorInfo.OpenModMode && chat.modeOpenSprite.gameObject.activeSelf);
		chat.OnTagAllianceButtonClick();
		Assert.Equal("Alliance", Game.Text(chat, "channelTitle"));
		Assert.False(PlayerData.inst.moderatorInfo.OpenModMode || chat.modeOpenSprite.gameObject.activeSelf);
		chat.OnTagPrivateButtonClick();
		Assert.False(Game.Shown(chat, "msgContainer"));
		Assert.Equal(new[] { "(KNT)Lancelot" }, Chats.Contacts(chat, "contactList/contactGrid"));
		chat.contactList.transform.Find("contactGrid").GetComponentInChildren<ContactBar>().OnClick();
		Assert.Equal("#1 (KNT)Lancelot", Game.Text(chat, "channelTitle"));
		Assert.True(Game.Shown(chat, "msgContainer") && Game.Shown(chat, "inputConatiner"));
		chat.OnTagKingdomButtonClick();
		Assert.Equal("Kingdom", Game.Text(chat, "channelTitle"));
		server.LeaveAlliance();
		// After leaving the alliance, the alliance tab opens the join dialog instead, which is
		// seen only as the dialog path logged to the console.
		Assert.Contains("Alliance/AllianceJoinDlg", Game.Log(chat.OnTagAllianceButtonClick));
	}

	[Fact]
	public void SendingShowsTheMessageAtOnceAndSendsTheCheckedText()
	{
		GameServer server = Game.Start();
		ChatDlg chat = Chats.Open();
		Chats.Send(chat, "Hello all");
		Assert.Equal(new[] { "Arthur: Hello all" }, Chats.Rows(chat));
		Assert.Equal(new[] { "Hello all" }, Chats.Sent(server, 100));
		// After a send the input is emptied, and with no text left the send button is disabled
		// again.
		Assert.Equal("", chat.input.InputText);
		Assert.False(Game.Find<UIButton>(chat, "BT_Send").isEnabled);
		chat.OnTagAllianceButtonClick();
		Chats.Send(chat, "Rally");
		Assert.Equal(new[] { "Rally" }, Chats.Sent(server, 200));
		// The first alliance message, sent while uid 1 holds alliance title 4, yields one push
		// notice formatted "name:text". After the title drops to 3, the next message adds none.
		Assert.Equal("Arthur:Rally", Assert.Single(server.pushNotices).text);
		PlayerData.inst.allianceData.members.Get(1).title = 3;
		Chats.Send(chat, "Again");
		Assert.Single(server.pushNotices);
		// The blocked word is masked in the local row, but that text does not reach the server, so
		// Sent still lists two messages. The whitespace-only send adds no row, leaving the three
		// alliance rows Rally, Again and a **** offer.
		Chats.Send(chat, "a scam offer");
		Assert.Equal("Arthur: a **** offer", Chats.Rows(chat).Last());
		Assert.Equal(new[] { "Rally", "Again" }, Chats.Sent(server, 200));
		Chats.Send(chat, "   ");
		Assert.Equal(3, Chats.Rows(chat).Length);
	}

	[Fact]
	public void LowLevelUnboundOrSilencedPlayersCannotSend()
	{
		GameServer server = Game.Account();
		// An unbound account at stronghold level 3 is refused with a toast naming level 5. Binding
		// the account and logging in again is enough to send.
		server.cityLevel = 3;
		Game.Start(server);
		ChatDlg chat = Chats.Open();
		Chats.Send(chat, "hi");
		Assert.Equal("Kingdom chat opens at stronghold level 5. Bind your account to talk sooner.", Game.Toast());
		server.bindAccount = true;
		Game.Login();
		Chats.Send(chat, "hi");
		Assert.Equal(new[] { "hi" }, Chats.Sent(server, 100));
		// The silence ends an hour from now. The pattern accepts 1:00:00 or 0:59:59 because a
		// second may pass before the message box formats the time.
		server.players[1].shutUpUntil = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
		Game.Login();
		Chats.Send(chat, "hello?");
		MessageBoxWith1Button box = Game.Open<MessageBoxWith1Button>();
		Assert.Equal("Silenced", box.titleLabel.text);
		Assert.Matches("You are silenced for 0(1:00:00|0:59:59)\\.", box.contentLabel.text);
		Assert.Single(Chats.Sent(server, 100));
	}

	[Fact]
	public void TorlaZoBuildChecksWithThePublisherAndCoolsDown()
	{
		GameServer server = Game.Start();
		// The package flag is set after the start because Game.Start clears it. With it on, "two"
		// sent right after "one" is refused with a 3 s wait, and once 3 s pass "three" goes
		// through.
		CustomDefine.torlaZoPackage = true;
		ChatDlg chat = Chats.Open();
		Chats.Send(chat, "one");
		Chats.Send(chat, "two");
		Assert.Equal("Wait 3 s before your next message.", Game.Toast());
		Host.Frame(3f);
		Chats.Send(chat, "three");
		Assert.Equal(new[] { "one", "three" }, Chats.Sent(server, 100));
	}

	[Fact]
	public void MegaphoneAsksToUseTheItemThenSpeaksToTheKingdom()
	{
		GameServer server = Game.Account();
		// Two of item 101 are held, which the confirm popup shows as "Megaphone 2".
		server.items[101] = 2;
		Game.Start(server);
		ChatDlg chat = Chats.Open();
		chat.input.OnMegaphoneClick();
		Chats.Send(chat, "a scam");
		Assert.Equal("This text cannot be sent.", Game.Toast());
		Assert.Null(Game.Open<UseItemConfirmPopUp>());
		Chats.Send(chat, "Hear ye");
		UseItemConfirmPopUp popup = Game.Open<UseItemConfirmPopUp>();
		Assert.Equal("Megaphone 2 SEND", popup.itemName.text + " " + popup.itemCount.text + " " + popup.useButtonLabel.text);
		// Nothing is sent until the item is used. Using it takes one, leaving 1, and posts the
		// text to kingdom channel 100.
		Assert.Empty(server.messages);
		popup.OnUseClick();
		Assert.Equal(1, server.items[101]);
		Assert.Equal(new[] { "Hear ye" }, Chats.Sent(server, 100));
		Assert.Null(Game.Open<UseItemConfirmPopUp>());
	}

	[Fact]
	public void PrivateMessagesGoOnlyToContacts()
	{
		GameServer server = Game.Start();
		ChatDlg chat = Chats.Open(new ChatDlg.Parameter { channelType = ChatDlg.Parameter.ChannelType.personal, privateUid = 2 });
		Chats.Send(chat, "Ready?");
		Assert.Equal(new[] { "Ready?" }, Chats.Sent(server, 1002));
		Assert.Equal(new[] { "Arthur: Ready?" }, Chats.Rows(chat));
		// uid 3 is only a pending invite, so the message is refused with a toast and nothing
		// reaches its channel 1003.
		chat.ShowPersonalChannel(3);
		Chats.Send(chat, "Who are you?");
		Assert.Empty(Chats.Sent(server, 1003));
		Assert.Equal("You can only write to your contacts.", Game.Toast());
	}

	[Fact]
	public void ReceivedMessagesAppearAndPrivateOnesCountUntilRead()
	{
		GameServer server = Game.Start();
		ChatDlg chat = Chats.Open();
		server.Say(2, 100, "Welcome");
		Assert.Equal(new[] { "Lancelot: Welcome" }, Chats.Rows(chat));
		Assert.False(Game.Shown(chat, "BT_ToBottom"));
		// With atBottom cleared, a new message shows the jump-to-bottom button after a tenth of a
		// second, and OnGoBottomClick hides it again.
		Game.Find<ChatScrollView>(chat, "chatScrollView").atBottom = false;
		server.Say(2, 100, "Anyone?");
		Host.Frame(0.1f);
		Assert.True(Game.Shown(chat, "BT_ToBottom"));
		Assert.Equal(2, Chats.Rows(chat).Length);
		chat.OnGoBottomClick();
		Assert.False(Game.Shown(chat, "BT_ToBottom"));
		Assert.False(Game.Shown(chat, "privateNotifyContainer"));
		server.Say(3, 1001, "Psst");
		Assert.Equal("1", Game.Text(chat, "privateNotifyText"));
		// One message plus 99 more makes 100 unread from uid 3, which the badge shows as "99+".
		// Opening that personal channel hides the badge.
		for (int i = 0; i < 99; ++i)
			server.Say(3, 1001, "Psst");
		Assert.Equal("99+", Game.Text(chat, "privateNotifyText"));
		chat.ShowPersonalChannel(3);
		Assert.False(Game.Shown(chat, "privateNotifyContainer"));
	}

	[Fact]
	public void TypingReplacesBracketsCapsTheTextAndEnablesSend()
	{
		Game.Start();
		ChatDlg chat = Chats.Open();
		Chats.Type(chat, "[b]");
		Assert.Equal("【b】", chat.input.InputText);
		Assert.True(Game.Find<UIButton>(chat, "BT_Send").isEnabled);
		Chats.Type(chat, new string('x', 200));
		Assert.Equal(140, chat.input.InputText.Length);
		Chats.Type(chat, "");
		Assert.False(Game.Find<UIButton>(chat, "BT_Send").isEnabled);
	}

	[Fact]
	public void PortraitClickOpensTheMenuForAnotherPlayerOnly()
	{
		GameServer server = Game.Start();
		server.messages.Add(new GameServer.Message { uid = 2, channelId = 100, text = "Hail!" });
		ChatDlg chat = Chats.Open();
		Chats.Send(chat, "Mine");
		// Bars are in arrival order, so index 1 is the player's own "Mine" and index 0 the seeded
		// "Hail!" from uid 2. Only the latter opens the menu.
		Chats.Bars(chat)[1].OnPortraitClick();
		Assert.Null(Game.Open<ChatMenuPopup>());
		Chats.Bars(chat)[0].OnPortraitClick();
		ChatMenuPopup menu = Game.Open<ChatMenuPopup>();
		Assert.Equal("Lancelot: Hail!", menu.nameLabel.text + ": " + menu.contentLabel.text);
	}

	[Fact]
	public void LeavingTheAllianceClosesTheAllianceChat()
	{
		GameServer server = Game.Start();
		Chats.Open(new ChatDlg.Parameter { channelType = ChatDlg.Parameter.ChannelType.alliance });
		server.LeaveAlliance();
		Assert.Null(Game.Open<ChatDlg>());
		// Leaving the alliance closes the dialog opened on the alliance channel and resets the
		// stored alliance channel id to 0.
		Assert.Equal(0, GameEngine.Instance.ChatManager.allianceChannelId);
	}
}
