/*
 * Checks that the built tool contains the window named by its App.xaml. It finds the exe from the
 * test output folder and lists the keys of the exe's compiled WPF resources.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Xunit;

namespace PririVio.Tests.ManualSupportTool
{
	public class ManualSupportToolTests
	{
		[Fact]
		public void TheBuiltExe_HoldsTheWindowThatStartupUriNames()
		{
			// tests/bin/CONFIGURATION/net48/ beside PririVio.ManualSupportTool/bin/CONFIGURATION/net48/
			DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			string root = bin.Parent.Parent.Parent.Parent.FullName;
			// The last two folder names, configuration and framework, are reused so that the exe
			// matches the test build.
			string exe = Path.Combine(root, "PririVio.ManualSupportTool", "bin", bin.Parent.Name, bin.Name, "PririVio.ManualSupportTool.exe");
			string startupUri = XDocument.Load(Path.Combine(root, "PririVio.ManualSupportTool", "src", "App.xaml")).Root.Attribute("StartupUri").Value;

			ArrayList entries = new ArrayList();
			using (Stream stream = Assembly.LoadFile(exe).GetManifestResourceStream("PririVio.ManualSupportTool.g.resources"))
			using (ResourceReader reader = new ResourceReader(stream))
				foreach (DictionaryEntry entry in reader)
					entries.Add(entry.Key);
			// WPF stores compiled XAML under lower-case .baml keys, hence the changed extension
			// and case.
			Assert.Contains(Path.ChangeExtension(startupUri, ".baml").ToLowerInvariant(), entries.ToArray());
		}
	}
}
