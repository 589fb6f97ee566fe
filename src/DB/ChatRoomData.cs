/*
 * A room read from a server Hashtable: its channel, its name and each member's status, where 0 is
 * normal and 1 is silence. Member keys must be boxed longs and statuses boxed ints, or the casts
 * throw.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	public class ChatRoomData
	{
		public long channelId;
		public string name;
		public Dictionary<long, ChatRoomMember> members = new Dictionary<long, ChatRoomMember>();

		public ChatRoomData(Hashtable ht)
		{
			channelId = (long)ht["channel_id"];
			name = (string)ht["name"];
			Hashtable status = (Hashtable)ht["members"];
			foreach (long uid in status.Keys)
				members.Add(uid, new ChatRoomMember { status = (ChatRoomMember.Status)(int)status[uid] });
		}
	}

	public class ChatRoomMember
	{
		public enum Status
		{
			normal = 0,
			silence = 1
		}

		public Status status;
	}
}
