/*
 * Masks listed words in text case-insensitively, matching each as literal text; the list is loaded
 * once, on the first call.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public static class IllegalWordsUtils
{
	private static string[] _words;

	// Each listed word (Resources/illegal_words.txt) masked with '*'.
	public static string Filter(string text)
	{
		if (_words == null)
			_words = Resources.Load<TextAsset>("illegal_words").text.Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (string word in _words)
			text = Regex.Replace(text, Regex.Escape(word), new string('*', word.Length), RegexOptions.IgnoreCase);
		return text;
	}
}
