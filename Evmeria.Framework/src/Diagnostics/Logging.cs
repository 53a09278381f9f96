/*
 * Static front end for logging. It holds the shared list of writers and offers initialisers that
 * fill that list for different kinds of host. Each message is passed to every writer whose level
 * admits it. Most initialisers clear the list first, while InitialiseSecondaryLogging only
 * appends, so it must run after them. Each LogX(sender, msg) supplies a default level to an
 * overload that loops over the writers and calls the matching writer method where
 * writer.LoggingLevel >= level.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Evmeria.Framework.Configuration;

namespace Evmeria.Framework.Diagnostics
{
	public class Logging
	{
		#region Level enum
		/// <summary>
		/// Higher numbers are more verbose. Example: a writer at Warning (2) receives Error (1) and
		/// Warning (2) messages but not Information (3) or Debug (4).
		/// </summary>
		public enum Level
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Information = 3,
			Debug = 4,
		}
		#endregion

		#region LoggingMsgType enum
		/// <summary>
		/// SqlServerLogWriter sends these values as the stored message type ID, so member order
		/// fixes the numbers: Exception is 0 and Variable is 8.
		/// </summary>
		public enum LoggingMsgType
		{
			Exception,
			FailureAudit,
			Information,
			SuccessAudit,
			Warning,
			Debug,
			EnterMethod,
			ExitMethod,
			Variable
		}
		#endregion

		/// <summary>
		/// Shared by all callers and created on first use by LogWriterList.
		/// </summary>
		private static List<LogWriter> _writers = null;

		public static List<LogWriter> LogWriterList
		{
			get
			{
				if (_writers == null) _writers = new List<LogWriter>();
				return _writers;
			}
		}
		
		/// <summary>
		/// Returns None when there are no writers. A caller can compare a level against this to
		/// learn whether any writer would accept a message at that level.
		/// </summary>
		public static Level HighestLoggingLevel
		{
			get
			{
				Level highest = Level.None;
				foreach (LogWriter writer in LogWriterList)
				{
					if (writer.LoggingLevel > highest)
						highest = writer.LoggingLevel;
				}
				return highest;
			}
		}
	
		#region Methods

		public static void InitialiseForExe()
		{
			// Example: a command line starting "C:\Tools\sync.exe" gives the name "sync" and the
			// folder "C:\Tools". That leads to "C:\Tools\sync.csl" or "C:\Tools\sync.log", unless
			// configuration overrides the folder.
			string file = Environment.GetCommandLineArgs()[0];
			string name = Path.GetFileNameWithoutExtension(file);
			string folder = Path.GetDirectoryName(Path.GetFullPath(file));

			Initialise(name, string.Empty, folder);
		}

		public static void InitialiseForService(string name)
		{
			LogWriterList.Clear();
			
			// Reads the level from the logging.Level app setting and falls back to Error (1) when
			// the setting is absent.
			Level lvl = IntToLoggingLevel(ConfigurationManager.AppSettingsAsInt32("logging.Level", (int)Level.Error));
			
			// The service name becomes the event log source for every entry.
			LogWriterList.Add(new EventLogWriter(name, lvl));
		}

		[Obsolete("Replace with InitialiseForWebService(String name)")]
		public static void InitialiseForWebService()
		{
			string name = "Evmeria web-services";
			// Uses a fixed name and the App_Data folder under the application base.
			string folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "App_Data\\";
				
			Initialise(name, string.Empty, folder);
		}

		public static void InitialiseForWebService(string name)
		{
			string folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "App_Data\\";
				
			// Always chooses a text file, whether or not CodeSite is enabled. The name serves as
			// both the log file name and the default category.
			InitialiseWithTextFile(name, name, folder);
			
			// Logged at Debug, so it appears only when a writer is at level 4.
			LogVariable(null, "Base directory", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
		}

		public static void InitialiseForCLRStoredProc(string name)
		{
			LogWriterList.Clear();
			// This constructor checks that the log tables exist and reads the level from
			// log_config, so it throws here if the tables are missing.
			LogWriterList.Add(new SqlServerLogWriter());
		}

		public static void InitialiseForSqlServer(string name, string connectionString)
		{
			LogWriterList.Clear();
			LogWriterList.Add(new SqlServerLogWriter(connectionString));
		}
		/// <summary>
		/// Chooses CodeSite when the library reports itself enabled, and a text file otherwise.
		/// </summary>
		private static void Initialise(string appName, string defaultCategory, string defaultLogFolder)
		{
			if (CodeSiteLogWriter.DispatcherEnabled)
				InitialiseWithCodeSite(appName, defaultCategory, defaultLogFolder);
			else
				InitialiseWithTextFile(appName, defaultCategory, defaultLogFolder);
		}

		public static void InitialiseSecondaryLogging(string appName, string defaultLogFolder)
		{
			// The ini file is read from the Windows folder given by the windir environment
			// variable.
			string iniFilePath = string.Format(@"{0}\{1}", Environment.GetEnvironmentVariable(@"windir"), @"ion.ini");
			Level lvl;
			try
			{
				IniFile iniFile = new IniFile(iniFilePath);
				// A missing key yields "0", which maps to None.
				lvl = IntToLoggingLevel(Convert.ToInt32(iniFile.IniReadValue("Logging", "secondaryLoggingLevel", "0")));
			}
			catch (FileNotFoundException)
			{
				// Only a missing file is handled here. Other failures, such as a non-numeric
				// value, propagate to the caller.
				lvl = Level.None;
			}
			// Appended without clearing, so the secondary writer runs alongside whatever the
			// earlier initialiser added.
			LogWriterList.Add(new TextFileLogWriter(string.Format("{0}\\{1}.log", defaultLogFolder, appName), lvl));
		}

		private static void InitialiseWithCodeSite(string appName, string defaultCategory, string defaultLogFolder)
		{
			LogWriterList.Clear();
			
			// The logging.Level, logging.Category and logging.Folder settings override the level
			// and the given defaults.
			Level lvl = IntToLoggingLevel(ConfigurationManager.AppSettingsAsInt32("logging.Level", (int) Level.Error));
			string category = ConfigurationManager.AppSettings("logging.Category", defaultCategory);
			string folder = ConfigurationManager.AppSettings("logging.Folder", defaultLogFolder);

			LogWriterList.Add(new CodeSiteLogWriter(category, string.Format("{0}\\{1}.csl", folder, appName), lvl));
		}

		private static void InitialiseWithTextFile(string appName, string defaultCategory, string defaultLogFolder)
		{
			LogWriterList.Clear();

			Level lvl = IntToLoggingLevel(ConfigurationManager.AppSettingsAsInt32("logging.Level", (int) Level.Error));
			string category = ConfigurationManager.AppSettings("logging.Category", defaultCategory);
			string folder = ConfigurationManager.AppSettings("logging.Folder", defaultLogFolder);

			LogWriterList.Add(new TextFileLogWriter(string.Format("{0}\\{1}.log", folder, appName), lvl)); 
		}

		/// <summary>
		/// Values 0 to 4 map directly. Any other number, such as 7 or -1, falls back to Error.
		/// </summary>
		private static Level IntToLoggingLevel(int level)
		{
			switch (level)
			{
				case 0:
					return Level.None;
				case 1:
					return Level.Error;
				case 2:
					return Level.Warning;
				case 3:
					return Level.Information;
				case 4:
					return Level.Debug;
				default: 
					return Level.Error;
			}
		}

		public static void LogException(object sender, Exception ex)
		{
			LogException(sender, ex, Level.Error);
		}

		/// <summary>
		/// Every writer whose level admits lvl receives the exception. On Error it also receives a
		/// bracketed system-status report.
		/// </summary>
		public static void LogException(object sender, Exception ex, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl)
				{
					writer.LogException(sender, ex);
					// Only Error-level exceptions add the status bracket. The one-argument
					// overload uses Error, so by default every exception includes it.
					if (lvl == Level.Error)
					{
						writer.LogEnterMethod(sender, @"System status");
						writer.LogSystemStatus(sender);
						writer.LogExitMethod(sender, @"System status");
					}
				}
			}
		}

		public static void LogFailureAudit(object sender, string msg)
		{
			// Failure audits default to Error, so they reach every writer above None.
			LogFailureAudit(sender, msg, Level.Error);
		}
		public static void LogFailureAudit(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogFailureAudit(sender, msg);
			}
		}
		
		public static void LogInformation(object sender, string msg)
		{
			LogInformation(sender, msg, Level.Information);
		}
		public static void LogInformation(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogInformation(sender, msg);
			}
		}
		
		public static void LogSuccessAudit(object sender, string msg)
		{
			LogSuccessAudit(sender, msg, Level.Information);
		}
		public static void LogSuccessAudit(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogSuccessAudit(sender, msg);
			}
		}
		
		public static void LogWarning(object sender, string msg)
		{
			LogWarning(sender, msg, Level.Warning);
		}
		public static void LogWarning(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogWarning(sender, msg);
			}
		}

		public static void LogDebug(object sender, string msg)
		{
			LogDebug(sender, msg, Level.Debug);
		}
		public static void LogDebug(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogDebug(sender, msg);
			}
		}

		public static void LogEnterMethod(object sender, string msg)
		{
			LogEnterMethod(sender, msg, Level.Debug);
		}
		public static void LogEnterMethod(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogEnterMethod(sender, msg);
			}
		}
		public static void LogExitMethod(object sender, string msg)
		{
			LogExitMethod(sender, msg, Level.Debug);
		}
		public static void LogExitMethod(object sender, string msg, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogExitMethod(sender, msg);
			}
		}

		public static void LogVariable(object sender, string variable, object value)
		{
			LogVariable(sender, variable, value, Level.Debug);
		}
		public static void LogVariable(object sender, string variable, object value, Level lvl)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= lvl) writer.LogVariable(sender, variable, value);
			}
		}

		/// <summary>
		/// Stream dumps have no level overload and reach only writers at Debug.
		/// </summary>
		public static void LogStreamAsHex(object sender, string msg, Stream strm)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= Level.Debug) writer.LogStreamAsHex(sender, msg, strm);
			}
		}
		
		public static void LogStreamAsText(object sender, string msg, Stream strm)
		{
			foreach (LogWriter writer in LogWriterList)
			{
				if (writer.LoggingLevel >= Level.Debug) writer.LogStreamAsText(sender, msg, strm);
			}
		}
					
		#endregion
	}
}
