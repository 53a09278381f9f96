/*
 * Sends log messages to the CodeSite logging library and points it at both its live viewer and a
 * set of numbered log files that rotate. The constructor that takes a path picks the first usable
 * file. Every send first calls CheckLogFilePath, which moves to a new file once the current one
 * reaches the size limit. Category and destination are set through the CodeSite type rather than
 * on this instance, so constructing any writer changes them for the whole process.
 */
using System;
using System.IO;
using Raize.CodeSiteLogging;

namespace Evmeria.Framework.Diagnostics
{
	public class CodeSiteLogWriter : LogWriter
	{
		/// <summary>
		/// Number of numbered files in the rotation. With 10, the files run from base.0 to base.9.
		/// </summary>
		private const int cMaxFiles = 10;
		/// <summary>
		/// Rotation threshold in bytes: 50 * 1024 * 1024 = 52,428,800.
		/// </summary>
		private const int cMaxLength = 50 * 1024 * 1024; // 50Mb

		/// <summary>
		/// Path that GetNextLogFilePath inserts the file number into. It stays null when the
		/// category-only constructor is used.
		/// </summary>
		private string mBasePath;
		
		/// <summary>
		/// Logging.Initialise reads this to choose between this writer and a plain text file
		/// writer.
		/// </summary>
		public static bool DispatcherEnabled
		{
			get { return CodeSite.Enabled; }
		}

		public CodeSiteLogWriter(string category, Logging.Level lvl)
			: base(lvl)
		{
			CodeSite.Category = category;
		}

		public CodeSiteLogWriter(string category, string path, Logging.Level lvl)
			: base(lvl)
		{
			mBasePath = path;
			CodeSite.Category = category;
			// The file is chosen once here. After that, only CheckLogFilePath changes it, before
			// each send.
			CodeSite.Destination = GetDestination(GetNextLogFilePath());
		}

		private CodeSiteDestination GetDestination(string path)
		{
			CodeSiteDestination dest = new CodeSiteDestination();
			dest.LogFile.Active = true;
			dest.LogFile.FileName = Path.GetFileName(path);
			dest.LogFile.FilePath = Path.GetDirectoryName(path);
			dest.Viewer.Active = true;
			return dest;
		}

		private void CheckLogFilePath()
		{
			// Rebuilds the full path from the directory and file name that GetDestination split
			// apart.
			string curPath = CodeSite.Destination.LogFile.FilePath + "\\" +CodeSite.Destination.LogFile.FileName;
			// A file at or above the limit triggers a switch. A file that does not exist yet does
			// not.
			if (File.Exists(curPath) && new FileInfo(curPath).Length >= cMaxLength)
			{
				CodeSite.Destination = GetDestination(GetNextLogFilePath());
			}
		}

		private string GetNextLogFilePath()
		{
			return GetNextLogFilePath(mBasePath, cMaxFiles, cMaxLength);
		}
		
		/// <summary>
		/// Returns the first numbered file that is missing or under maxLength. Example: basePath
		/// "C:\logs\app.csl" with maxFiles 10 tries "C:\logs\app.0.csl" through "C:\logs\app.9.csl"
		/// in order. If app.0 is full and app.1 does not exist, it returns app.1.
		/// </summary>
		public static string GetNextLogFilePath(string basePath, int maxFiles, int maxLength)
		{
			string logFile = String.Empty;

			for (int i = 0; i < maxFiles; i++)
			{
				logFile = Path.GetDirectoryName(basePath) + "\\" + Path.GetFileNameWithoutExtension(basePath) + "." +
				          i.ToString() + Path.GetExtension(basePath);
				FileInfo fi = new FileInfo(logFile);

				if (fi.Exists)
				{
					if (fi.Length < maxLength)
						return logFile;
				}
				else
					return logFile;
			}
			
			// Reached only when every numbered file exists and is full. It starts from file 0 as
			// the candidate for reuse.
			string oldestFile = Path.GetDirectoryName(basePath) + "\\" + Path.GetFileNameWithoutExtension(basePath) + ".0" +
			                    Path.GetExtension(basePath);
			
			for (int i = 1; i < maxFiles; i++)
			{
				logFile = Path.GetDirectoryName(basePath) + "\\" + Path.GetFileNameWithoutExtension(basePath) + "." +
				          i.ToString() + Path.GetExtension(basePath);
				
				// Keeps whichever file has the earliest last-write time, so the oldest content is
				// the one discarded.
				if (File.GetLastWriteTime(logFile) < File.GetLastWriteTime(oldestFile))
					oldestFile = logFile;
			}
			// The chosen file is deleted so the new destination starts empty, under the limit,
			// instead of being switched away from again.
			File.Delete(oldestFile);
			logFile = oldestFile;
			return logFile;
		}

		public override void LogException(object sender, Exception ex)
		{
			CheckLogFilePath();
			CodeSite.SendException(ex);
		}

		public override void LogFailureAudit(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.SendError(msg);
		}

		public override void LogInformation(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.Send(CodeSiteMsgType.Info, msg);
		}

		public override void LogSuccessAudit(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.Send(msg);
		}

		public override void LogWarning(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.SendWarning(msg);
		}

		public override void LogDebug(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.Send(msg);
		}

		public override void LogEnterMethod(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.EnterMethod(msg);
		}

		public override void LogExitMethod(object sender, string msg)
		{
			CheckLogFilePath();
			CodeSite.ExitMethod(msg);
		}

		public override void LogVariable(object sender, string variable, object value)
		{
			CheckLogFilePath();
			// Convert.ToString turns a null value into an empty string, so a null variable still
			// produces an entry.
			CodeSite.Send(variable, Convert.ToString(value));
		}


		public override void LogStreamAsHex(object sender, string msg, Stream strm)
		{
			CheckLogFilePath();
			CodeSite.SendStreamAsHex(msg, strm);
		}

		public override void LogStreamAsText(object sender, string msg, Stream strm)
		{
			CheckLogFilePath();
			CodeSite.SendStreamAsText(msg, strm);
		}

		/// <summary>
		/// Logging.LogException calls this for Error-level exceptions, between "System status"
		/// enter and exit markers.
		/// </summary>
		public override void LogSystemStatus(object sender)
		{
			CheckLogFilePath();
			CodeSite.SendSystemInfo();
			CodeSite.SendStackTrace("Stack trace");
			CodeSite.SendMemoryStatus();
		}

	}
}
