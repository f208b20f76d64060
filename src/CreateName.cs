using System;

namespace Metrogue
{
	/// <summary>
	/// Random player names made of consonant-vowel syllables.
	/// </summary>
	public static class CreateName
	{
		static readonly Random random = new Random();
		static readonly string[] onsets = { "b", "c", "d", "f", "g", "h", "j", "k", "l", "m", "n", "p", "r", "s", "t", "v", "w", "z", "br", "ch", "dr", "gr", "kr", "sh", "st", "th", "tr" };
		static readonly string[] vowels = { "a", "e", "i", "o", "u", "a", "e", "o", "ai", "ea", "ia", "ou" };
		static readonly string[] codas = { "", "", "", "", "n", "r", "s", "l", "th" };

		/// <summary>
		/// A name of 3 to 12 letters with a capital first letter.
		/// </summary>
		public static string GetRandomName()
		{
			while (true) {
				string name = string.Empty;
				int syllables = random.Next(2, 5);
				for (int i = 0; i < syllables; ++i) {
					name += onsets[random.Next(onsets.Length)] + vowels[random.Next(vowels.Length)] + codas[random.Next(codas.Length)];
				}
				if (name.Length >= 3 && name.Length <= 12) {
					return char.ToUpper(name[0]) + name.Substring(1);
				}
			}
		}
	}
}
