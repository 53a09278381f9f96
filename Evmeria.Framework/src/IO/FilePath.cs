namespace Evmeria.Framework.IO
{
	/// <summary>
	/// A file path
	/// </summary>
	public class FilePath
	{
		private string mFilePath;

		public FilePath(string filePath)
		{
			mFilePath = filePath;
		}
	
		public string Folder
		{
			get
			{
				// Throws ArgumentOutOfRangeException when the path has no backslash, because
				// LastIndexOf returns -1. For "C:\logs\app.log" this is "C:\logs", with no
				// trailing slash.
				int slash = mFilePath.LastIndexOf(@"\");
				return mFilePath.Substring(0, slash);
			}
		}

		public string FileName
		{
			get
			{
				int slash = mFilePath.LastIndexOf(@"\");
				// With no backslash, slash is -1 and the whole path is returned.
				return mFilePath.Substring(slash+1, mFilePath.Length-slash-1);
			}
		}
	
		public string Extension
		{
			get
			{
				// The result has no leading dot, and only the last dot counts: "a.b.txt" gives
				// "txt". With no dot in the file name, the whole path is returned.
				int dot = mFilePath.LastIndexOf(@".");
				if (dot < mFilePath.LastIndexOf(@"\")) dot = -1;
				return mFilePath.Substring(dot+1, mFilePath.Length-dot-1);
			}
		}

		public string Value
		{
			get
			{
				return mFilePath;
			}
		}

		/// <summary>
		/// ext must include its dot: ("C:\a.txt", ".log") gives "C:\a.log". Throws when the path
		/// has no dot.
		/// </summary>
		public static string ChangeFileExt(string path, string ext)
		{
			int dot = path.LastIndexOf(@".");
			return path.Substring(0, dot) + ext;
		}
	}
}
