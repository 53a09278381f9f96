/*
 * Checks the log writers other than the plain text file. These are the CodeSite writer picked when
 * CodeSite is enabled, the rotation that chooses the next numbered CodeSite file, and VSLogWriter,
 * which sends entries to trace listeners with nested methods indented.
 */
using System;
using System.Diagnostics;
using System.IO;
using Evmeria.Framework.Diagnostics;
using Raize.CodeSiteLogging;
using Xunit;

namespace PririVio.Tests.EvmeriaFramework
{
	public class WriterTests
	{
		[Fact]
		public void InitialiseForExe_WithCodeSiteEnabled_LogsThroughCodeSiteToFirstLogFile()
		{
			string folder = TestSupport.NewFolder();
			TestSupport.RunWithAppSettings(LogThroughCodeSite, folder, "logging.Level", "4", "logging.Folder", folder + "/cs");

			string exeName = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
			string log = File.ReadAllText(folder + "\\cs\\" + exeName + ".0.csl");
			Assert.Contains("Info\tstarted", log);
			Assert.Contains("Variable\tcount = 3", log);
		}

		private static void LogThroughCodeSite()
		{
			// Enabled is set before InitialiseForExe, which then creates a single
			// CodeSiteLogWriter.
			CodeSite.Enabled = true;
			Logging.InitialiseForExe();
			Assert.IsType<CodeSiteLogWriter>(Assert.Single(Logging.LogWriterList));
			Logging.LogInformation(null, "started");
			Logging.LogVariable(null, "count", 3);
		}

		[Fact]
		public void GetNextLogFilePath_TakesFirstMissingOrNotFullFile_ElseReusesOldest()
		{
			string folder = TestSupport.NewFolder();
			string basePath = folder + "/logs/app.csl";
			Func<int, string> slot = i => folder + "/logs\\app." + i + ".csl";

			File.WriteAllText(slot(0), "full");
			// With three slots of size 4, slot 0 holds 4 bytes and is full while slot 1 is
			// missing, so slot 1 is taken; when it holds 3 bytes it is still not full and is taken
			// again.
			Assert.Equal(slot(1), CodeSiteLogWriter.GetNextLogFilePath(basePath, 3, 4));
			File.WriteAllText(slot(1), "not");
			Assert.Equal(slot(1), CodeSiteLogWriter.GetNextLogFilePath(basePath, 3, 4));

			File.WriteAllText(slot(1), "full");
			File.WriteAllText(slot(2), "full");
			File.SetLastWriteTime(slot(0), DateTime.Now.AddHours(-1));
			File.SetLastWriteTime(slot(1), DateTime.Now.AddHours(-3));
			File.SetLastWriteTime(slot(2), DateTime.Now.AddHours(-2));
			// When all three slots are full, the one written longest ago is returned and deleted;
			// here that is slot 1, written three hours ago.
			Assert.Equal(slot(1), CodeSiteLogWriter.GetNextLogFilePath(basePath, 3, 4));
			Assert.False(File.Exists(slot(1)));
		}

		[Fact]
		public void VSLogWriter_WritesToTraceListenersWithIndentedMethods()
		{
			StringWriter text = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(text);
			Trace.Listeners.Add(listener);
			try
			{
				Logging.LogWriterList.Clear();
				Logging.LogWriterList.Add(new VSLogWriter(Logging.Level.Debug));
				Logging.LogEnterMethod(null, "Run");
				Logging.LogWarning(null, "careful");
				Logging.LogExitMethod(null, "Run");
				Trace.Flush();
			}
			finally
			{
				// The listener is removed in the finally block so later trace output does not
				// reach it.
				Trace.Listeners.Remove(listener);
			}
			// Entries after an enter-method line are indented four spaces, and the exit line
			// shares that indent.
			Assert.Equal("--->: Run\n    Warning: careful\n    <---: Run\n", text.ToString().Replace("\r", ""));
		}
	}
}
