/*
 * Drives the chat dialog's room tab against a seeded server. Start adds a Tavern and a Jail room
 * and one Tavern message, then boots the game on that server. Each test opens the dialog through
 * Chats.Open and reads the room list back through Rooms. The tests cover listing and entering
 * rooms, sending into a room channel, the unread symbol, a silenced room, creating rooms through
 * the two-step popup, and the contact popup.
 */
using System.Linq;
using Chat;
using DB;
using UnityEngine;
using Xunit;

public class ChatRoomTests
{
	// The player talks in the Tavern and is silenced in the Jail.
	static GameServer Start()
	{
		GameServer server = Game.Account();
		var tavern = new GameServer.Room { channelId = 501, name = "Tavern", title = "Drinks", isOpen = "1" };
		var jail = new GameServer.Room { channelId = 502, name = "Jail", title = "Quiet", isOpen = "2" };
		tavern.members[1] = tavern.members[2] = 0;
		jail.members[1] = 1;
		server.rooms.Add(tavern);
		server.rooms.Add(jail);
		server.messages.Add(new GameServer.Message { uid = 2, channelId = 501, text = "Cheers" });
		return Game.Start(server);
	}

	static ChatRoomBar[] Rooms(ChatDlg chat)
	{
		// GetComponentsInChildren returns the bars in hierarchy order, so index 0 is the Tavern
		// and index 1 the Jail, matching the order the rooms were added.
		return chat.transform.Find("chatRoomListView/roomGrid").GetComponentsInChildren<ChatRoomBar>();
	}

	[Fact]
	public void RoomTabListsTheRoomsAndPickingOneOpensItsChannel()
	{
		GameServer server = Start();
		ChatDlg chat = Chats.Open();
		chat.OnTagRoomButtonClick();
		Assert.Equal((int)ChatTabType.room, Game.Find<PageTabsMonitor>(chat, "tabs").currentTab);
		Assert.False(Game.Shown(chat, "msgContainer"));
		Assert.Equal(new[] { "Tavern", "Jail" }, Rooms(chat).Select(r => r.roomName.text));
		// Leaving the alliance while the room tab is showing leaves the chat dialog open, unlike a
		// dialog opened on the alliance channel.
		server.LeaveAlliance();
		Assert.Same(chat, Game.Open<ChatDlg>());
		Rooms(chat)[0].OnClick();
		Assert.Equal("Tavern", Game.Text(chat, "channelTitle"));
		Assert.Equal(new[] { "Lancelot: Cheers" }, Chats.Rows(chat));
		Assert.True(Game.Shown(chat, "msgContainer") && Game.Shown(chat, "inputConatiner"));
		Chats.Send(chat, "Hi all");
		Assert.Equal(new[] { "Hi all" }, Chats.Sent(server, 501));
		server.Say(2, 502, "Quiet!");
		chat.chatRoomListView.UpdateRoomTabSymbol();
		Assert.True(Game.Shown(chat, "chatRoomListView/roomTabSymbol"));
		// Five seconds pass before the room tab is shown again. Picking the Jail, which holds the
		// unread message, clears the symbol. Because uid 1 is silenced there, both send buttons
		// are disabled, the send sprite turns red_cross and the toast explains why.
		Host.Frame(5f);
		chat.OnTagRoomButtonClick();
		Rooms(chat)[1].OnClick();
		Assert.False(Game.Shown(chat, "chatRoomListView/roomTabSymbol"));
		Assert.False(Game.Find<UIButton>(chat, "BT_Send").isEnabled || Game.Find<UIButton>(chat, "BT_Send_Alliance").isEnabled);
		Assert.Equal("red_cross", Game.Find<UISprite>(chat, "sendSprite").spriteName);
		Assert.Equal("An admin has silenced you in this room.", Game.Toast());
	}

	[Fact]
	public void CreatingARoomTakesNameAndTitleThenListsIt()
	{
		GameServer server = Start();
		ChatDlg chat = Chats.Open();
		chat.OnTagRoomButtonClick();
		// Closing and reopening the dialog before creating a room lets the later invocation-list
		// check show that only the reopened list view is subscribed to DB_room changes.
		chat.OnCloseButtonClick();
		chat = Chats.Open();
		chat.OnTagRoomButtonClick();
		chat.chatRoomListView.OnCreateRoomClick();
		ChatCreateRoomPopup popup = Game.Open<ChatCreateRoomPopup>();
		popup.stemp1.panel.input.value = "Cheat Club";
		popup.stemp1.panel.privateToggle.value = true;
		popup.stemp1.OnNextClick();
		// The typed title is 15 characters plus 120, which makes 135 in all. The test expects it
		// cut to 99 and also pins the counter text.
		popup.input.value = "Only 【friends】 " + new string('x', 120);
		popup.OnTextChanged();
		Assert.Equal(99, popup.input.value.Length);
		Assert.Equal("103/99", popup.titleLabelCount.text);
		popup.OnDoneButtonClick();
		GameServer.Room room = server.rooms.Last();
		// With the private toggle on, the room is stored with isOpen "2" and its name comes back
		// masked, while the title is kept as typed.
		Assert.Equal("***** Club|2|" + popup.input.value, room.name + "|" + room.isOpen + "|" + room.title);
		Assert.Null(Game.Open<ChatCreateRoomPopup>());
		Assert.Equal("***** Club", Rooms(chat).Last().roomName.text);
		Assert.Same(chat.chatRoomListView, DBManager.inst.DB_room.onDataChanged.GetInvocationList().Single().Target);
		chat.chatRoomListView.OnCreateRoomClick();
		popup = Game.Open<ChatCreateRoomPopup>();
		popup.stemp1.panel.input.value = "Book Club";
		popup.stemp1.OnNextClick();
		popup.OnDoneButtonClick();
		// Without the toggle or a title, the second room gets isOpen "1" and a welcome title built
		// from its name.
		Assert.Equal("1|Welcome to Book Club!", server.rooms.Last().isOpen + "|" + server.rooms.Last().title);
	}

	[Fact]
	public void ContactPopupListsFriendsOrPendingInvites()
	{
		Game.Start();
		Chats.Open().OnContactButtonClick();
		ChatContactPopup popup = Game.Open<ChatContactPopup>();
		// Only the friend uid 2 is listed here, not the pending invite uid 3.
		Assert.Equal(new[] { "(KNT)Lancelot" }, Chats.Contacts(popup, "contactDlg/contactList/contactGrid"));
		popup.OnCloseBtnClick();
		Assert.Null(Game.Open<ChatContactPopup>());
	}
}
