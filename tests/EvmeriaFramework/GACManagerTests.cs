/*
 * Checks that the GAC uninstall helper removes only the versions of a named assembly that are
 * below a given version. The test builds two empty strong-named assemblies, installs both with
 * gacutil, checks the uninstall arguments the helper builds, then runs the uninstall and inspects
 * the GAC folders on disk. Once both installs have run, the finally removes every version by name
 * so the next run starts with an empty GAC entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Threading;
using Evmeria.Framework.GAC;
using Xunit;

namespace PririVio.Tests.EvmeriaFramework
{
	public class GACManagerTests
	{
		private const string cProbe = "EvmeriaGacProbe";

		[Fact]
		public void Uninstall_RemovesOnlyOlderVersionsOfTheNamedAssemblyFromTheGac()
		{
			// One freshly generated 1024-bit RSA key signs both versions, so they share a public
			// key token and differ only in version.
			StrongNameKeyPair key = new StrongNameKeyPair(new RSACryptoServiceProvider(1024).ExportCspBlob(true));
			AssemblyName older = Install("1.0.0.0", key);
			AssemblyName newer = Install("2.0.0.0", key);
			string gacFolder = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "..", "gac", cProbe);
			try
			{
				Assert.Equal(new[] { "/u \"" + older.FullName + "\"" }, GACManager.GetGacutilUninstallArgs(cProbe, new Version(2, 0)));
				Assert.Throws<FileNotFoundException>(() => GACManager.Uninstall("/no/gacutil", cProbe, new Version(2, 0)));

				GACManager.Uninstall("/usr/bin/gacutil", cProbe, new Version(2, 0));
				string olderFolder = Path.Combine(gacFolder, "1.0.0.0__" + Token(older));
				for (int i = 0; i < 100 && Directory.Exists(olderFolder); i++)
					Thread.Sleep(200);
				Assert.False(Directory.Exists(olderFolder));
				Assert.True(Directory.Exists(Path.Combine(gacFolder, "2.0.0.0__" + Token(newer))));
			}
			finally
			{
				Gacutil("-u " + cProbe);
			}
		}

		private static AssemblyName Install(string version, StrongNameKeyPair key)
		{
			string folder = TestSupport.NewFolder();
			AssemblyName name = new AssemblyName(cProbe) { Version = new Version(version), KeyPair = key };
			AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
			builder.DefineDynamicModule(cProbe, cProbe + ".dll");
			builder.Save(cProbe + ".dll");
			Gacutil("-i " + Path.Combine(folder, cProbe + ".dll"));
			return AssemblyName.GetAssemblyName(Path.Combine(folder, cProbe + ".dll"));
		}

		private static string Token(AssemblyName name)
		{
			return BitConverter.ToString(name.GetPublicKeyToken()).Replace("-", "").ToLower();
		}

		private static void Gacutil(string args)
		{
			// Output is read to the end before WaitForExit so a full output pipe cannot block the
			// child process.
			using (Process process = Process.Start(new ProcessStartInfo("gacutil", args) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
			}
		}
	}
}
