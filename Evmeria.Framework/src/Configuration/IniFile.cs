using System;
using System.IO;

namespace Evmeria.Framework.Configuration
{
	/// <summary>
	/// Reads values from an INI file. The file is read when the object is made, so a missing file
	/// throws FileNotFoundException there.
	/// </summary>
	public class IniFile
	{
		private string[] mLines;

		public IniFile(string path)
		{
			if (!File.Exists(path)) throw new FileNotFoundException("INI file not found", path);
			mLines = File.ReadAllLines(path);
		}

		/// <summary>
		/// Section and key names ignore case. A missing section or key gives defaultValue.
		/// </summary>
		public string IniReadValue(string section, string key, string defaultValue)
		{
			string current = null;
			foreach (string raw in mLines)
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
					current = line.Substring(1, line.Length - 2).Trim();
				else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
				{
					int eq = line.IndexOf('=');
					if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
						return line.Substring(eq + 1).Trim();
				}
			}
			return defaultValue;
		}
	}
}
