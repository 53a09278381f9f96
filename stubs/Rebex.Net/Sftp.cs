// Stand-in for Rebex SFTP, a paid library that needs a licence key. It holds the members the SFTP
// Send Service calls and hands on to SSH.NET's SftpClient for the real transfer.
using System.IO;
using Renci.SshNet;

namespace Rebex.Net
{
	public class SftpSettings
	{
		public bool UseLargeBuffers { get; set; }
	}

	public class Sftp
	{
		private string mHost;
		private int mPort;
		private SftpClient mClient;

		public SftpSettings Settings { get; } = new SftpSettings();

		/// <summary>
		/// SSH.NET connects and authenticates in one step, so this keeps the address and Login opens
		/// the session.
		/// </summary>
		public void Connect(string host, int port)
		{
			mHost = host;
			mPort = port;
		}

		public void Login(string user, string password)
		{
			mClient = new SftpClient(mHost, mPort, user, password);
			if (Settings.UseLargeBuffers) mClient.BufferSize = 256 * 1024;
			mClient.Connect();
		}

		/// <summary>
		/// Returns the bytes sent.
		/// </summary>
		public long PutFile(string localPath, string remotePath)
		{
			using (FileStream file = File.OpenRead(localPath))
			{
				mClient.UploadFile(file, remotePath);
				return file.Length;
			}
		}

		public void Disconnect()
		{
			mClient.Disconnect();
			mClient.Dispose();
		}
	}
}
