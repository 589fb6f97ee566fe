/*
 * Small shared helpers: translation, string cutting, building hashtables, time text, delayed calls
 * and opening views.
 */
using System;
using System.Collections;
using I2.Loc;
using UI;
using UnityEngine;

public static class Utils
{
	public static string XLAT(string term)
	{
		return ScriptLocalization.Get(term);
	}

	public static string GetLimitStr(string str, int maxLength)
	{
		return str.Length > maxLength ? str.Substring(0, maxLength) : str;
	}

	public static Hashtable Hash(params object[] keysAndValues)
	{
		Hashtable ht = new Hashtable();
		// Arguments are read as key and value pairs: an odd trailing key is dropped and a repeated
		// key keeps its last value, so Hash("a", 1, "b") gives just a=1.
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			ht[keysAndValues[i]] = keysAndValues[i + 1];
		return ht;
	}

	// "hh:mm:ss"; the flags choose formats of the game's other screens.
	public static string FormatTime(int seconds, bool showDays, bool shortFormat)
	{
		// 3725 seconds gives "01:02:05"; hours do not wrap at 24, so 90000 gives "25:00:00".
		return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
	}

	public static string GetSkillValueDesc(LegendSkillInfo info)
	{
		PropertyDefinition property = ConfigManager.inst.DB_Properties[info.property];
		return property == null ? string.Empty : property.Name + " " + property.ConvertToDisplayString(info.value);
	}

	public static void ShowIAPStore()
	{
		UIManager.inst.OpenDlg("IAP/IAPStoreDlg");
	}

	public static void ExecuteInSecs(float seconds, Action action)
	{
		// Runs on GameEngine.Instance, so StartGame must have run first; the delay stops for good
		// if that GameObject is deactivated or destroyed, and WaitForSeconds counts scaled time.
		GameEngine.Instance.StartCoroutine(ExecuteLater(seconds, action));
	}

	private static IEnumerator ExecuteLater(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static GameObject DuplicateGOB(GameObject go, Transform parent)
	{
		return UnityEngine.Object.Instantiate(go, parent);
	}
}
