// Stand-in for Raize CodeSite, the commercial logger that can't be had here. It holds only the
// members Evmeria.Framework calls and writes each message as a line to the LogFile's file while
// LogFile.Active is set. There is no live viewer, so Viewer is kept and does nothing.
using System;
using System.IO;
using System.Text;

namespace Raize.CodeSiteLogging
{
	public enum CodeSiteMsgType
	{
		Info
	}

	public class CodeSiteLogFile
	{
		public bool Active;
		public string FileName;
		public string FilePath;
	}

	public class CodeSiteViewer
	{
		public bool Active;
	}

	public class CodeSiteDestination
	{
		public CodeSiteLogFile LogFile = new CodeSiteLogFile();
		public CodeSiteViewer Viewer = new CodeSiteViewer();
	}

	public static class CodeSite
	{
		/// <summary>
		/// No CodeSite dispatcher is installed here, so this stays false until a caller sets it.
		/// </summary>
		public static bool Enabled;
		public static string Category;
		public static CodeSiteDestination Destination = new CodeSiteDestination();

		private static void Write(string msgType, string msg)
		{
			CodeSiteLogFile logFile = Destination.LogFile;
			if (!logFile.Active) return;
			File.AppendAllText(Path.Combine(logFile.FilePath, logFile.FileName),
				string.Format("{0}\t{1}\t{2}\t{3}{4}", DateTime.Now, Category, msgType, msg, Environment.NewLine));
		}

		public static void Send(string msg) { Write("Message", msg); }
		public static void Send(CodeSiteMsgType msgType, string msg) { Write(msgType.ToString(), msg); }
		public static void Send(string name, string value) { Write("Variable", name + " = " + value); }
		public static void SendError(string msg) { Write("Error", msg); }
		public static void SendWarning(string msg) { Write("Warning", msg); }
		public static void SendException(Exception ex) { Write("Exception", ex.ToString()); }
		public static void EnterMethod(string msg) { Write("EnterMethod", msg); }
		public static void ExitMethod(string msg) { Write("ExitMethod", msg); }

		public static void SendStreamAsHex(string msg, Stream strm)
		{
			strm.Position = 0;
			StringBuilder hex = new StringBuilder();
			for (int b = strm.ReadByte(); b >= 0; b = strm.ReadByte())
				hex.Append(b.ToString("X2"));
			Write("Stream", msg + ": " + hex);
		}

		public static void SendStreamAsText(string msg, Stream strm)
		{
			strm.Position = 0;
			Write("Stream", msg + ": " + new StreamReader(strm).ReadToEnd());
		}

		public static void SendSystemInfo()
		{
			Write("SystemInfo", string.Format("{0}, {1}, CLR {2}", Environment.MachineName, Environment.OSVersion, Environment.Version));
		}

		public static void SendStackTrace(string msg) { Write("StackTrace", msg + Environment.NewLine + Environment.StackTrace); }

		public static void SendMemoryStatus()
		{
			Write("MemoryStatus", string.Format("Working set {0} bytes, managed heap {1} bytes", Environment.WorkingSet, GC.GetTotalMemory(false)));
		}
	}
}
