using System.Collections.Generic;
using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// The string table asset: one row per key with its Japanese and English texts.
	/// </summary>
	public class Entity_StringList : ScriptableObject
	{
		public List<Param> param = new List<Param>();

		[System.Serializable]
		public class Param
		{
			public string key;
			public string JP;
			public string US;
		}

		/// <summary>
		/// Builds the table from tab-separated text: a header line "key JP US", then one row per key.
		/// </summary>
		public static Entity_StringList FromTsv(string text)
		{
			var list = CreateInstance<Entity_StringList>();
			string[] lines = text.Replace("\r", "").Split('\n');
			for (int i = 1; i < lines.Length; i++) {
				string[] cells = lines[i].Split('\t');
				if (cells.Length < 3) continue;
				list.param.Add(new Param { key = cells[0], JP = cells[1], US = cells[2] });
			}
			return list;
		}
	}
}
