/*
 * Sends each message to System.Diagnostics.Trace as a "type: text" line, which reaches whatever
 * trace listeners are configured. Enter and exit calls also indent and unindent the trace output,
 * so nested calls show as nesting.
 */
using System;
using System.Diagnostics;

namespace Evmeria.Framework.Diagnostics
{
	public class VSLogWriter : LogWriter
	{
		public VSLogWriter(Logging.Level lvl)
			: base(lvl)
		{ }

		public override void LogException(object sender, Exception ex)
		{
			Write("Exception", ex.ToString());
		}

		public override void LogFailureAudit(object sender, string msg)
		{
			Write("FailureAudit", msg);
		}

		public override void LogInformation(object sender, string msg)
		{
			Write("Information", msg);
		}

		public override void LogSuccessAudit(object sender, string msg)
		{
			Write("SuccessAudit", msg);
		}

		public override void LogWarning(object sender, string msg)
		{
			Write("Warning", msg);
		}

		public override void LogDebug(object sender, string msg)
		{
			Write("Debug", msg);
		}

		public override void LogEnterMethod(object sender, string msg)
		{
			// The arrow line is written before indenting, so entry and exit lines sit at the outer
			// level and the lines between them are indented one step. The indent level belongs to
			// Trace, not this writer, so an unmatched enter or exit shifts all later trace output.
			Write("--->", msg);
			Trace.Indent();
		}

		public override void LogExitMethod(object sender, string msg)
		{
			Write("<---", msg);
			Trace.Unindent();
		}

		public override void LogVariable(object sender, string variable, object value)
		{
			Write("Variable", string.Format("{0} = {1}", variable, value));
		}

		private void Write(string msgType, string msg)
		{
			Trace.WriteLine(string.Format("{0}: {1}", msgType, msg));
		}
	}
}
