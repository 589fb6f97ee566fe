// Stand-in for the I2 Localization plugin (I2.Loc): terms read from Resources/Localization.csv
// (term,English); an unknown term comes back as the term. Honours LogLangSourceTerms.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		static Dictionary<string, string> _terms;

		static Dictionary<string, string> Terms
		{
			get
			{
				if (_terms == null)
				{
					_terms = new Dictionary<string, string>();
					string[] lines = Resources.Load<TextAsset>("Localization").text.Split('\n');
					for (int i = 1; i < lines.Length; ++i)
					{
						int comma = lines[i].IndexOf(',');
						if (comma < 0) continue;
						string text = lines[i].Substring(comma + 1).TrimEnd('\r');
						if (text.StartsWith("\"")) text = text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
						_terms[lines[i].Substring(0, comma)] = text;
					}
				}
				return _terms;
			}
		}

		/// <summary>
		/// fixForRTL is ignored here, while I2 Localization uses it to fix right-to-left text.
		/// </summary>
		public static string Get(string term, bool fixForRTL = false)
		{
			if (LogLangSourceTerms.logKeys && !LogLangSourceTerms.keys.Contains(term))
				LogLangSourceTerms.keys.Add(term);
			string text;
			if (!Terms.TryGetValue(term, out text)) return term;
			return LogLangSourceTerms.highlightLocalized ? "[00ff00]" + text + "[-]" : text;
		}

		public static string GetWithMultyContents(string term, bool fixForRTL, params string[] contents)
		{
			string text = Get(term, fixForRTL);
			for (int i = 0; i < contents.Length; ++i) text = text.Replace("{" + i + "}", contents[i]);
			return text;
		}

		public static string GetWithPara(string term, Dictionary<string, string> para, bool fixForRTL = false)
		{
			string text = Get(term, fixForRTL);
			foreach (var kv in para) text = text.Replace("{" + kv.Key + "}", kv.Value);
			return text;
		}
	}
}
