// Stand-in for the host system's event library SQLSuiteEventLib, which is not here: the interface
// that a special-processing DLL implements for the SFTP Send Service.
namespace SQLSuiteEventLib
{
	public interface IReportEventPreprocessor
	{
		/// <summary>
		/// Reads sourceFile and writes the processed file to targetFile.
		/// </summary>
		void ProcessFile(string sourceFile, string targetFile, string reportGuid);
	}
}
