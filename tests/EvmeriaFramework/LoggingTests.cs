/*
 * Checks the static logging set-up methods and the level filter. Each Initialise call takes its
 * level from app settings, an ini file or a fixed value, and fills the shared LogWriterList. Tests
 * that add writers themselves clear that list first, because writers left by earlier tests would
 * also receive the messages. Log files are read back with their timestamps stripped, so each
 * expected line is an entry type followed by the message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evmeria.Framework.Diagnostics;
using Xunit;

namespace PririVio.Tests.EvmeriaFramework
{
	public class LoggingTests
	{
		private static string ExeName
		{
			// The first command-line argument is the program path, and the exe's log file is named
			// after it without the extension.
			get { return Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]); }
		}

		[Fact]
		public void InitialiseForExe_LogsToTextFileNamedAfterProgramAtLevelFromAppSettings()
		{
			string folder = TestSupport.NewFolder();
			// At level 3 the debug message is dropped and the other three are written.
			TestSupport.RunWithAppSettings(LogAtEachLevelFromExe, folder, "logging.Level", "3", "logging.Folder", folder);
			Assert.Equal(new[] { "FailureAudit,audit", "Warning,warned", "Information,informed" }, Lines(folder + "\\" + ExeName + ".log"));

			// A level out of range gives Error.
			folder = TestSupport.NewFolder();
			TestSupport.RunWithAppSettings(LogAtEachLevelFromExe, folder, "logging.Level", "7", "logging.Folder", folder);
			Assert.Equal(new[] { "FailureAudit,audit" }, Lines(folder + "\\" + ExeName + ".log"));
		}

		private static void LogAtEachLevelFromExe()
		{
			Logging.InitialiseForExe();
			Logging.LogFailureAudit(null, "audit");
			Logging.LogWarning(null, "warned");
			Logging.LogInformation(null, "informed");
			Logging.LogDebug(null, "debugged");
		}

		[Fact]
		public void InitialiseForService_WritesEventLogEntriesUnderTheName()
		{
			string folder = TestSupport.NewFolder();
			// Mono's local event log type writes entries as files under the given folder, which
			// the test then reads.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
			try
			{
				Logging.InitialiseForService("Evmeria.Tests");
				Assert.IsType<EventLogWriter>(Logging.LogWriterList.Single());
				Logging.LogFailureAudit(this, "login refused");
				// The service logger runs at Error, so this warning is not written.
				Logging.LogWarning(this, "not written at Error");

				string entries = string.Join("\n", Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
				Assert.Contains("Source: Evmeria.Tests", entries);
				Assert.Contains("EntryType: " + (int) EventLogEntryType.FailureAudit, entries);
				Assert.Contains("login refused", entries);
				Assert.DoesNotContain("not written", entries);
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
			}
		}

		[Fact]
		public void InitialiseForWebService_LogsUnderAppData()
		{
			TestSupport.RunWithAppSettings(LogFromWebService, TestSupport.NewFolder(), "logging.Level", "4");
			string log = AppDomain.CurrentDomain.BaseDirectory + "App_Data\\\\Evmeria.WebTests.log";
			Assert.Contains("Base directory = " + AppDomain.CurrentDomain.BaseDirectory, File.ReadAllText(log));
			// The log sits in the shared base directory rather than a fresh folder, so it is
			// deleted afterwards.
			File.Delete(log);
		}

		private static void LogFromWebService()
		{
			Logging.InitialiseForWebService("Evmeria.WebTests");
		}

		[Fact]
		public void InitialiseSecondaryLogging_AddsTextFileAtIniLevel_OrNoneWithoutIni()
		{
			string folder = TestSupport.NewFolder();
			// The ini file is looked up under windir, so pointing windir at the test folder
			// controls whether the file exists.
			Environment.SetEnvironmentVariable("windir", folder + "/windows");
			try
			{
				Logging.LogWriterList.Clear();
				Logging.InitialiseSecondaryLogging("second", folder);
				Assert.Equal(Logging.Level.None, Logging.LogWriterList.Single().LoggingLevel);

				// Only the [Logging] section counts: its value 2 gives Warning, while the 1 under
				// [Other] is ignored.
				File.WriteAllText(folder + "/windows\\ion.ini", "[Other]\nsecondaryLoggingLevel=1\n[Logging]\nsecondaryLoggingLevel=2\n");
				Logging.LogWriterList.Clear();
				Logging.InitialiseSecondaryLogging("second", folder);
				Logging.LogWarning(this, "warned");
				Assert.Equal(Logging.Level.Warning, Logging.LogWriterList.Single().LoggingLevel);
				Assert.Contains(",Warning,warned", File.ReadAllText(folder + "\\second.log"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("windir", null);
			}
		}

		[Fact]
		public void LogCalls_ReachOnlyWritersAtOrAboveTheMessageLevel()
		{
			string folder = TestSupport.NewFolder();
			Logging.LogWriterList.Clear();
			Logging.LogWriterList.Add(new TextFileLogWriter(folder + "/none.log", Logging.Level.None));
			Logging.LogWriterList.Add(new TextFileLogWriter(folder + "/warning.log", Logging.Level.Warning));
			Logging.LogWriterList.Add(new TextFileLogWriter(folder + "/debug.log", Logging.Level.Debug));

			Logging.LogInformation(this, "info");
			Logging.LogFailureAudit(this, "audit");
			// A null value still writes a line, with nothing after the equals sign.
			Logging.LogVariable(this, "count", null);
			// Passing Level.None lowers this message's level, so even the None writer gets it;
			// otherwise information reaches only the Debug writer, and the failure audit reaches
			// the Warning and Debug writers.
			Logging.LogInformation(this, "to all", Logging.Level.None);

			Assert.Equal(new[] { "Information,to all" }, Lines(folder + "/none.log"));
			Assert.Equal(new[] { "FailureAudit,audit", "Information,to all" }, Lines(folder + "/warning.log"));
			Assert.Equal(new[] { "Information,info", "FailureAudit,audit", "Variable,count = ", "Information,to all" }, Lines(folder + "/debug.log"));
		}

		[Fact]
		public void LogException_AtErrorAddsSystemStatusBlock_AtWarningDoesNot()
		{
			string folder = TestSupport.NewFolder();
			Logging.LogWriterList.Clear();
			Logging.LogWriterList.Add(new TextFileLogWriter(folder + "/log.log", Logging.Level.Warning));

			// Without a level the exception is logged at Error, which adds the System status
			// block; the Warning call that follows does not add it.
			Logging.LogException(this, new InvalidOperationException("first"));
			Logging.LogException(this, new InvalidOperationException("second"), Logging.Level.Warning);

			string[] lines = Lines(folder + "/log.log").Where(l => !l.StartsWith("   at")).ToArray();
			Assert.Equal(new[]
			{
				"Exception,System.InvalidOperationException: first",
				"EnterMethod,System status",
				"ExitMethod,System status",
				"Exception,System.InvalidOperationException: second"
			}, lines);
		}

		/// <summary>
		/// The lines of a TextFileLogWriter file without their timestamps.
		/// </summary>
		private static string[] Lines(string path)
		{
			// Keeps everything after the first comma; a line with no comma is kept whole, because
			// IndexOf gives -1 and Substring then starts at 0.
			return File.ReadAllLines(path).Select(l => l.Substring(l.IndexOf(',') + 1)).ToArray();
		}
	}
}
