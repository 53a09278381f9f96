/*
 * Checks field encryption in two forms. A single value is encrypted with AES or hashed with salted
 * SHA. Whole files have chosen CSV columns or AQD row values replaced by ciphertext, under rules
 * read from an XML config or built in code. A file run also writes a check string into the config,
 * and later runs refuse the file if the settings no longer match it. Handlers may stop a run
 * before or after encryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using Evmeria.Framework.Diagnostics;
using Evmeria.Framework.Encryption;
using Xunit;

namespace PririVio.Tests.EvmeriaFrameworkEncryption
{
	public class EncryptTests
	{
		/// <summary>
		/// 32 ASCII characters give a 32-byte AES key, and the 16-character salt gives a 16-byte
		/// IV.
		/// </summary>
		private const string cKey = "0123456789ABCDEF0123456789abcdef";
		private const string cSalt = "FEDCBA9876543210";

		/// <summary>
		/// The last argument picks the method; "X" gives AES output written as hex.
		/// </summary>
		private static string Enc(string value, string salt = cSalt)
		{
			return new Encrypt().EncryptString(value, cKey, salt, "X");
		}

		private static string WriteConfig(string folder, string entries)
		{
			string config = Path.Combine(folder, "encrypt.cfg");
			File.WriteAllText(config, "<apfEncryption xmlns=\"http://evmeria-medical.com/services\">" + entries + "</apfEncryption>");
			return config;
		}

		[Fact]
		public void EncryptString_AesShaAndSha256_AndRefusesKeysNotOf32Characters()
		{
			byte[] cipher;
			using (Aes aes = Aes.Create())
			{
				aes.Key = Encoding.ASCII.GetBytes(cKey);
				aes.IV = Encoding.ASCII.GetBytes(cSalt);
				byte[] plain = Encoding.UTF8.GetBytes("123 456 7890");
				cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			}
			// Each byte is written by ToString("X") with no padding, so 0x0A becomes "A" rather
			// than "0A".
			Assert.Equal(string.Concat(cipher.Select(b => b.ToString("X"))), Enc("123 456 7890"));

			// The hash input is the key, the salt and the value joined in that order.
			byte[] salted = Encoding.UTF8.GetBytes(cKey + cSalt + "123 456 7890");
			Assert.Equal(BitConverter.ToString(SHA512.Create().ComputeHash(salted)).Replace("-", ""),
				new Encrypt().EncryptString("123 456 7890", cKey, cSalt, "SHA"));
			Assert.Equal(BitConverter.ToString(SHA256.Create().ComputeHash(salted)).Replace("-", ""),
				new Encrypt().EncryptString("123 456 7890", cKey, cSalt, "SHA256"));

			// A 5-character key is refused.
			Assert.Throws<ArgumentException>(() => new Encrypt().EncryptString("x", "short", cSalt, "X"));
		}

		[Fact]
		public void File_CsvByName_KeepsHeaderWritesMapAndGuardsLaterRunsWithCheckString()
		{
			string folder = TestSupport.NewFolder();
			string plain = Path.Combine(folder, "patients.csv");
			string cipher = Path.Combine(folder, "out", "patients.enc");
			string map = Path.Combine(folder, "patients.map");
			// Ann and Cy share the value 123, which shows that equal values give equal ciphertext.
			File.WriteAllLines(plain, new[] { "\"Name\",\"NHS\",\"Age\"", "\"Ann\",\"123\",\"40\"", "\"Bob\",\"456\",\"50\"", "\"Cy\",\"123\",\"60\"" });
			string config = WriteConfig(folder, "<encryptCsv fileName=\"patients.csv\"><key>" + cKey + "</key><salt>" + cSalt +
				"</salt><mapFilename>" + map + "</mapFilename><encryptFieldsByName><field>NHS</field></encryptFieldsByName></encryptCsv>" +
				"<encryptAqd fileName=\"other.aqd\"><key>" + cKey + "</key><salt></salt><encryptFields><field>NHS</field></encryptFields></encryptAqd>");

			new Encrypt().File(plain, cipher, config);
			Assert.Equal(new[] { "\"Name\",\"NHS\",\"Age\"", "\"Ann\",\"" + Enc("123") + "\",\"40\"", "\"Bob\",\"" + Enc("456") + "\",\"50\"", "\"Cy\",\"" + Enc("123") + "\",\"60\"" },
				File.ReadAllLines(cipher));
			// The map lists each distinct value once, in first-seen order, under a
			// ciphertext,plaintext header.
			Assert.Equal(new[] { "ciphertext,plaintext", Enc("123") + ",123", Enc("456") + ",456" }, File.ReadAllLines(map));
			Assert.Contains("<checkString>", File.ReadAllText(config));
			// The config is rewritten in place with the check string, and entries for other files
			// are kept.
			Assert.Contains("fileName=\"other.aqd\"", File.ReadAllText(config));

			new Encrypt().File(plain, cipher, config);
			// Upper-casing the key changes its lower-case half, abcdef to ABCDEF, so the stored
			// check string no longer matches; the unchanged second run just before this passes.
			File.WriteAllText(config, File.ReadAllText(config).Replace(cKey, cKey.ToUpper()));
			InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => new Encrypt().File(plain, cipher, config));
			Assert.Equal("Encryption settings have changed since last run.", refused.Message);

			Assert.Throws<FileNotFoundException>(() => new Encrypt().File(plain + ".missing", cipher, config));
			Assert.Throws<FileNotFoundException>(() => new Encrypt().File(plain, cipher, config + ".missing"));
		}

		[Fact]
		public void File_CsvByIndex_EncryptsFromFirstRow()
		{
			string folder = TestSupport.NewFolder();
			string plain = Path.Combine(folder, "extract.csv");
			// With firstRow 1, row 0 is copied untouched; later rows come out with every field
			// quoted and embedded quotes still doubled.
			File.WriteAllLines(plain, new[] { "title line", "a,b,c", "d,\"e \"\"x\"\"\",f" });
			string config = WriteConfig(folder, "<encryptCsv fileName=\"extract.csv\"><key>" + cKey + "</key><salt>" + cSalt +
				"</salt><firstRow>1</firstRow><encryptFieldsByIndex><field>0</field><field>2</field></encryptFieldsByIndex></encryptCsv>");

			new Encrypt().File(plain, plain + ".enc", config);
			Assert.Equal(new[] { "title line", "\"" + Enc("a") + "\",\"b\",\"" + Enc("c") + "\"", "\"" + Enc("d") + "\",\"e \"\"x\"\"\",\"" + Enc("f") + "\"" },
				File.ReadAllLines(plain + ".enc"));
		}

		[Fact]
		public void File_Aqd_EncryptsNamedFieldsWithTheResourceIVWhenSaltIsEmpty()
		{
			string folder = TestSupport.NewFolder();
			string plain = Path.Combine(folder, "report.aqd");
			// NHSCount is left alone, so a field is matched by its whole name, and a line with no
			// rows is copied as it is.
			File.WriteAllLines(plain, new[] { "<Row FieldName=\"NHS\" Value=\"123\" /><Row FieldName=\"NHSCount\" Value=\"40\" />", "no fields" });
			string config = WriteConfig(folder, "<encryptAqd fileName=\"report.aqd\"><key>" + cKey +
				"</key><salt></salt><encryptFields><field>NHS</field></encryptFields></encryptAqd>");

			new Encrypt().File(plain, plain + ".enc", config);
			// With an empty salt the IV is the resource string named IV, so the expected value is
			// encrypted with that string.
			string iv = new ResourceManager("Evmeria.Framework.Encryption.Resource.ResourceEnc",
				Assembly.Load("Evmeria.Framework.Encryption.Resource")).GetString("IV");
			Assert.Equal(new[] { "<Row FieldName=\"NHS\" Value=\"" + Enc("123", iv) + "\" /><Row FieldName=\"NHSCount\" Value=\"40\" />", "no fields" },
				File.ReadAllLines(plain + ".enc"));
		}

		private static apfEncryption ResourceConfig(bool deleteSourceFile)
		{
			// Encrypts field index 1 of data.csv, with rules built in code rather than read from a
			// file.
			encryptCsvType entry = new encryptCsvType { FileName = "data.csv", Key = cKey, IV = cSalt, DeleteSourceFile = deleteSourceFile };
			entry.Item = new encryptCsvTypeEncryptFieldsByIndex(new List<int> { 1 });
			return new apfEncryption(new List<encryptType> { entry });
		}

		[Fact]
		public void File_InMemoryConfig_SavesConfigWithoutKeyAndSaltAndDeletesSource()
		{
			string folder = TestSupport.NewFolder();
			string plain = Path.Combine(folder, "data.csv");
			string config = Path.Combine(folder, "saved.cfg");
			File.WriteAllText(plain, "x,secret\n");
			Logging.LogWriterList.Clear();
			Logging.LogWriterList.Add(new TextFileLogWriter(folder + "/log.log", Logging.Level.Debug));

			new Encrypt().File(plain, plain + ".enc", ResourceConfig(true), config);
			// The plaintext must not reach the log, even at Debug level.
			Assert.DoesNotContain("secret", File.ReadAllText(folder + "/log.log"));
			Assert.Equal("\"x\",\"" + Enc("secret") + "\"", File.ReadAllText(plain + ".enc").Trim());
			// DeleteSourceFile removes the plaintext input once it has been encrypted.
			Assert.False(File.Exists(plain));
			string saved = File.ReadAllText(config);
			Assert.Contains("<checkString>", saved);
			Assert.DoesNotContain(cKey, saved);
			Assert.DoesNotContain(cSalt, saved);
		}

		[Fact]
		public void File_HandlerThatStopsTheRun_LeavesNoCipherFile()
		{
			string folder = TestSupport.NewFolder();
			string plain = Path.Combine(folder, "data.csv");
			File.WriteAllText(plain, "x,secret\n");

			Encrypt before = new Encrypt();
			// The handler gets a ref flag, and setting it to false stops the run before any cipher
			// file exists.
			before.BeforeEncrypt += (object sender, ref bool continueEncryption) => continueEncryption = false;
			before.File(plain, plain + ".enc", ResourceConfig(false), Path.Combine(folder, "saved.cfg"));
			Assert.False(File.Exists(plain + ".enc"));

			Encrypt after = new Encrypt();
			// Stopping from the after-encryption handler also leaves no cipher file.
			after.AfterEncrypt += (object sender, ref bool continueEncryption) => continueEncryption = false;
			after.File(plain, plain + ".enc", ResourceConfig(false), Path.Combine(folder, "saved.cfg"));
			Assert.False(File.Exists(plain + ".enc"));
		}
	}
}
