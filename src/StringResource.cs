using System.Collections.Generic;

namespace Metrogue
{
	/// <summary>
	/// Looks up the texts of the string table by key in "JP" or "US".
	/// </summary>
	public static class StringResource
	{
		public static string currentLanguage = "JP";
		public static bool isJapanese => currentLanguage == "JP";
		public static bool isEnglish => currentLanguage == "US";

		private static Dictionary<string, Entity_StringList.Param> table = new Dictionary<string, Entity_StringList.Param>();

		public static void Initialize(Entity_StringList list)
		{
			table = new Dictionary<string, Entity_StringList.Param>();
			foreach (var param in list.param) {
				table[param.key] = param;
			}
		}

		public static string GetString(string key)
		{
			return GetString(currentLanguage, key);
		}

		// A key missing from the table answers the key itself.
		public static string GetString(string language, string key)
		{
			if (!table.TryGetValue(key, out var param)) return key;
			return language == "US" ? param.US : param.JP;
		}
	}
}
