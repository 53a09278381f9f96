/*
 * Abstract base that every writer derives from. It holds the writer's level, which Logging
 * compares with each message's level, and declares one method per kind of message. The stream and
 * system-status methods do nothing by default, so a writer that cannot show them does not need to
 * override them.
 */
using System;
using System.IO;

namespace Evmeria.Framework.Diagnostics
{
	public abstract class LogWriter
	{
		/// <summary>
		/// Highest level this writer accepts. A message at level L reaches the writer only when
		/// this value is &gt;= L, so None admits nothing at the default levels.
		/// </summary>
		private Logging.Level _lvl;
		
		public LogWriter(Logging.Level lvl)
		{
			_lvl = lvl;
		}
	
		abstract public void LogException(object sender, Exception ex);
		abstract public void LogFailureAudit(object sender, string msg);
		abstract public void LogSuccessAudit(object sender, string msg);
		abstract public void LogInformation(object sender, string msg);
		abstract public void LogWarning(object sender, string msg);
		abstract public void LogDebug(object sender, string msg);
		abstract public void LogEnterMethod(object sender, string msg);
		abstract public void LogExitMethod(object sender, string msg);
		abstract public void LogVariable(object sender, string variable, object value);
		public virtual void LogStreamAsHex(object sender, string msg, Stream strm){}
		public virtual void LogStreamAsText(object sender, string msg, Stream strm){}
		public virtual void LogSystemStatus(object sender){}

		public Logging.Level LoggingLevel
		{
			get { return _lvl; }
			set { _lvl = value; }
		}
	
		/// <summary>
		/// Gives the text form of a message type. TextFileLogWriter uses it as the type column of
		/// each line.
		/// </summary>
		protected string LoggingMsgTypeToString(Logging.LoggingMsgType msgType)
		{
			return EnumHelper.ConvertToString(msgType);
		}

		protected Logging.LoggingMsgType LoggingMsgTypeToString(string msgType)
		{
			return EnumHelper.ConvertToEnum(Logging.LoggingMsgType.Debug, msgType);
		}
	}
}
