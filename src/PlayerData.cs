/*
 * Keeps the signed-in player's ids, flags and alliance as decoded from a server hashtable, and
 * reaches the user record through DBManager and the city through CityManager.inst. Decode writes
 * the city level into that singleton, so CityManager.inst must exist before Decode runs.
 */
using System.Collections;
using System.Collections.Generic;
using DB;

public class PlayerData
{
	public static PlayerData inst;

	public long uid;
	public long cityId;
	public long allianceId;
	public long kingdomChannelId;
	public bool hasBindAccount;
	public AllianceData allianceData;
	public ModeratorInfo moderatorInfo = new ModeratorInfo();

	/// <summary>
	/// The record is looked up in DBManager on every read, so it follows the latest decode; before
	/// Decode sets uid, the lookup uses 0.
	/// </summary>
	public UserData userData { get { return DBManager.inst.DB_User.Get(uid); } }
	public CityManager CityData { get { return CityManager.inst; } }
	public CityManager playerCityData { get { return CityManager.inst; } }

	// The "player" part of a server payload: the account, its city and its alliance (absent without one).
	public void Decode(Hashtable ht)
	{
		uid = (long)ht["uid"];
		cityId = (long)ht["city_id"];
		kingdomChannelId = (long)ht["kingdom_channel_id"];
		hasBindAccount = (bool)ht["bind_account"];
		moderatorInfo.IsModerator = (bool)ht["moderator"];
		CityManager.inst.mStronghold.mLevel = (int)ht["city_level"];
		Hashtable alliance = ht["alliance"] as Hashtable;
		// Without an alliance hashtable, allianceId is 0 and allianceData is null.
		allianceId = alliance == null ? 0 : (long)alliance["id"];
		allianceData = alliance == null ? null : new AllianceData(alliance);
	}
}

public class ModeratorInfo
{
	public bool IsModerator;
	public bool OpenModMode;
}

public class AllianceData
{
	public long channelId;
	public string allianceSymbolCode;
	public AllianceMembers members = new AllianceMembers();

	public AllianceData(Hashtable ht)
	{
		channelId = (long)ht["channel_id"];
		allianceSymbolCode = (string)ht["symbol"];
		Hashtable titles = (Hashtable)ht["members"];
		// Member keys must be boxed longs and their titles boxed ints, or the foreach cast or the
		// unboxing throws.
		foreach (long memberUid in titles.Keys)
			members.Add(memberUid, new AllianceMember { title = (int)titles[memberUid] });
	}
}

public class AllianceMembers : Dictionary<long, AllianceMember>
{
	/// <summary>
	/// A uid that is not in the alliance gives null here, where the indexer would throw.
	/// </summary>
	public AllianceMember Get(long uid)
	{
		AllianceMember member;
		return TryGetValue(uid, out member) ? member : null;
	}
}

public class AllianceMember
{
	public int title;
}

// The player's city; its stronghold level is the one source for every caller.
public class CityManager
{
	public static CityManager inst;

	public Stronghold mStronghold = new Stronghold();

	public int level { get { return mStronghold.mLevel; } }
}

public class Stronghold
{
	public int mLevel = 1;
}
