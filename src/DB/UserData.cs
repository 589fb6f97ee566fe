/*
 * Holds one user's profile read from a server hashtable, and derives display names and the seconds
 * left of a mute from it.
 */
using System;
using System.Collections;

namespace DB
{
	public class UserData
	{
		public long uid;
		public long channelId;
		public int worldId;
		public string userName;
		public string allianceTag;
		public int LordTitle;
		public string Icon;
		public string PortraitIconPath;
		public long shutUpUntil;

		public UserData(Hashtable ht)
		{
			// Each value must be boxed as exactly the type it is cast to; a missing key, or an int
			// stored where a long is read, throws.
			uid = (long)ht["uid"];
			channelId = (long)ht["channel_id"];
			worldId = (int)ht["world_id"];
			userName = (string)ht["name"];
			allianceTag = (string)ht["alliance_tag"];
			LordTitle = (int)ht["lord_title"];
			Icon = (string)ht["icon"];
			PortraitIconPath = (string)ht["portrait"];
			shutUpUntil = (long)ht["shut_up_until"];
		}

		public string userName_Alliance_Name
		{
			// Tag "ABC" and name "Bob" give "(ABC)Bob"; a null or empty tag gives just "Bob".
			get { return string.IsNullOrEmpty(allianceTag) ? userName : "(" + allianceTag + ")" + userName; }
		}

		public string userName_Kingdom_Alliance_Name
		{
			get { return "#" + worldId + " " + userName_Alliance_Name; }
		}

		public int ShutUpLeftTime
		{
			// shutUpUntil is in Unix seconds; a deadline already past clamps to 0, which makes
			// IsShutUp false.
			get { return (int)Math.Max(0, shutUpUntil - DateTimeOffset.UtcNow.ToUnixTimeSeconds()); }
		}

		public bool IsShutUp
		{
			get { return ShutUpLeftTime > 0; }
		}
	}
}
