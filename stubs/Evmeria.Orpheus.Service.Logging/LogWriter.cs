// Stand-in for the maker's Evmeria.Orpheus.Service.Logging library, which is not here. Each call
// writes one event-log entry under the given source through System.Diagnostics.EventLog (under
// Mono, MONO_EVENTLOG_TYPE=local:FOLDER keeps the entries as files).
namespace Evmeria.Orpheus.Service.Logging
{
	/// <summary>
	/// Numbered as System.Diagnostics.EventLogEntryType, which callers need not import.
	/// </summary>
	public enum EventLogEntryType
	{
		Error = 1,
		Warning = 2,
		Information = 4,
		SuccessAudit = 8,
		FailureAudit = 16
	}

	public static class LogWriter
	{
		public static void Log(string message, string source, EventLogEntryType type)
		{
			System.Diagnostics.EventLog.WriteEntry(source, message, (System.Diagnostics.EventLogEntryType) type);
		}

		/// <summary>
		/// Formats with args only when there are any, since messages such as file names may hold braces.
		/// </summary>
		public static void Log(string message, string source, EventLogEntryType type, params object[] args)
		{
			Log(args.Length == 0 ? message : string.Format(message, args), source, type);
		}
	}
}
