/*
 * Shared driver for the file encryptors. Encrypt first checks that the settings still give the
 * same output by encrypting a fixed text and comparing a check derived through Md5Sum with the
 * stored one. It then creates the output folder, raises the before and after events around the
 * subclass's EncryptFile, and writes a ciphertext-to-plaintext map when a map file name is set.
 * Subclasses send every value through EncryptString, whose cache also feeds the map. Any event
 * handler can stop the run, which deletes a partly written output and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evmeria.Framework.Messaging;

namespace Evmeria.Framework.Encryption
{
    /// <summary>
    /// Base class for the file encryptors.
    /// </summary>
    abstract class EncryptorBase
    {
        // Plaintext to be used for encryption check.
        private const string cStandardText = "Hwaet! We gar-Dena in geardagum, theodcyninga thrym gefrunon";
        
        protected encryptType mEncPrm;
        protected EncryptionEngine mEngine;
        /// <summary>
        /// Plaintext-to-ciphertext cache for this instance. It is never cleared, so values from
        /// earlier Encrypt calls appear in later maps.
        /// </summary>
        protected Dictionary<string, string> mPlain2CipherMap;

        abstract protected void EncryptFile(string plaintextFilename, string ciphertextFilename);

        public EncryptorBase(encryptType encPrm) {
            if (encPrm == null) {
                throw new ArgumentNullException("encPrm");
            }
            mEncPrm = encPrm;
            mEngine = new EncryptionEngine(encPrm.Key, encPrm.IV, encPrm.Format);
            mPlain2CipherMap = new Dictionary<string, string>();
        }

        public void Encrypt(string plaintextFilename, string ciphertextFilename) {
            // The check is formatted as 32 upper-case hex digits without dashes, the same form
            // kept in CheckString.
            string sCheck = Md5Sum.GetMd5SumAsGuid(mEngine.Encrypt(cStandardText)).ToString("N").ToUpper();
            if (mEncPrm.CheckString != null) {
                if( !mEncPrm.CheckString.Equals(sCheck)) {
                    throw new InvalidOperationException("Encryption settings have changed since last run.");
                }
            } else {
                // With no stored check, the first run records it on the settings object. A later
                // run on that object with a changed key, IV or format then fails the comparison
                // above.
                mEncPrm.CheckString = sCheck;
            }

            // The output folder is made before any event fires, so it can remain even if the run
            // is aborted.
            CreateFolder(ciphertextFilename);
            try {
                this.CallBeforeEncrypt();
                EncryptFile(plaintextFilename, ciphertextFilename);
                this.CallAfterEncrypt();
                // The map is written only after EncryptFile and the after event succeed, so an
                // aborted run writes no map.
                if (CreateMap()) {
                    SaveMap();
                }
            } catch( EncryptionAbortedException ea ) {
                // If a file has been partly written, remove it
                if( File.Exists( ciphertextFilename ) ) {
                    File.Delete( ciphertextFilename );
                }
                throw ea;
            }
        }

        #region Events

        public event EncryptionEvent BeforeEncrypt;
        public event EncryptionEvent AfterEncrypt;
        public event EncryptionEvent BeforeEncryptBlock;
        public event EncryptionEvent AfterEncryptBlock;
        #endregion
        #region Event invocation
        private void CallBeforeEncrypt() {
            // All handlers of a multicast event share this one flag by reference. A later handler
            // sees, and can overwrite, an earlier handler's choice.
            bool continueEncryption = true;
            if (BeforeEncrypt != null) {
                BeforeEncrypt(this, ref continueEncryption);
            }
            if( ! continueEncryption ) {
                throw new EncryptionAbortedException();
            }
        }

        private void CallAfterEncrypt() {
            bool continueEncryption = true;
            if (AfterEncrypt != null) {
                AfterEncrypt(this, ref continueEncryption);
            }
            if (!continueEncryption) {
                throw new EncryptionAbortedException();
            }
        }

        protected void CallBeforeEncryptBlock() {
            bool continueEncryption = true;
            if (BeforeEncryptBlock != null) {
                BeforeEncryptBlock(this, ref continueEncryption);
            }
            if (!continueEncryption) {
                throw new EncryptionAbortedException();
            }
        }

        protected void CallAfterEncryptBlock()
        {
            bool continueEncryption = true;
            if (AfterEncryptBlock != null)
            {
                AfterEncryptBlock(this, ref continueEncryption);
            }
            if (!continueEncryption)
            {
                throw new EncryptionAbortedException();
            }
        }
        #endregion
        #region CreateMap
        /// <summary>
        /// Does the user-defined file information allow for a mapping?
        /// </summary>
        /// <returns></returns>
        private bool CreateMap() {
            Boolean bCreateMapCheck = false;
            // A name with no file part, such as a path ending in a directory separator, gives no
            // map.
            if (mEncPrm.MapFilename.Length > 0) {
                string sdir = Path.GetFullPath(mEncPrm.MapFilename);
                string sfile = Path.GetFileName(mEncPrm.MapFilename);
                if ((sdir != string.Empty) && (sfile != string.Empty)) {
                    bCreateMapCheck = true; //turn on variable if both folder and filename have been populated
                }
            }
            return bCreateMapCheck;
        }
        #endregion

        private void CreateFolder(string path) {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Write out the plaintext to ciphertext mapping.
        /// </summary>
        private void SaveMap() {
            if (mEncPrm.MapFilename != string.Empty) {
                CreateFolder(mEncPrm.MapFilename);
                using (TextWriter txtWriter = File.CreateText(mEncPrm.MapFilename)) {
                    // Each row lists the ciphertext first, then the plaintext.
                    txtWriter.WriteLine("ciphertext,plaintext");
                    foreach (KeyValuePair<string, string> kvp in mPlain2CipherMap) {
                        string plaintext = kvp.Key;
                        string ciphertext = kvp.Value;
                        // A plaintext holding a comma or quote is quoted, as in the CSV it came from.
                        txtWriter.WriteLine(string.Format(plaintext.IndexOfAny(new char[] { ',', '"' }) < 0 ? "{0},{1}" : "{0},\"{1}\"", ciphertext, plaintext));
                    }
                    txtWriter.Close();
                }
            }
        }

        protected string EncryptString(string plaintext) {
            string ciphertext;
            // Repeated plaintexts reuse the first ciphertext, so each distinct value is encrypted
            // once and appears once in the map.
            if (mPlain2CipherMap.ContainsKey(plaintext)) {
                ciphertext = mPlain2CipherMap[plaintext];
            } else {
                ciphertext = mEngine.Encrypt(plaintext);
                //Add mapping
                mPlain2CipherMap.Add(plaintext, ciphertext);
            }
            return ciphertext;
        }
    }
}
