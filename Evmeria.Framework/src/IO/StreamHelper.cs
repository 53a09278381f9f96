/*
 * Copies a stream's whole content, from position 0, either into a file or into a byte array. Both
 * methods rewind the stream first, so it must support seeking and setting its position.
 */
using System;
using System.IO;

namespace Evmeria.Framework.IO
{
	public class StreamHelper
	{
		public static void StreamToFile(Stream aStream, string aFilePath)
		{
			// FileMode.Create replaces an existing file, so earlier content at that path is lost.
			FileStream newFile = new FileStream(aFilePath, FileMode.Create);
			try
			{
				int chunkSize = 256;
				byte[] buffer = new byte[chunkSize];
				aStream.Position = 0;
				// Copies in 256-byte chunks until Read returns 0, which marks the end of the
				// stream.
				int bytesRead = aStream.Read(buffer, 0, chunkSize);
				while (bytesRead > 0)
				{
					newFile.Write(buffer, 0, bytesRead);
					bytesRead = aStream.Read(buffer, 0, chunkSize);
				}
			}
			finally
			{
				newFile.Close();
			}
		}
		
		public static byte[] StreamToBytes(Stream aStream)
		{
			// The array is sized from Length, so the whole stream is held in memory at once.
			byte[] bytes = new byte[aStream.Length];
			aStream.Position = 0;
			// Read may return fewer bytes than asked for, so reads go on until the array is full.
			int offset = 0;
			int bytesRead = aStream.Read(bytes, 0, Convert.ToInt32(aStream.Length));
			while (bytesRead > 0)
			{
				offset += bytesRead;
				bytesRead = aStream.Read(bytes, offset, bytes.Length - offset);
			}

			return bytes;
		}
	}
}
