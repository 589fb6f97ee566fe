/*
 * Holds shared static switches and a key list that other code reads or fills.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public static class LogLangSourceTerms 
{
	public static bool logKeys = false;
	public static bool highlightLocalized = false;
	public static List<string> keys = new List<string>();
}
