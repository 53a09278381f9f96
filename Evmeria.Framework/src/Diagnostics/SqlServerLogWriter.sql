-- The tables and procedure that SqlServerLogWriter reads and calls. Run once in the database that
-- InitialiseForSqlServer's connection string (or the CLR stored procedure's context) points at.

CREATE TABLE log_messageType (
	messageTypeID int NOT NULL PRIMARY KEY,
	name varchar(20) NOT NULL
);

-- One row per Logging.LoggingMsgType member, numbered as the enum is.
INSERT INTO log_messageType (messageTypeID, name) VALUES
	(0, 'Exception'), (1, 'FailureAudit'), (2, 'Information'), (3, 'SuccessAudit'), (4, 'Warning'),
	(5, 'Debug'), (6, 'EnterMethod'), (7, 'ExitMethod'), (8, 'Variable');

CREATE TABLE log_message (
	messageID int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
	messageTypeID int NOT NULL REFERENCES log_messageType (messageTypeID),
	text nvarchar(max) NULL,
	pid int NOT NULL,
	tid int NOT NULL,
	created datetime NOT NULL DEFAULT GETDATE()
);

-- Holds one row: the Logging.Level (0 None to 4 Debug) the writer logs at.
CREATE TABLE log_config (
	loggingLevel int NOT NULL
);

INSERT INTO log_config (loggingLevel) VALUES (1);
GO

CREATE PROCEDURE log_addmessage
	@messageTypeID int,
	@text nvarchar(max),
	@pid int,
	@tid int
AS
	INSERT INTO log_message (messageTypeID, text, pid, tid) VALUES (@messageTypeID, @text, @pid, @tid);
GO
