/*
 * Loads StringList.tsv and checks that every row has a unique key, non-blank JP and US text, and
 * the same placeholder numbers in both, numbered from 0 with no gaps. The file also defines the
 * "StringResource" collection that the game tests join so they never run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Metrogue;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
	// StringResource is global state that the game tests set, so those run alone.
	[CollectionDefinition("StringResource", DisableParallelization = true)]
	public class StringResourceCollection
	{
	}

	public class StringTests
	{
		static Entity_StringList LoadTable()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", "StringList.tsv");
			// Walks up from the build directory until src/Resources/StringList.tsv exists; if none
			// is found, the last path tried is read and File.ReadAllText throws.
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(path) && dir != null; dir = dir.Parent) {
				path = Path.Combine(dir.FullName, "src", "Resources", "StringList.tsv");
			}
			return Entity_StringList.FromTsv(File.ReadAllText(path));
		}

		// The placeholder numbers of a text, or null when it has a brace outside {n}.
		static int[] Placeholders(string text)
		{
			var matches = Regex.Matches(text, @"\{(\d+)\}");
			// Every brace must belong to a {n} match: "{0} of {1}" has 4 braces and 2 matches, but
			// "{{0}}" has 4 braces and 1 match and gives null.
			if (text.Count(c => c == '{' || c == '}') != matches.Count * 2) return null;
			// Reused numbers count once and are sorted, so "{1} {0} {1}" gives [0, 1].
			return matches.Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(n => n).ToArray();
		}

		[Fact]
		public void TableHasBothLanguagesWithMatchingPlaceholders()
		{
			var rows = LoadTable().param;
			Assert.NotEmpty(rows);
			Assert.Equal(rows.Count, rows.Select(r => r.key).Distinct().Count());
			foreach (var row in rows) {
				Assert.False(string.IsNullOrWhiteSpace(row.JP), row.key);
				Assert.False(string.IsNullOrWhiteSpace(row.US), row.key);
				int[] jp = Placeholders(row.JP);
				// Comparing with the range 0..n-1 rejects gaps such as [0, 2], and a null result
				// fails here.
				Assert.True(jp != null && jp.SequenceEqual(Enumerable.Range(0, jp.Length)), row.key);
				// The US text must give the same array, so an extra brace there gives null and
				// fails.
				Assert.Equal(jp, Placeholders(row.US));
			}
		}
	}
}
