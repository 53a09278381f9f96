/*
 * Checks the stream helpers and the path splitter. A copy must hold every byte whatever the
 * stream's position and however few bytes each Read returns, and a path splits at its last
 * backslash and its last dot.
 */
using System;
using System.IO;
using System.Linq;
using Evmeria.Framework.IO;
using Xunit;

namespace PririVio.Tests.EvmeriaFramework
{
	public class IOTests
	{
		[Fact]
		public void StreamHelper_CopiesTheWholeStreamWhateverItsPosition()
		{
			// 700 bytes, with values wrapping from 255 back to 0.
			byte[] data = Enumerable.Range(0, 700).Select(i => (byte) i).ToArray();
			MemoryStream stream = new MemoryStream(data);
			stream.Position = stream.Length;
			string file = Path.Combine(TestSupport.NewFolder(), "copy.bin");

			StreamHelper.StreamToFile(stream, file);
			Assert.Equal(data, File.ReadAllBytes(file));
			Assert.Equal(data, StreamHelper.StreamToBytes(stream));
			// With reads capped at 256, the 700 bytes arrive as 256, 256 and 188.
			Assert.Equal(data, StreamHelper.StreamToBytes(new ChunkedStream(data)));
		}

		/// <summary>
		/// A stream whose Read, as a network or pipe stream's may, returns fewer bytes than asked for.
		/// </summary>
		private class ChunkedStream : MemoryStream
		{
			public ChunkedStream(byte[] data) : base(data) { }

			public override int Read(byte[] buffer, int offset, int count)
			{
				return base.Read(buffer, offset, Math.Min(count, 256));
			}
		}

		[Fact]
		public void FilePath_SplitsOnTheLastBackslashAndDot()
		{
			FilePath path = new FilePath(@"C:\logs.old\app.2024.log");
			Assert.Equal(@"C:\logs.old", path.Folder);
			Assert.Equal("app.2024.log", path.FileName);
			Assert.Equal("log", path.Extension);
			Assert.Equal(@"C:\logs.old\app.2024.txt", FilePath.ChangeFileExt(path.Value, ".txt"));
		}
	}
}
