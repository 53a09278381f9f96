using System;
using System.Security.Cryptography;
using System.Text;

namespace Evmeria.Framework.Messaging
{
	public class Md5Sum
	{
		/// <summary>
		/// The MD5 of the text's UTF-8 bytes, as a Guid.
		/// </summary>
		public static Guid GetMd5SumAsGuid(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}
	}
}
