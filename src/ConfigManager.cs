/*
 * Each table reads its whole JSON file from Resources/Config in its constructor, using
 * System.Text.Json to make a list of rows. The typed tables add lookups over that list: by
 * internalId, by sort group, by item type or id, and by config key. ConfigManager holds one of
 * each, so creating it loads every file; a missing file makes Resources.Load return null, and
 * reading its text throws there.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

// The game's static data, read from the JSON tables in Resources/Config.
public class ConfigManager
{
	public static ConfigManager inst;

	public LordTitleMainTable DB_LordTitleMain = new LordTitleMainTable();
	public ConfigTable<LordTitleSortInfo> DB_LordTitleSort = new ConfigTable<LordTitleSortInfo>("lord_title_sort");
	public PropertyTable DB_Properties = new PropertyTable();
	public ItemTable DB_Items = new ItemTable();
	public GameConfigTable DB_GameConfig = new GameConfigTable();
	public LegendSkillTable DB_LegendSkill = new LegendSkillTable();
}

public class ConfigRow
{
	public int internalId;
}

public class ConfigTable<T> where T : ConfigRow
{
	/// <summary>
	/// IncludeFields is needed because the rows use public fields, which System.Text.Json skips by
	/// default. The enum converter reads ItemType from its name, such as lord_title.
	/// </summary>
	private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

	protected List<T> _rows;

	public ConfigTable(string tableName)
	{
		_rows = JsonSerializer.Deserialize<List<T>>(Resources.Load<TextAsset>("Config/" + tableName).text, _options);
	}

	public T Get(int internalId)
	{
		// Linear search: the first row with the id wins, and the result is null when none matches.
		return _rows.Find(row => row.internalId == internalId);
	}

	public List<T> GetInfoList()
	{
		// A copy, so callers can sort or filter it without changing the table.
		return new List<T>(_rows);
	}
}

public class LordTitleMainTable : ConfigTable<LordTitleMainInfo>
{
	public LordTitleMainTable() : base("lord_title_main") {}

	public List<LordTitleMainInfo> GetInfoListBySortId(int sortId)
	{
		// The titles of one sort group, in file order; an empty list when none match.
		return _rows.FindAll(row => row.sortId == sortId);
	}
}

public class LordTitleMainInfo : ConfigRow
{
	public string id;
	public int sortId;
	public int priority;
	public string link;
	public string name;
	public string description;
	public string AvatarIcon;
	public string NameBoardIcon;
	public LordTitleBenefits benefits;

	public string LocName { get { return Utils.XLAT(name); } }
	public string LocDescription { get { return Utils.XLAT(description); } }
}

public class LordTitleBenefits
{
	public Dictionary<string, float> benefits;
}

public class LordTitleSortInfo : ConfigRow
{
	public int sortPriority;
	public string name;

	public string LocName { get { return Utils.XLAT(name); } }
}

public class PropertyTable : ConfigTable<PropertyDefinition>
{
	public PropertyTable() : base("properties") {}

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public PropertyDefinition this[int id] { get { return Get(id); } }
}

public class PropertyDefinition : ConfigRow
{
	public string name;
	public bool percent;

	public string Name { get { return Utils.XLAT(name); } }

	// "+5%" for a percent property (0.05), "+100" for a flat one.
	public string ConvertToDisplayString(float value)
	{
		// Up to two decimals: 0.125 gives +12.5% on a percent property, and 3 gives +3 on a flat
		// one.
		return percent ? "+" + (value * 100f).ToString("0.##") + "%" : "+" + value.ToString("0.##");
	}
}

public static class ItemBag
{
	public enum ItemType
	{
		consumable,
		lord_title
	}
}

public class ItemTable : ConfigTable<ItemStaticInfo>
{
	public ItemTable() : base("items") {}

	public List<ItemStaticInfo> GetItemListByType(ItemBag.ItemType type)
	{
		return _rows.FindAll(row => row.type == type);
	}

	public ItemStaticInfo GetItem(string id)
	{
		return _rows.Find(row => row.id == id);
	}
}

public class ItemStaticInfo : ConfigRow
{
	public string id;
	public string name;
	public ItemBag.ItemType type;
	public string Param1;

	public string LocName { get { return Utils.XLAT(name); } }
}

public class GameConfigTable : ConfigTable<GameConfigInfo>
{
	public GameConfigTable() : base("game_config") {}

	public GameConfigInfo GetData(string key)
	{
		// Null for a missing key; ChatAndMailConstraint turns that into a limit of 0 or a switch
		// that is off.
		return _rows.Find(row => row.key == key);
	}
}

public class GameConfigInfo : ConfigRow
{
	public string key;
	public int ValueInt;
}

public class LegendSkillTable : ConfigTable<LegendSkillInfo>
{
	public LegendSkillTable() : base("legend_skill") {}

	public LegendSkillInfo GetSkillInfo(int id)
	{
		return Get(id);
	}
}

public class LegendSkillInfo : ConfigRow
{
	public string name;
	public int Level;
	public string Image;
	public int property;
	public float value;

	public string Loc_Name { get { return Utils.XLAT(name); } }
}
