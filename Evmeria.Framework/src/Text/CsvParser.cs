using System.Collections.Generic;
using System.Text;

namespace Evmeria.Framework.Text
{
	public class CsvParser
	{
		/// <summary>
		/// The fields of one CSV line. Quoted fields come back without their quotes, and a doubled
		/// quote inside them stays doubled, so that the fields quoted again give back the line.
		/// </summary>
		public static string[] Split(string line)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quoted)
				{
					if (c != '"')
						field.Append(c);
					else if (i + 1 < line.Length && line[i + 1] == '"')
						field.Append(c).Append(line[++i]);
					else
						quoted = false;
				}
				else if (c == '"')
					quoted = true;
				else if (c == ',')
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else
					field.Append(c);
			}
			fields.Add(field.ToString());
			return fields.ToArray();
		}
	}
}
