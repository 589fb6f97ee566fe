// Stand-in for the game's server, which is not rebuilt: one account's state, set by the host part
// before the start, answering each action the client sends (MessageHub) from that state, and
// pushing to the client: another player's chat message, the player leaving the alliance. In-process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameServer
{
	public static GameServer inst = new GameServer();

	public class Player
	{
		public long uid, channelId, shutUpUntil;
		public int worldId = 1, allianceTitle, lordTitle;
		public string name, allianceTag, icon = "player_portrait_1", portrait = "";
		public bool moderator;
	}

	public class Room
	{
		public long channelId;
		public string name, title, isOpen;
		public Dictionary<long, int> members = new Dictionary<long, int>();  // uid -> 0 member, 1 silenced
	}

	public class Message
	{
		public long uid, channelId;  // the sender; a group channel, or the receiver's own channel
		public string text;
	}

	// The account.
	public long uid, cityId = 1, kingdomChannelId = 1, allianceId, allianceChannelId;
	public int cityLevel = 1;
	public bool bindAccount;
	public string allianceSymbol;
	public Dictionary<long, Player> players = new Dictionary<long, Player>();
	public List<long> friends = new List<long>(), invites = new List<long>();
	public Dictionary<int, int> items = new Dictionary<int, int>();       // item internalId -> quantity
	public Dictionary<int, int> lordTitles = new Dictionary<int, int>();  // unlocked title -> awake count
	public List<Room> rooms = new List<Room>();
	public List<Message> messages = new List<Message>(), pushNotices = new List<Message>();
	public List<string> blockedWords = new List<string>();
	public Action<string, Hashtable> onPush;
	long _nextId = 9000;

	Player Self { get { return players[uid]; } }

	public bool Handle(string action, Hashtable data, out Hashtable payload)
	{
		payload = new Hashtable();
		switch (action)
		{
			case "player:login":
				payload = Utils.Hash("player", PlayerPart(), "users", new ArrayList(players.Values.Select(UserPart).ToList()),
					"contacts", Utils.Hash("friends", friends.ToArray(), "invites", invites.ToArray()), "items", Items(), "rooms", Rooms());
				return true;
			case "player:getLordTitles":
				payload["lord_titles"] = LordTitles();
				return true;
			case "player:activeLordTitle":
				int title = (int)data["lord_title"];
				if (title != 0 && !lordTitles.ContainsKey(title)) return false;
				Self.lordTitle = title;
				payload["users"] = new ArrayList { UserPart(Self) };
				return true;
			case "Item:useConsumableItem":
				int itemId = (int)data["item_id"], amount = (int)data["amount"], have;
				if (!items.TryGetValue(itemId, out have) || have < amount) return false;
				items[itemId] = have - amount;
				ItemStaticInfo item = ConfigManager.inst.DB_Items.Get(itemId);
				if (item.type == ItemBag.ItemType.lord_title)
				{
					int unlocked = ConfigManager.inst.DB_LordTitleMain.GetInfoList().Find(t => t.id == item.Param1).internalId;
					if (!lordTitles.ContainsKey(unlocked)) lordTitles[unlocked] = 0;
				}
				payload = Utils.Hash("items", Items(), "lord_titles", LordTitles());
				return true;
			case "Chat:getInitChatRooms":
				payload["rooms"] = Rooms();
				return true;
			case "Chat:createRoom":
				var room = new Room { channelId = ++_nextId, name = (string)data["name"], title = (string)data["title"], isOpen = (string)data["is_open"] };
				room.members[uid] = 0;
				rooms.Add(room);
				return true;
			case "Chat:getHistory":
				long channel = (long)data["channel_id"], target = data.ContainsKey("target_channel_id") ? (long)data["target_channel_id"] : 0;
				payload["messages"] = new ArrayList(messages.Where(m => target == 0 ? m.channelId == channel
					: (m.uid == uid && m.channelId == target) || (m.channelId == Self.channelId && players[m.uid].channelId == target)).Select(MessagePart).ToList());
				return true;
			case "Chat:send":
				messages.Add(new Message { uid = uid, channelId = (long)data["channel_id"], text = (string)data["content"] });
				return true;
			case "Chat:push":
				pushNotices.Add(new Message { uid = uid, channelId = (long)data["channel_id"], text = (string)data["content"] });
				return true;
			case "Chat:checkContent":  // the game's content check
			case "SQ:checkChatContent":  // the TorlaZo publisher's
				string text = (string)data["content"];
				if (blockedWords.Any(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)) return false;
				payload["content"] = text;
				return true;
		}
		return false;
	}

	// Another player writes in a channel (or to the player's own channel, privately).
	public void Say(long fromUid, long channelId, string text)
	{
		var message = new Message { uid = fromUid, channelId = channelId, text = text };
		messages.Add(message);
		onPush("chat:message", Utils.Hash("message", MessagePart(message)));
	}

	public void LeaveAlliance()
	{
		allianceId = 0;
		Self.allianceTag = null;
		onPush("alliance:leave", Utils.Hash("player", PlayerPart(), "users", new ArrayList { UserPart(Self) }));
	}

	Hashtable PlayerPart()
	{
		Hashtable members = new Hashtable();
		foreach (Player p in players.Values.Where(p => p.allianceTag != null && p.allianceTag == Self.allianceTag))
			members[p.uid] = p.allianceTitle;
		return Utils.Hash("uid", uid, "city_id", cityId, "city_level", cityLevel, "kingdom_channel_id", kingdomChannelId,
			"moderator", Self.moderator, "bind_account", bindAccount,
			"alliance", allianceId == 0 ? null : Utils.Hash("id", allianceId, "channel_id", allianceChannelId, "symbol", allianceSymbol, "members", members));
	}

	Hashtable UserPart(Player p)
	{
		return Utils.Hash("uid", p.uid, "channel_id", p.channelId, "world_id", p.worldId, "name", p.name, "alliance_tag", p.allianceTag,
			"lord_title", p.lordTitle, "icon", p.icon, "portrait", p.portrait, "shut_up_until", p.shutUpUntil);
	}

	Hashtable MessagePart(Message m)
	{
		Player p = players[m.uid];
		return Utils.Hash("uid", p.uid, "sender_channel_id", p.channelId, "channel_id", m.channelId, "name", p.name,
			"icon", p.icon, "portrait", p.portrait, "is_mod", p.moderator, "text", m.text);
	}

	Hashtable Items()
	{
		Hashtable ht = new Hashtable();
		foreach (var kv in items) ht[kv.Key] = kv.Value;
		return ht;
	}

	Hashtable LordTitles()
	{
		Hashtable ht = new Hashtable();
		foreach (var kv in lordTitles) ht[kv.Key.ToString()] = kv.Value;
		return ht;
	}

	ArrayList Rooms()
	{
		var list = new ArrayList();
		foreach (Room r in rooms.Where(r => r.members.ContainsKey(uid)))
		{
			Hashtable members = new Hashtable();
			foreach (var kv in r.members) members[kv.Key] = kv.Value;
			list.Add(Utils.Hash("channel_id", r.channelId, "name", r.name, "members", members));
		}
		return list;
	}
}
