/*
 * Runs the send service against a throwaway folder and checks what it does with queued report
 * files. It may copy them locally, send them over SFTP to a local server, pass fields through a
 * named processor first, or leave them queued when something is missing. Each queue file is named
 * for a site code and a report name, and is matched against rules that give its destination and
 * options. Results are read from the service's events, the delivered files and the record written
 * at the relay.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Evmeria.Framework.Encryption;
using Xunit;

namespace PririVio.Tests.SFTPSendService
{
	public class SFTPSendServiceTests
	{
		private const string cAppData = "/C:\\PririVio\\SFTPSendService";
		/// <summary>
		/// Two lines of 13 and 12 characters, 25 in all, which is the count that appears in each
		/// relay record.
		/// </summary>
		private const string cReport = "\"Name\",\"NHS\"\n\"Ann\",\"123\"\n";

		[Fact]
		public void StartAndStop_ReadsSettingsMakesFoldersCleansTempAndStopsOnTerm()
		{
			// The NO or YES given here comes back as the first field of each decrypted secret.
			using (ServiceRun service = new ServiceRun("NO"))
			{
				string temp = service.Folder + "/C:\\PririVio\\SFTPPreprocessor\\TEMP";
				Directory.CreateDirectory(temp);
				// This leftover file in the TEMP folder must be gone once the service has started.
				File.WriteAllText(temp + "/left-over.tmp", "x");

				service.Start();
				ServiceRun.WaitFor(() => service.Events.Contains("Sleeping..."));
				Assert.Contains("Sleep Time: 0 minutes", service.Events);
				Assert.Contains("Path to Encryption Queue is: " + service.Folder + "/queue", service.Events);
				Assert.Empty(Directory.GetFiles(temp));
				Assert.True(Directory.Exists(service.Folder + cAppData + "\\PROCESSING"));
				Assert.True(Directory.Exists(service.Folder + cAppData + "\\OUTGOING"));

				service.Stop();
				Assert.Equal("Evmeria SFTP Send Service Stopped!", service.Events.Last());
			}
		}

		[Fact]
		public void LocalCopy_CopiesUnderFriendlyNameRemovesSourceAndRecordsAtRelay()
		{
			using (ServiceRun service = new ServiceRun("NO"))
			{
				string relayLog = service.StartRelay();
				string target = service.Folder + "/delivered\\out";
				// The friendly name is a format string filled with the current date, so the copy
				// is named Report_ followed by that day's yyyyMMdd.
				service.Rule("report.csv", target, "friendlyFileName", "Report_{0:yyyyMMdd}.csv", "removeSource", "true");
				// The ini points SQLSuiteOutputDir at the output folder, where the service also
				// removes the source copy of the report.
				File.WriteAllText(service.Folder + "/C:\\PririVio\\SFTPPreprocessor\\SFTPPreprocessorSettings.ini", "SQLSuiteOutputDir=" + service.Folder + "/output\n");
				File.WriteAllText(service.Folder + "/output\\report.csv", cReport);
				string queued = service.Queue("A81001", "report.csv", cReport);

				service.Start();
				ServiceRun.WaitFor(() => File.Exists(relayLog));
				string copy = target + "\\Report_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
				Assert.Equal(cReport, File.ReadAllText(copy));
				Assert.False(File.Exists(queued));
				Assert.False(File.Exists(service.Folder + "/output\\report.csv"));
				// The record holds the site code, the report length and a description, and ends in
				// a newline.
				Assert.Equal("A81001," + cReport.Length + ",_PririVio_Local File Copied: " + copy + "\n", File.ReadAllText(relayLog));
			}
		}

		[Fact]
		public void Sftp_DeliversCompressedEncryptedFileUnderGuidNameAndRecordsAtRelay()
		{
			string remote = ServiceRun.StartSftpServer("2222");
			using (ServiceRun service = new ServiceRun("YES"))
			{
				string relayLog = service.StartRelay();
				// The destination is host:port, followed by the remote folder after the comma.
				service.Rule("report.csv", "localhost:2222," + remote, "publicKey", "A81001.pub");
				string queued = service.Queue("A81001", "report.csv", cReport);

				service.Start();
				ServiceRun.WaitFor(() => File.Exists(relayLog));
				Assert.False(File.Exists(queued));
				string delivered = Assert.Single(Directory.GetFiles(ServiceRun.SftpHome + remote));
				Guid name;
				Assert.True(Guid.TryParse(Path.GetFileName(delivered), out name));

				string secret;
				byte[] payload = service.Decrypt(delivered, out secret);
				Assert.StartsWith("YES|A81001|report.csv|", secret);
				// The secret starts with the flag, the site code and the report name, and must be
				// exactly 115 characters long.
				Assert.Equal(115, secret.Length);
				// With YES, the payload was gzip-compressed before it was encrypted.
				Assert.Equal(cReport, new StreamReader(new GZipStream(new MemoryStream(payload), CompressionMode.Decompress)).ReadToEnd());
				Assert.Equal("A81001," + cReport.Length + ",_PririVio_Encrypted Payload Sent: report.csv\n", File.ReadAllText(relayLog));
			}
		}

		[Fact]
		public void SpecialProcessing_SendsFieldsEncryptedByTheDll_OrABlankContainerAndErrFileWhenItFails()
		{
			string remote = ServiceRun.StartSftpServer("2222");
			using (ServiceRun service = new ServiceRun("NO"))
			{
				const string key = "0123456789ABCDEF0123456789abcdef", salt = "FEDCBA9876543210";
				// The processor's config is named after the processor and uses the same key and
				// salt as the expected value below.
				File.WriteAllText(service.Folder + "/EncryptFieldsProcessor.cfg", "<apfEncryption xmlns=\"http://evmeria-medical.com/services\">" +
					"<encryptCsv fileName=\"report.csv\"><key>" + key + "</key><salt>" + salt + "</salt>" +
					"<encryptFieldsByName><field>NHS</field></encryptFieldsByName></encryptCsv></apfEncryption>");
				service.Rule("report.csv", "localhost:2222," + remote, "publicKey", "A81001.pub", "specialProcessing", "EncryptFieldsProcessor");
				// A processor name that cannot be found makes this send fail.
				service.Rule("other.csv", "localhost:2222," + remote, "publicKey", "A81001.pub", "specialProcessing", "MissingProcessor");
				service.Queue("A81001", "report.csv", cReport);
				string failed = service.Queue("A81001", "other.csv", cReport);

				service.Start();
				ServiceRun.WaitFor(() => Directory.GetFiles(ServiceRun.SftpHome + remote).Length == 2 && Directory.GetFiles(service.Folder + "/queue").Length == 0);
				foreach (string delivered in Directory.GetFiles(ServiceRun.SftpHome + remote))
				{
					string secret;
					// With NO, the content is read as plain text, without the decompression used
					// in the YES run.
					string content = Encoding.UTF8.GetString(service.Decrypt(delivered, out secret));
					if (secret.StartsWith("NO|A81001|report.csv|"))
						Assert.Equal("\"Name\",\"NHS\"\n\"Ann\",\"" + new Encrypt().EncryptString("123", key, salt, "X") + "\"\n", content);
					else
					{
						// The failed report is sent as a blank container with .ERR added to its
						// name, and an .ERR file is also written to FAILED.
						Assert.StartsWith("NO|A81001|other.csv.ERR|", secret);
						Assert.StartsWith("Blank file container", content);
					}
				}
				Assert.True(File.Exists(service.Folder + cAppData + "\\FAILED\\" + Path.GetFileName(failed) + ".ERR"));
			}
		}

		[Fact]
		public void Skips_KeepQueueFileForBadNameNoRuleMissingKeyAndRefusedLogin()
		{
			// The server refuses the service's user, so the refused.csv send fails at login.
			string remote = ServiceRun.StartSftpServer("2223", "-o DenyUsers=PririVio");
			using (ServiceRun service = new ServiceRun("NO"))
			{
				service.Rule("nokey.csv", "localhost:2223," + remote, "publicKey", "missing.pub");
				service.Rule("refused.csv", "localhost:2223," + remote, "publicKey", "A81001.pub");
				// The first three files reach a rule check, a key lookup or a login that fails;
				// the last two are bare names written straight into the queue.
				string[] queued =
				{
					service.Queue("B81002", "report.csv", cReport),
					service.Queue("A81001", "nokey.csv", cReport),
					service.Queue("A81001", "refused.csv", cReport),
					service.Folder + "/queue/short.csv",
					service.Folder + "/queue/" + ServiceRun.ReportGuid + "_short.csv"
				};
				File.WriteAllText(queued[3], cReport);
				File.WriteAllText(queued[4], cReport);

				service.Start();
				ServiceRun.WaitFor(() => service.Events.Contains("Sleeping..."));
				service.Stop();
				string[] events = service.Events;
				Assert.Contains("Filename is not in the correct format: short.csv. Processing cannot continue.", events);
				Assert.Contains("There are no Report Events configured for this file. Processing cannot continue.", events);
				Assert.Contains("Public Key file cannot be found. Processing cannot continue.", events);
				Assert.Contains(events, e => e.Contains("SshAuthenticationException: Permission denied"));
				Assert.Contains(events, e => e.StartsWith("Failed to send file: "));
				// None of the failures removes its file from the queue.
				Assert.All(queued, q => Assert.True(File.Exists(q)));
			}
		}
	}
}
