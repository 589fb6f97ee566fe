using UnityEngine;

// PlayerPrefs kept apart for each player: keys prefixed by the player's uid.
public static class PlayerPrefsEx
{
	private static string UidKey(string key)
	{
		return PlayerData.inst.uid + "_" + key;
	}

	public static bool HasUidKey(string key)
	{
		return PlayerPrefs.HasKey(UidKey(key));
	}

	public static void SetIntByUid(string key, int value)
	{
		PlayerPrefs.SetInt(UidKey(key), value);
	}

	public static int GetIntByUid(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(UidKey(key), defaultValue);
	}
}
