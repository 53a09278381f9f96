/*
 * Writes messages to the Windows event log, using the category from the constructor as the event
 * source for every entry. Method entry, exit and variable messages are turned into text and sent
 * through LogInformation. Stream and system-status calls keep the base class's empty versions.
 */
using System;
using System.Diagnostics;

namespace Evmeria.Framework.Diagnostics
{
	public class EventLogWriter : LogWriter
	{
		private string mCategory;

		public EventLogWriter(string category, Logging.Level lvl)
			: base(lvl) 
		{
			mCategory = category;
		}

		public override void LogException(object sender, Exception ex)
		{
			EventLog.WriteEntry(mCategory, ex.ToString(), EventLogEntryType.Error);
		}

		public override void LogFailureAudit(object sender, string msg)
		{
			EventLog.WriteEntry(mCategory, msg, EventLogEntryType.FailureAudit);
		}

		public override void LogInformation(object sender, string msg)
		{
			EventLog.WriteEntry(mCategory, msg, EventLogEntryType.Information);
		}

		public override void LogSuccessAudit(object sender, string msg)
		{
			EventLog.WriteEntry(mCategory, msg, EventLogEntryType.SuccessAudit);
		}

		public override void LogWarning(object sender, string msg)
		{
			EventLog.WriteEntry(mCategory, msg, EventLogEntryType.Warning);
		}

		/// <summary>
		/// The event log has no debug entry type, so debug text is written as an Information entry
		/// and looks the same as ordinary information.
		/// </summary>
		public override void LogDebug(object sender, string msg)
		{
			EventLog.WriteEntry(mCategory, msg, EventLogEntryType.Information);
		}

		public override void LogEnterMethod(object sender, string msg)
		{
			LogInformation(sender, string.Format("--> {0}", msg));
		}

		public override void LogExitMethod(object sender, string msg)
		{
			LogInformation(sender, string.Format("<-- {0}", msg));
		}

		public override void LogVariable(object sender, string variable, object value)
		{
			// A value of 3 for "count" produces the entry "count=3". A null value leaves nothing
			// after the equals sign.
			LogInformation(sender, string.Format("{0}={1}", variable, value));
		}
	}
}
