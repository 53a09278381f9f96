/*
 * Turns single strings into repeatable text for one key and format. The constructor checks the
 * key, takes the IV from the caller or a resource assembly, and builds one Rijndael encryptor.
 * Encrypt then either hashes key, salt and value joined together with SHA-512 or SHA-256, or
 * encrypts the value and writes each cipher byte with the format string. The same input with the
 * same settings gives the same output.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;
using System.Resources;

namespace Evmeria.Framework.Encryption
{
    /// <summary>
    /// Summary description for EncryptionEngine.
    /// </summary>
    class EncryptionEngine
    {
        //AES rijndael encryption key long string required because it is deterministic. Must be 32 bytes
        private string encKey = "";

        /// <summary>
        /// Holds the iv as passed to the constructor, before any resource lookup, and is prefixed
        /// to values in both hash routines.
        /// </summary>
        private string encSalt = "";

        private const int cMinLength = 1;
        /// <summary>
        /// Required key length in characters; ASCII encoding makes 32 characters a 32-byte, 256-bit
        /// key.
        /// </summary>
        private const int cKeyLength = 32;

        // EncryptionRoutine format value
        private string sFormat = "X";
        private System.Security.Cryptography.Rijndael mAES;
        private System.Text.Encoding mEncoding;
        private ICryptoTransform mEncryptor;

        public EncryptionEngine(string key, string iv, string format)
        {
            encKey = key;
            encSalt = iv;
            // An empty iv falls back to the IV string in the resource assembly. If that also
            // yields an empty string, the check below throws.
            if( iv == string.Empty) {
                Assembly asm = Assembly.Load("Evmeria.Framework.Encryption.Resource");
                ResourceManager mgr = new ResourceManager("Evmeria.Framework.Encryption.Resource.ResourceEnc", asm);
                iv = mgr.GetString("IV");
            }
            sFormat = format;
            if (iv == string.Empty ) {
                throw new ArgumentException("Required resource assembly not found or incorrect value provided","Initialization Vector");
            }
            if( key.Length != cKeyLength ) {
                throw new ArgumentException("Invalid key length", "key");
            }
            
            // create SymmetricAESAlg
            // create encrypter.
            mEncoding = new ASCIIEncoding();
            mAES = new RijndaelManaged();

            // The IV string is ASCII-encoded as well, so its length in characters is its length in
            // bytes.
            mAES.IV = mEncoding.GetBytes(iv);
            mAES.Key = mEncoding.GetBytes(key);
            
            // One encryptor is made here and reused by every EncryptionRoutine call.
            mEncryptor = mAES.CreateEncryptor(mAES.Key, mAES.IV);
        }

        public string Encrypt(string value) {
            // An empty value gives an empty result without hashing or encrypting.
            if (value.Length < cMinLength) {
                return string.Empty;
            }

            string s = string.Empty;

            // SHA selects SHA-512 and SHA256 selects SHA-256. Any other format, including the
            // default X, means Rijndael encryption, with the format applied to each byte.
            if (sFormat == "SHA") {
                s = SHARoutine(value, s);
            }
            else if (sFormat == "SHA256") {
                s = SHA256Routine(value, s);
            }
            else {
                s = EncryptionRoutine(value, s);
            }

            return s;
        }


        #region SHA 256

        /// <summary>
        /// <remarks>Produce hash using SHA-256 algorithm. </remarks>
        /// <overview>
        ///     <para>Uses the SHA-256 algorithm to produce a hexadecimal string for the provided encKey in constants. </para>
        /// </overview>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private string SHA256Routine(string value, string s) {
            byte[] data = null;

            value = encKey + encSalt + value;

            data = System.Text.Encoding.UTF8.GetBytes(value);

            using (SHA256 sha256 = new SHA256Managed()) {
                data = sha256.ComputeHash(data);
                // 32 hash bytes at two upper-case hex digits each give a 64-character result,
                // appended to s.
                for (int i = 0; i < data.Length; i++) {
                    s += data[i].ToString("X2");
                }
            }
            return s;
        }

        #endregion

        #region SHA 512

        /// <summary>
        /// <remarks>Produce hash using SHA-512 algorithm. </remarks>
        /// <overview>
        ///     <para>Uses the SHA-512 algorithm to produce a hexadecimal string for the provided encKey in constants. </para>
        /// </overview>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private string SHARoutine(string value, string s) {
            byte[] data = null;

            value = encKey + encSalt + value;

            data = System.Text.Encoding.UTF8.GetBytes(value);

            using (var sha512 = new SHA512Managed()) {
                // The 64-byte SHA-512 hash gives 128 hex characters.
                data = sha512.ComputeHash(data);
                for (int i = 0; i < data.Length; i++) {
                    s += data[i].ToString("X2");
                }
            }

            return s;
        }

        #endregion
        /// <summary>
        /// <remarks>Method that performs EncryptionRoutine.</remarks>
        /// </summary>
        /// <param name="value">the string you would like to encrypt</param>
        /// <param name="outString">the return string, if there is any</param>
        /// <returns></returns>
        private string EncryptionRoutine(string value, string outString)
        {
            MemoryStream ms = null;
            try {
                // encryptor transform
                ms = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, mEncryptor, CryptoStreamMode.Write)) {
                    using (StreamWriter sw = new StreamWriter(cs)) {
                        sw.Write(value);
                    }
                }
            } finally {
                if (mAES != null) {
                    mAES.Clear();
                }
            }

            var cipher = ms.ToArray();

            for (var i = 0; i < cipher.Length; i++) {
                // Each byte is formatted on its own with sFormat. With X, byte 255 gives FF and
                // byte 10 gives A, with no padding.
                outString += cipher[i].ToString(sFormat);
            }
            return outString;
        }
    }
}
