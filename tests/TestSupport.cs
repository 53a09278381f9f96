using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

// Logging's writer list and the environment are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PririVio.Tests
{
	static class TestSupport
	{
		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "pririvio-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Runs a static method in an application domain of its own whose config file holds the
		/// given appSettings (key, value, key, value...), since Mono reads the config file once.
		/// The method finds "folder" through AppDomain.GetData.
		/// </summary>
		public static void RunWithAppSettings(CrossAppDomainDelegate action, string folder, params string[] keyValues)
		{
			XElement settings = new XElement("appSettings");
			for (int i = 0; i < keyValues.Length; i += 2)
				settings.Add(new XElement("add", new XAttribute("key", keyValues[i]), new XAttribute("value", keyValues[i + 1])));
			string config = Path.Combine(folder, "app.config");
			new XDocument(new XElement("configuration", settings)).Save(config);

			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
			AppDomain domain = AppDomain.CreateDomain("appSettings", null, setup);
			try
			{
				domain.SetData("folder", folder);
				domain.DoCallBack(action);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
