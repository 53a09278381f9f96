using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace PririVio.Tests.SFTPSendService
{
	/// <summary>
	/// A working folder with its own copy of the built service, its settings, rules and queue. Start
	/// runs the exe under mono-service as a user would, and Stop sends it kill -TERM.
	/// </summary>
	class ServiceRun : IDisposable
	{
		public const string ReportGuid = "7d3c2a10-5b6e-4f8a-9c1d-2e3f4a5b6c7d";
		public const string SftpHome = "/home/PririVio/";
		public readonly string Folder = TestSupport.NewFolder();
		public readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(2048);
		private readonly Dictionary<string, string> mSettings = new Dictionary<string, string>();
		private readonly XElement mRules = new XElement("reportEvents");
		private Process mRelay;
		private int mPid;

		public ServiceRun(string compress)
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "PririVio.SFTPSendService.exe*")))
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			mSettings["sleep-time"] = "300";
			mSettings["compress-before-send"] = compress;
			mSettings["report-events-xml-path"] = Folder + "/reportEvents.xml";
			mSettings["public-key-path"] = Folder + "/keys";
			mSettings["encryption-queue-path"] = Folder + "/queue";
			Directory.CreateDirectory(Folder + "/queue");
			File.WriteAllText(Folder + "/keys\\A81001.pub", Convert.ToBase64String(Key.ExportCspBlob(false)));
		}

		public void Rule(string fileName, string targetURL, params string[] attributes)
		{
			XElement rule = new XElement("rule", new XAttribute("reportId", ReportGuid), new XAttribute("practiceCode", "A81001"),
				new XAttribute("project", "Audit"), new XAttribute("fileName", fileName), new XAttribute("provider", "FTP"),
				new XAttribute("permission", "2"), new XAttribute("targetURL", targetURL), new XAttribute("preprocessor", "PririVio.SFTPPreprocessor"));
			for (int i = 0; i < attributes.Length; i += 2)
				rule.SetAttributeValue(attributes[i], attributes[i + 1]);
			mRules.Add(rule);
		}

		/// <summary>
		/// Queues a file as the Manual Support Tool names it: REPORTGUID_GUID_PRACTICECODE_FILENAME.
		/// </summary>
		public string Queue(string practiceCode, string fileName, string content)
		{
			string path = Folder + "/queue/" + ReportGuid + "_" + Guid.NewGuid() + "_" + practiceCode + "_" + fileName;
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>
		/// Starts the A2 Relay stand-in and points the service at it; returns the file it logs to.
		/// </summary>
		public string StartRelay()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint) free.LocalEndpoint).Port;
			free.Stop();
			string log = Folder + "/relay.log";
			mRelay = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "A2RelayServer.exe") + " " + port + " " + log) { UseShellExecute = false });
			WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
			mSettings["a2-relay-log-enabled"] = "YES";
			mSettings["a2-relay-url"] = "http://127.0.0.1:" + port + "/DownloadLog.asmx";
			return log;
		}

		/// <summary>
		/// Starts OpenSSH's sshd through stubs/sftp-server.sh and makes a folder for this run in the
		/// service user's home; returns its name.
		/// </summary>
		public static string StartSftpServer(string port, string options = "")
		{
			Run("bash", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sftp-server.sh") + " " + port + " " + options);
			string remote = "in-" + Guid.NewGuid().ToString("N");
			Run("install", "-d -o PririVio " + SftpHome + remote);
			return remote;
		}

		public void Start()
		{
			mRules.Save(Folder + "/reportEvents.xml");
			string config = Folder + "/PririVio.SFTPSendService.exe.config";
			XDocument doc = XDocument.Load(config);
			foreach (XElement add in doc.Root.Element("appSettings").Elements("add"))
			{
				string value;
				if (mSettings.TryGetValue((string) add.Attribute("key"), out value))
					add.SetAttributeValue("value", value);
			}
			doc.Save(config);

			ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + Folder + "/service.lock -d:" + Folder + " " + Folder + "/PririVio.SFTPSendService.exe") { UseShellExecute = false };
			start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Folder + "/events";
			Process.Start(start).WaitForExit();
			WaitFor(() => File.Exists(Folder + "/service.lock") && File.ReadAllText(Folder + "/service.lock").Trim() != "");
			mPid = int.Parse(File.ReadAllText(Folder + "/service.lock").Trim());
		}

		public void Stop()
		{
			if (mPid == 0) return;
			Run("kill", "-TERM " + mPid);
			WaitFor(() => !Directory.Exists("/proc/" + mPid));
			mPid = 0;
		}

		public void Dispose()
		{
			Stop();
			if (mRelay != null) mRelay.Kill();
		}

		/// <summary>
		/// The event log's messages, oldest first.
		/// </summary>
		public string[] Events
		{
			get
			{
				string folder = Folder + "/events/Application";
				if (!Directory.Exists(folder)) return new string[0];
				return Directory.GetFiles(folder, "*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Select(f =>
				{
					string entry = File.ReadAllText(f);
					return entry.Substring(entry.IndexOf('\n', entry.IndexOf("ReplacementStrings:")) + 1).TrimEnd('\0');
				}).ToArray();
			}
		}

		/// <summary>
		/// Decrypts a delivered file with the rule's private key: the last 256 bytes are the RSA block
		/// holding the secret, and the rest is AES-CBC with key and IV derived from the secret.
		/// </summary>
		public byte[] Decrypt(string deliveredFile, out string secret)
		{
			byte[] delivered = File.ReadAllBytes(deliveredFile);
			secret = Encoding.UTF8.GetString(Key.Decrypt(delivered.Skip(delivered.Length - 256).ToArray(), false));
			Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(secret, new byte[8], 1042);
			using (AesManaged aes = new AesManaged())
			{
				aes.Key = derived.GetBytes(32);
				aes.IV = derived.GetBytes(16);
				return aes.CreateDecryptor().TransformFinalBlock(delivered, 0, delivered.Length - 256);
			}
		}

		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 300 && !condition(); i++)
				Thread.Sleep(200);
			Assert.True(condition(), "Timed out");
		}

		private static void Run(string command, string args)
		{
			using (Process process = Process.Start(new ProcessStartInfo(command, args) { UseShellExecute = false }))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}
	}
}
