using System;

namespace Evmeria.Framework.Configuration
{
	/// <summary>
	/// Reads the appSettings of the program's config file. An absent key gives the default.
	/// </summary>
	public class ConfigurationManager
	{
		public static string AppSettings(string key, string defaultValue)
		{
			string value = System.Configuration.ConfigurationManager.AppSettings[key];
			return value == null ? defaultValue : value;
		}

		public static int AppSettingsAsInt32(string key, int defaultValue)
		{
			return Convert.ToInt32(AppSettings(key, defaultValue.ToString()));
		}
	}
}
