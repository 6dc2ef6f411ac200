using UnityEngine;
using System.Collections.Generic;

namespace Lanroro
{
	/// <summary>
	/// The code's English texts in the player's language, from config localization_1.0: language name to
	/// a map of English text to its translation. No entry: the text itself.
	/// </summary>
	public class LocalizationManager
	{
		static Dictionary<string, object> table;

		public static string Localize(string text)
		{
			if(table == null)
			{
				table = ConfigManager.Instance.ReadConfig(new ConfigDesc {
					name = "localization_1.0",
					readFormPersist = true,
					readFromRemote = true,
					readFromStreaming = true
				}) as Dictionary<string, object>;
				if(table == null)
				{
					Debug.LogError("Can not parse localization config!");
					table = new Dictionary<string, object>();
				}
			}

			var language = table.ValueOrDefault(Application.systemLanguage.ToString(), null) as Dictionary<string, object>;
			if(language == null) return text;
			return (string)language.ValueOrDefault(text, text);
		}
	}

	public static class LocalizeExtentsion
	{
		public static string LOCALIZE(this object obj, string text)
		{
			return LocalizationManager.Localize(text);
		}
	}
}
