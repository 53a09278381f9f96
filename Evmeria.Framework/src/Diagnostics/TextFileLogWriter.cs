/*
 * Appends each message as one line of the form "time,type,text" to the file path given at
 * construction. The file is opened and closed for every line, so nothing stays open between
 * messages. The type column is the text LoggingMsgTypeToString gives for the message type. Stream
 * and system-status calls keep the base class's empty versions.
 */
using System;
using System.IO;

namespace Evmeria.Framework.Diagnostics
{
	public class TextFileLogWriter : LogWriter
	{
		/// <summary>
		/// Target file path. The same string also serves as the lock object in WriteToFile.
		/// </summary>
		private string _path;

		private void WriteToLogFile(string eventType, string msg)
		{
			// DateTime.Now.ToString() uses the current culture's format. The message is written as
			// is after the second comma.
			string str = string.Format("{0},{1},{2}", DateTime.Now.ToString(), eventType, msg);
			WriteToFile(str);
		}
		
		private void WriteToFile(string msg)
		{
			// Calls that lock this writer's path string take turns, so their lines are never
			// interleaved within the file.
			lock(_path)
			{
				// AppendText creates the file if it is missing, but the folder must already exist.
				TextWriter tw = File.AppendText(_path);
				try
				{
					tw.WriteLine(msg);
				}
				finally
				{
					tw.Close();
				}
			}
		}

		public TextFileLogWriter(string path, Logging.Level lvl)
			: base(lvl)
		{
			_path = path;
		}

		public override void LogException(object sender, Exception ex)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.Exception), ex.ToString());
		}

		public override void LogFailureAudit(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.FailureAudit), msg);
		}

		public override void LogInformation(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.Information), msg);
		}

		public override void LogSuccessAudit(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.SuccessAudit), msg);
		}

		public override void LogWarning(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.Warning), msg);
		}

		public override void LogDebug(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.Debug), msg);
		}

		public override void LogEnterMethod(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.EnterMethod), msg);
		}

		public override void LogExitMethod(object sender, string msg)
		{
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.ExitMethod), msg);
		}

		public override void LogVariable(object sender, string variable, object value)
		{
			// A null value becomes an empty string, giving lines that end in "name = ".
			string strValue = value == null ? string.Empty : value.ToString();
			WriteToLogFile(LoggingMsgTypeToString(Logging.LoggingMsgType.Variable), string.Format("{0} = {1}", variable, strValue));
		}
	}
}
