/*
 * Finds Global Assembly Cache entries whose name starts with a given prefix and whose version is
 * below a limit, then runs gacutil.exe to remove each one. GetGacutilUninstallArgs walks the cache
 * enumeration and builds one "/u" argument string per match. Uninstall checks the tool path, logs
 * its inputs at Debug level and starts one gacutil process per argument string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.GAC;
using Evmeria.Framework.Diagnostics;

namespace Evmeria.Framework.GAC
{
	public class GACManager
	{
		public static List<string> GetGacutilUninstallArgs(string assemblyNameStartsWith, Version beforeVersion)
		{
			IAssemblyEnum assemblyEnum = AssemblyCache.CreateGACEnum();

			IAssemblyName name;
			List<string> args = new List<string>();
			// The walk continues while GetNextAssembly returns 0.
			while (AssemblyCache.GetNextAssembly(assemblyEnum, out name) == 0)
			{
				if (AssemblyCache.GetName(name).StartsWith(assemblyNameStartsWith) && AssemblyCache.GetVersion(name) < beforeVersion)
				{
					args.Add(GetUninstallArgs(GetAssemblyName(name)));
				}
			}

			return args;
		}

		public static void Uninstall(string gacutilPath, string assemblyNameStartsWith, Version beforeVersion)
		{
			// Entry and exit are logged at Debug. Exit is logged in finally, so it is recorded
			// even when the tool is missing.
			Logging.LogEnterMethod(null, "GACManager.Uninstall");

			try
			{
				if (!File.Exists(gacutilPath)) throw new FileNotFoundException("gacutil.exe not found");
				Logging.LogVariable(null, "gacutilPath", gacutilPath);
				Logging.LogVariable(null, "assemblyNameStartsWith", assemblyNameStartsWith);
				Logging.LogVariable(null, "beforeVersion", beforeVersion.ToString());
				foreach (string args in GetGacutilUninstallArgs(assemblyNameStartsWith, beforeVersion))
				{
					Logging.LogVariable(null, "args", args);
					// Process.Start does not wait, so the uninstalls run concurrently and may
					// still be running when this returns. Exit codes are not checked; disposing
					// releases the handle without waiting.
					using (Process.Start(gacutilPath, args))
					{
					}
				}
			}
			finally
			{
				Logging.LogExitMethod(null, "GACManager.Uninstall");
			}
		}
		#region New

		/// <summary>
		/// Rebuilds the name, version, culture and public key token so that FullName identifies a
		/// single cache entry.
		/// </summary>
		private static AssemblyName GetAssemblyName(IAssemblyName nameRef)
		{
			AssemblyName name = new AssemblyName();
			name.Name = AssemblyCache.GetName(nameRef);
			name.Version = AssemblyCache.GetVersion(nameRef);
			name.CultureInfo = AssemblyCache.GetCulture(nameRef);
			name.SetPublicKeyToken(AssemblyCache.GetPublicKeyToken(nameRef));
			return name;
		}

		#endregion

		#region Copied from GACUtil.csproj

		/// <summary>
		/// Returns command line arguments for gacutil.exe to uninstall this assembly
		/// </summary>
		/// <returns></returns>
		private static string GetUninstallArgs(AssemblyName name)
		{
			// The full display name is quoted because it contains spaces and commas, so gacutil
			// receives it as a single argument.
			return string.Format("/u \"{0}\"", name.FullName);
		}
		#endregion
	}
}
