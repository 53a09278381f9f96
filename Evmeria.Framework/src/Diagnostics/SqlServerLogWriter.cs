/*
 * Writes log messages as rows in SQL Server by calling the log_addmessage procedure, opening a new
 * connection for each message. Construction checks that three log tables exist and throws if any
 * is missing. The constructors without a level then read the level from log_config. Without a
 * connection string, the writer uses the SQL CLR context connection, which is available only to
 * code running inside SQL Server.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;

namespace Evmeria.Framework.Diagnostics
{
	public class SqlServerLogWriter : LogWriter
	{
		private string mConnectionString;

		/// <summary>
		/// The chained constructor runs first: it sets the level to None and checks the tables.
		/// This body then replaces the level with the one from log_config.
		/// </summary>
		public SqlServerLogWriter()
			: this(Logging.Level.None, "Context Connection=true")
		{
			LoggingLevel = GetLoggingLevel();
		}

		public SqlServerLogWriter(string connectionString)
			: this(Logging.Level.None, connectionString)
		{
			LoggingLevel = GetLoggingLevel();
		}

		/// <summary>
		/// With an explicit level, log_config is never read, but the tables are still checked.
		/// </summary>
		public SqlServerLogWriter(Logging.Level lvl)
			: this(lvl, "Context Connection=true")
		{ }

		public SqlServerLogWriter(Logging.Level lvl, string connectionString)
			: base(lvl)
		{
			mConnectionString = connectionString;
			// Fails during construction, so no writer exists without its tables.
			CheckLogTablesExist();
		}

		private IDbConnection GetConnection()
		{
			return new SqlConnection(mConnectionString);
		}

		private void CheckLogTablesExist()
		{
			string tableName;

			tableName = "log_messageType";
			if (!TableExists(tableName))
			{
				throw new Exception(string.Format("Unable to initialise logging. Log table {0} not found.", tableName));
			}

			tableName = "log_message";
			if (!TableExists(tableName))
			{
				throw new Exception(string.Format("Unable to initialise logging. Log table {0} not found.", tableName));
			}

			tableName = "log_config";
			if (!TableExists(tableName))
			{
				throw new Exception(string.Format("Unable to initialise logging. Log table {0} not found.", tableName));
			}
		}

		private Logging.Level GetLoggingLevel()
		{
			// ExecuteScalar returns the first column of the first row. The cast unboxes, so
			// loggingLevel must arrive as an int. The number is used as the level without
			// IntToLoggingLevel's mapping, so a stored 7 compares above Debug and admits every
			// message.
			return (Logging.Level) ExecuteScalar(@"SELECT loggingLevel FROM log_config");
		}
		
		private bool TableExists(string tableName)
		{
			// The table name is passed as a parameter, and the table counts as existing only when
			// exactly one row matches.
			string SQL = "select count(0) from INFORMATION_SCHEMA.tables where table_name = @tableName";
			return Convert.ToInt32(ExecuteScalar(SQL, "@tableName", tableName)) == 1;
		}
		
		private object ExecuteScalar(string commandText)
		{
			return ExecuteScalar(commandText, null, null);
		}

		/// <summary>
		/// A null paramName means the command runs without parameters. The connection is closed in
		/// finally and disposed by using, even when the command throws.
		/// </summary>
		private object ExecuteScalar(string commandText, string paramName, object paramValue)
		{
			using (IDbConnection conn = GetConnection())
			{
				conn.Open();
				try
				{
					IDbCommand cmd = conn.CreateCommand();
					cmd.CommandText = commandText;
					if (paramName != null)
					{
						IDataParameter param = cmd.CreateParameter();
						param.ParameterName = paramName;
						param.Value = paramValue;
						cmd.Parameters.Add(param);
					}
					return cmd.ExecuteScalar();
				}
				finally
				{
					conn.Close();
				}
			}
		}

		private void WriteToLog(Logging.LoggingMsgType msgType, string msg)
		{
			using (IDbConnection conn = GetConnection())
			{
				conn.Open();
				try
				{
					IDbCommand cmd = conn.CreateCommand();
					// Each row records the message type, the text, and the ids of the process and
					// thread that wrote it.
					cmd.CommandText = @"EXECUTE log_addmessage @messageTypeID, @text, @pid, @tid";

					IDataParameter param;

					param = cmd.CreateParameter();
					param.ParameterName = @"@messageTypeID";
					// The enum value is sent as the message type ID, which is its position in
					// LoggingMsgType.
					param.Value = msgType;
					cmd.Parameters.Add(param);

					param = cmd.CreateParameter();
					param.ParameterName = @"@text";
					param.Value = msg;
					cmd.Parameters.Add(param);

					param = cmd.CreateParameter();
					param.ParameterName = @"@pid";
					param.Value = Process.GetCurrentProcess().Id;
					cmd.Parameters.Add(param);

					param = cmd.CreateParameter();
					param.ParameterName = @"@tid";
					param.Value = Thread.CurrentThread.ManagedThreadId;
					cmd.Parameters.Add(param);

					cmd.ExecuteNonQuery();
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public override void LogException(object sender, Exception ex)
		{
			WriteToLog(Logging.LoggingMsgType.Exception, ex.ToString());
		}

		public override void LogFailureAudit(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.FailureAudit, msg);
		}

		public override void LogInformation(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.Information, msg);
		}

		public override void LogSuccessAudit(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.SuccessAudit, msg);
		}

		public override void LogWarning(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.Warning, msg);
		}

		public override void LogDebug(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.Debug, msg);
		}

		public override void LogEnterMethod(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.EnterMethod, msg);
		}

		public override void LogExitMethod(object sender, string msg)
		{
			WriteToLog(Logging.LoggingMsgType.ExitMethod, msg);
		}

		public override void LogVariable(object sender, string variable, object value)
		{
			// A null value becomes an empty string. Example: "count" with 3 is stored as "count =
			// 3".
			string strValue = value == null ? string.Empty : value.ToString();
			WriteToLog(Logging.LoggingMsgType.Variable, string.Format("{0} = {1}", variable, strValue));
		}
	}
}
