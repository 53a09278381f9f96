// An example special-processing DLL for the SFTP Send Service. Put EncryptFieldsProcessor.dll, its
// Evmeria.Framework*.dll and EncryptFieldsProcessor.cfg (an Evmeria.Framework.Encryption config)
// in the service's base directory (the -d: folder under mono-service), and name it in a rule's
// specialProcessing attribute.
using System.IO;
using Evmeria.Framework.Encryption;
using SQLSuiteEventLib;

namespace EncryptFieldsProcessor
{
	/// <summary>
	/// Encrypts the file's fields as the config file kept beside this DLL says.
	/// </summary>
	public class EncryptFields : IReportEventPreprocessor
	{
		public void ProcessFile(string sourceFile, string targetFile, string reportGuid)
		{
			string configFile = Path.ChangeExtension(typeof(EncryptFields).Assembly.Location, ".cfg");
			new Encrypt().File(sourceFile, targetFile, configFile);
		}
	}
}
