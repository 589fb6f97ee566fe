/*
 * Decode hands each section present in a payload to its store: the player section to PlayerData,
 * then contacts, items, rooms and users, in that order. Absent sections leave their stores
 * unchanged. Users and items are merged by id, while contacts and rooms are replaced whole.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	// The client's copy of the server's data, filled from each answer and push (MessageHub).
	public class DBManager
	{
		public static DBManager inst;

		public UserDB DB_User = new UserDB();
		public ContactsDB DB_Contacts = new ContactsDB();
		public RoomDB DB_room = new RoomDB();
		public ItemDB DB_Item = new ItemDB();

		public void Decode(Hashtable payload)
		{
			if (payload.ContainsKey("player"))
				PlayerData.inst.Decode((Hashtable)payload["player"]);
			if (payload.ContainsKey("contacts"))
				DB_Contacts.Decode((Hashtable)payload["contacts"]);
			if (payload.ContainsKey("items"))
				DB_Item.Decode((Hashtable)payload["items"]);
			if (payload.ContainsKey("rooms"))
				DB_room.Decode((ArrayList)payload["rooms"]);
			if (payload.ContainsKey("users"))
				DB_User.Decode((ArrayList)payload["users"]);
		}
	}

	public class UserDB
	{
		private Dictionary<long, UserData> _users = new Dictionary<long, UserData>();

		public Action<long> onDataUpdate;

		public UserData Get(long uid)
		{
			UserData user;
			return _users.TryGetValue(uid, out user) ? user : null;
		}

		public UserData GetUserByChannelId(long channelId)
		{
			// Linear scan over all users; the first match wins, and the result is null when none
			// has that channel.
			foreach (UserData user in _users.Values)
				if (user.channelId == channelId)
					return user;
			return null;
		}

		public void Decode(ArrayList users)
		{
			foreach (Hashtable ht in users)
			{
				UserData user = new UserData(ht);
				_users[user.uid] = user;
				// Raised for each user after storing, so a handler can already read the new data
				// through Get.
				if (onDataUpdate != null)
					onDataUpdate(user.uid);
			}
		}
	}

	public class ContactsDB
	{
		public List<long> friends = new List<long>();
		public List<long> pendingInvites = new List<long>();

		public void Decode(Hashtable ht)
		{
			// New lists replace the old ones, so any code still holding the previous list object
			// keeps the old contents.
			friends = new List<long>((long[])ht["friends"]);
			pendingInvites = new List<long>((long[])ht["invites"]);
		}
	}

	public class ItemDB
	{
		private Dictionary<int, ConsumableItemData> _items = new Dictionary<int, ConsumableItemData>();

		public ConsumableItemData Get(int itemId)
		{
			ConsumableItemData item;
			return _items.TryGetValue(itemId, out item) ? item : null;
		}

		public void Decode(Hashtable ht)
		{
			// Items absent from the payload keep their old quantity.
			foreach (int itemId in ht.Keys)
				_items[itemId] = new ConsumableItemData { quantity = (int)ht[itemId] };
		}
	}

	public class ConsumableItemData
	{
		public int quantity;
	}

	public class RoomDB
	{
		public List<ChatRoomData> rooms = new List<ChatRoomData>();

		public Action onDataChanged;

		public ChatRoomData GetRoomByChannelId(long channelId)
		{
			return rooms.Find(room => room.channelId == channelId);
		}

		public void Decode(ArrayList list)
		{
			// Cleared first, so rooms absent from the payload are dropped; onDataChanged then
			// fires once for the whole list.
			rooms.Clear();
			foreach (Hashtable ht in list)
				rooms.Add(new ChatRoomData(ht));
			if (onDataChanged != null)
				onDataChanged();
		}
	}
}
