// Stand-in for the fusion GAC API, which is Windows-only. It enumerates the real Mono GAC
// (lib/mono/gac/NAME/VERSION_CULTURE_TOKEN/ beside the running runtime) with the members that
// Evmeria.Framework's GACManager calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.GAC
{
	public interface IAssemblyEnum
	{
	}

	public interface IAssemblyName
	{
	}

	public class AssemblyCache
	{
		private class GacEnum : IAssemblyEnum
		{
			public IEnumerator<string> Folders;
		}

		private class GacName : IAssemblyName
		{
			public string Name;
			public string[] Parts;
		}

		public static IAssemblyEnum CreateGACEnum()
		{
			string gac = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "..", "gac");
			IEnumerable<string> folders = Directory.Exists(gac) ? Directory.GetDirectories(gac).SelectMany(Directory.GetDirectories) : new string[0];
			return new GacEnum { Folders = folders.GetEnumerator() };
		}

		/// <summary>
		/// Returns 0 while there is another assembly, and 1 at the end.
		/// </summary>
		public static int GetNextAssembly(IAssemblyEnum assemblyEnum, out IAssemblyName name)
		{
			IEnumerator<string> folders = ((GacEnum) assemblyEnum).Folders;
			name = null;
			if (!folders.MoveNext()) return 1;
			name = new GacName
			{
				Name = Path.GetFileName(Path.GetDirectoryName(folders.Current)),
				Parts = Path.GetFileName(folders.Current).Split('_')
			};
			return 0;
		}

		public static string GetName(IAssemblyName name)
		{
			return ((GacName) name).Name;
		}

		public static Version GetVersion(IAssemblyName name)
		{
			return new Version(((GacName) name).Parts[0]);
		}

		public static CultureInfo GetCulture(IAssemblyName name)
		{
			return new CultureInfo(((GacName) name).Parts[1]);
		}

		public static byte[] GetPublicKeyToken(IAssemblyName name)
		{
			string token = ((GacName) name).Parts[2];
			byte[] bytes = new byte[token.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(token.Substring(i * 2, 2), 16);
			return bytes;
		}
	}
}
