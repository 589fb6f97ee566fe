/*
 * Keeps the client's lord title state in one lazily created instance. Server replies from fetching
 * titles or using a title item go through Decode, which rebuilds the map of owned title ids and
 * then raises OnLordTitleDataUpdate for listeners. Per-user flags stored in PlayerPrefsEx under a
 * prefix plus the title id mark titles as unlocked, and feed the "new" check and the unlocked
 * count. The other helpers read config rows to get names, item ids and name boards, to draw a
 * title sprite over an avatar texture, or to send the request that switches the active title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LordTitlePayload{
	private const string LORD_TITLE_HAS_UNLOCKED_PREFIX = "lord_title_has_unlocked_";
	private const string AVATOR_SPRITE_NAME = "custom_user_avator";
	private const float AVATOR_SIZE_FACTOR = 1.65f;
	/// <summary>
	/// Default for ApplyUserAvator, so the title sprite draws one depth step above the texture.
	/// </summary>
	private const int AVATOR_DEPTH_OFFSET = 1;

	public System.Action OnLordTitleDataUpdate;

	private static LordTitlePayload _instance;

	/// <summary>
	/// Title id to the value the server sent for it; Decode replaces it as a whole, and a key being
	/// present is what makes a title count as not locked.
	/// </summary>
	private Dictionary<int,int> _activatedAvatorDict = new Dictionary<int,int>();

	public static LordTitlePayload Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new LordTitlePayload ();
			}
			return _instance;
		}
	}

	public string CityImagePath
	{
		get{
			// Clamps the city level into 1..CityPrefabNames.Length, so level 0 gives "lv1", and
			// level 40 with 30 names gives "lv30".
			return string.Format ("Prefab/Tiles/tiles_stronghold_lv{0}",Mathf.Min (Mathf.Max(1, PlayerData.inst.playerCityData.level), MapUtils.CityPrefabNames.Length));
		}
	}

	public Dictionary<int,int> ActivatedAvatorDict
	{
		get{
			return _activatedAvatorDict;
		}
	}

	/// <summary>
	/// On success this marks the title unlocked locally, decodes the reply and then calls back; on
	/// failure the callback is not called.
	/// </summary>
	public void UnlockAvatorTitle(int lordTitleId, System.Action<bool, object> callback = null)
	{
		// Gives 0 when no item maps to the title, and the request is still sent with that id.
		int itemId = GetItemIdByAvator (lordTitleId);

		Hashtable postData = new Hashtable ();
		postData.Add ("uid", PlayerData.inst.uid);
		postData.Add ("item_id", itemId);
		postData.Add ("city_id", PlayerData.inst.cityId);
		postData.Add ("amount", 1);

		MessageHub.inst.GetPortByAction ("Item:useConsumableItem").SendRequest (postData, delegate(bool ret, object orgData) 
			{
				if(ret)
				{
					// Runs before Decode so listeners fired by Decode already see the unlocked
					// flag.
					SetUnlockedStatus(lordTitleId, 1);
					Decode(orgData as Hashtable);
					if (callback != null)
					{
						callback(ret,orgData);
					}
				}
			}, true);
	}

	public string GetLordTitleName(int lordTitleId)
	{
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get (lordTitleId);
		if (info != null) {
			return info.LocName;
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the internalId of the first lord_title item whose Param1 equals the title's config
	/// id, or 0 when either lookup is missing or nothing matches.
	/// </summary>
	public int GetItemIdByAvator(int lordTitleId)
	{
		List<ItemStaticInfo> itemList = ConfigManager.inst.DB_Items.GetItemListByType (ItemBag.ItemType.lord_title);
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get (lordTitleId);
		if (itemList != null && info != null) {
			foreach (ItemStaticInfo i in itemList) {
				if(i.Param1 == info.id)
					return i.internalId;
			}
		}
		return 0;
	}

	/// <summary>
	/// Until a Decode has filled the map, every title reads as locked.
	/// </summary>
	public bool IsAvatorLocked(int lordTitleId)
	{
		if (_activatedAvatorDict.ContainsKey (lordTitleId))
			return false;
		return true;
	}

	/// <summary>
	/// Compares against the title the user currently wears, not against the owned map.
	/// </summary>
	public bool IsAvatorActivated(int lordTitleId)
	{
		return lordTitleId == PlayerData.inst.userData.LordTitle;
	}

	public int GetItemCountByAvator(int lordTitleId)
	{
		// Reads the stock from the local item database and returns 0 when there is no record.
		DB.ConsumableItemData itemData = DB.DBManager.inst.DB_Item.Get(GetItemIdByAvator(lordTitleId));
		if (itemData != null) {
			return itemData.quantity;
		}
		return 0;
	}

	/// <summary>
	/// Refreshes the owned map from the server, and calls back only on success.
	/// </summary>
	public void GetLordTitles(System.Action<bool, object> callback = null)
	{
		MessageHub.inst.GetPortByAction ("player:getLordTitles").SendRequest (null, delegate(bool ret, object orgData) 
			{
				if(ret)
				{
					Decode(orgData as Hashtable);
					if (callback != null) {
						callback(ret,orgData);
					}
				}
			}, true);
	}

	public void ActivateLordTitle(int lordTitleId, System.Action<bool, object> callback = null)
	{
		Hashtable postData = new Hashtable ();
		postData.Add ("lord_title",lordTitleId);
		// Read before the request so the toast check below uses the state from before the switch.
		bool isActivated = IsAvatorActivated (lordTitleId);
		MessageHub.inst.GetPortByAction ("player:activeLordTitle").SendRequest (postData, delegate(bool ret, object orgData) 
			{
				if(ret)
				{
					if(callback != null)
					{
						callback(ret,orgData);
					}
					// Shows a toast only when a positive id that was not already active is
					// activated; sending 0 or the current title shows none.
					if(!isActivated && lordTitleId > 0)
					{
						Dictionary<string,string> dict = new Dictionary<string, string> ();
						dict.Add ("0", GetLordTitleName (lordTitleId));
						string toastInfo = I2.Loc.ScriptLocalization.GetWithPara ("toast_accolade_frame_activate_success", dict , true);
						ToastManager.Instance.AddBasicToast (string.Empty, "toast_accolade_frame_activate_success_title", toastInfo);
					}
				}
			}, true);
	}

	/// <summary>
	/// Sets the unlocked status.
	/// </summary>
	/// <param name="lordTitleId">Lord title identifier.</param>
	/// <param name="status">Status. 1 for true, 0 for false.</param>
	public void SetUnlockedStatus(int lordTitleId, int status)
	{
		// Writes 1 only when no key exists, so a flag already set to 0 stays 0, and writes 0 only
		// over an existing key, so status 0 never creates a key.
		if (!PlayerPrefsEx.HasUidKey (LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId) && status == 1) {
			PlayerPrefsEx.SetIntByUid (LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId, 1);
		}
		else if(PlayerPrefsEx.HasUidKey (LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId) && status == 0)
		{
			PlayerPrefsEx.SetIntByUid (LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId, 0);
		}
	}

	/// <summary>
	/// Get the avatar unlocked count.
	/// Including activated count and locked but has item count.
	/// </summary>
	/// <returns>The unlocked status count.</returns>
	public int GetUnlockedStatusCount()
	{
		int unLockedCount = 0;
		int hasItemCount = 0;
		List<LordTitleMainInfo> infoList = ConfigManager.inst.DB_LordTitleMain.GetInfoList ();
		if (infoList != null) {
			for (int i = 0; i < infoList.Count; i++) {
				// A title whose flag is 1 and that is also locked with items in stock adds to both
				// counters, so it counts twice.
				if (PlayerPrefsEx.GetIntByUid (LORD_TITLE_HAS_UNLOCKED_PREFIX + infoList[i].internalId, 0) == 1) {
					unLockedCount++;
				}
				if(IsAvatorLocked(infoList[i].internalId) && GetItemCountByAvator(infoList[i].internalId) > 0)
				{
					hasItemCount++;
				}
			}
		}
		return unLockedCount + hasItemCount;
	}

	/// <summary>
	/// Determines whether this instance is avatar new the specified lordTitleId.
	/// </summary>
	/// <returns><c>true</c> if this instance is avator new the specified lordTitleId; otherwise, <c>false</c>.</returns>
	/// <param name="lordTitleId">Lord title identifier.</param>
	public bool IsAvatorNew(int lordTitleId)
	{
		// A missing key reads as 0, so titles never flagged are not new.
		if (PlayerPrefsEx.GetIntByUid (LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId, 0) == 1) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Applies the user avator.
	/// </summary>
	/// <param name="texture">Texture.</param>
	/// <param name="lordTitleId">Lord title identifier.</param>
	/// <param name="depthOffset">Depth offset.</param>
	public void ApplyUserAvator(UITexture texture, int lordTitleId, int depthOffset = AVATOR_DEPTH_OFFSET)
	{
		UISprite sprite = null;
		string avatarIcon = string.Empty;
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get (lordTitleId);
		if (info != null) {
			avatarIcon = info.AvatarIcon;
		}

		// The config lookup above runs before this check, but nothing is drawn without a texture.
		if (texture == null)
			return;

		// Reusing the named child keeps repeated calls on one sprite instead of stacking new ones.
		Transform tran = texture.transform.FindChild (AVATOR_SPRITE_NAME);
		if (tran) {
			sprite = tran.GetComponent<UISprite>();
		}

		// For a 100 px tall texture the offset is 65, so a new sprite is 165 px tall and 65 px
		// wider than the texture.
		int offset = (int)(texture.height * 0.65f);
		if (sprite == null) {
			sprite = NGUITools.AddSprite(texture.gameObject,UI.UIManager.inst.atlasLordTitle_UI,avatarIcon);
			sprite.gameObject.name = AVATOR_SPRITE_NAME;
			// Size is set only when the sprite is created; a reused sprite keeps its old size.
			sprite.height = texture.height + offset;
			sprite.width = texture.width + offset;
		}
		if (sprite) {
			sprite.spriteName = avatarIcon;
			sprite.depth = texture.depth + depthOffset;
			sprite.pivot = texture.pivot;
			// Shifts by offset times (pivotOffset - 0.5): a centre pivot stays at 0,0, and a
			// bottom-left pivot with offset 65 moves to -32.5,-32.5, which keeps the enlarged
			// sprite centred over the texture.
			sprite.transform.localPosition = new Vector3 (offset * (sprite.pivotOffset.x - 0.5f), offset * (sprite.pivotOffset.y - 0.5f), 0);
		}
	}

	/// <summary>
	/// Gets the name of the kingdom name background. 
	/// </summary>
	/// <returns>The kingdom name background.</returns>
	/// <param name="lordTitleId">Lord title identifier.</param>
	public string GetKingdomNameBackground(int lordTitleId)
	{
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get (lordTitleId);
		if (info != null) {
			return info.NameBoardIcon;
		}
		// Fallback sprite name when the title has no config row.
		return "rectangle";
	}

	private void Decode(Hashtable data)
	{
		if (data == null)
			return;

		if (data.ContainsKey ("lord_titles")) {
			Hashtable ht = data["lord_titles"] as Hashtable;
			if(ht != null)
			{
				// Clearing first means titles missing from the reply become locked again.
				_activatedAvatorDict.Clear();
				foreach(object o in ht.Keys)
				{
					int id = 0;
					// Keys that do not parse stay 0 and are dropped by the id check below.
					int.TryParse(o.ToString(),out id);

					int awakeCount = 0;
					// The value is read back through the key's string form, and an unparsable
					// value stores 0.
					int.TryParse(ht[o.ToString()].ToString(),out awakeCount);
					if(id > 0)
					{
						_activatedAvatorDict.Add(id,awakeCount);
					}
				}
			}
		}

		// Fires for any non-null reply, even one without "lord_titles".
		if (OnLordTitleDataUpdate != null) {
			OnLordTitleDataUpdate ();
		}
	}
}
