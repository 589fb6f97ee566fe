/// <summary>
/// The lv1 name sits at index 0 and lv5 at index 4.
/// </summary>
public static class MapUtils
{
	// One prefab a city look; a stronghold tile level never goes past the last.
	public static readonly string[] CityPrefabNames = { "tiles_stronghold_lv1", "tiles_stronghold_lv2", "tiles_stronghold_lv3", "tiles_stronghold_lv4", "tiles_stronghold_lv5" };
}
