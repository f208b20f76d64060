using System;
using System.IO;

namespace Example
{
	/// <summary>
	/// Usage: Example [--prefs FILE] [COMMANDS-FILE]. Reads commands one a line from the file or from
	/// standard input and prints what each shows.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string prefs = null, file = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--prefs" && i + 1 < args.Length) { prefs = args[++i]; }
				else { file = args[i]; }
			}
			var host = new Host(prefs);
			using (var input = file == null ? Console.In : new StreamReader(file))
			{
				string line;
				while (!host.isQuit && (line = input.ReadLine()) != null) { Console.Write(host.Run(line)); }
			}
			// The end of the input quits as the app would, which saves the settings.
			if (!host.isQuit) { Console.Write(host.Run("quit")); }
		}
	}
}
