using System;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Evmeria.Framework.Diagnostics;
using Evmeria.Framework.Messaging;

namespace Evmeria.Framework.Encryption
{
    /// <summary>
    /// <para>
    /// The Encrypt class can encrypt a string or a file, based on the content of a
    /// plain-text config file.
    /// </para>
    /// </summary>
    /// <example>
    /// <para>In this example, the file provided will be encrypted.</para>
    /// <para>new Encrypt().File(@"C:\temp\Test.txt", @"C:\temp\test.enc",
    /// @"c:\temp\test.cfg");</para>
    /// </example>
    public class Encrypt
    {
        private apfEncryption mConfig = null;

        #region Event Initialization

        /// <summary>
        /// <para>Occurs before an encryption is about to begin, in File function .</para>
        /// </summary>
        public event EncryptionEvent BeforeEncrypt;

        /// <summary>
        /// <para>Occurs after an encryption process is completed, in File function .</para>
        /// </summary>
        public event EncryptionEvent AfterEncrypt;

        /// <summary>
        /// <para>Occurs before an encryption block is about to begin, in Encrypt function .</para>
        /// </summary>
        public event EncryptionEvent BeforeEncryptBlock;

        /// <summary>
        /// <para>Occurs after an encryption block is completed (which encrypts), in Encrypt function .</para>
        /// </summary>
        public event EncryptionEvent AfterEncryptBlock;

        #endregion

        #region Event Invocation

        private void CallBeforeEncrypt(
            object sender,
            ref bool continueEncryption ) {
            if (BeforeEncrypt != null) {
                BeforeEncrypt(this, ref continueEncryption);
            }
        }

        private void CallAfterEncrypt(
            object sender,
            ref bool continueEncryption) {
            if (AfterEncrypt != null) {
                AfterEncrypt(this, ref continueEncryption);
            }
        }

        private void CallBeforeEncryptBlock(
            object sender,
            ref bool continueEncryption ) {
            if (BeforeEncryptBlock != null) {
                BeforeEncryptBlock(this, ref continueEncryption);
            }
        }

        private void CallAfterEncryptBlock(
            object sender,
            ref bool continueEncryption) {
            if (AfterEncryptBlock != null) {
                AfterEncryptBlock(this, ref continueEncryption);
            }
        }

        #endregion

        #region EncryptString

        /// <summary>
        /// Used to encrypt a simple string value.<br />
        /// (Uses a deterministic encryption engine.)
        /// </summary>
        /// <param name="value">value to encrypt</param>
        /// <univseq>100</univseq>
        public string EncryptString(
            string value,
            string key,
            string iv,
            string format) {
            var encEngine = new EncryptionEngine(key, iv, format);

            return encEngine.Encrypt(value);
        }

        #endregion

        #region File
        /// <summary>
        /// <para>
        /// The File function performs Encryption for the file name specified.<br/>
        /// It will error if the file does not exist. e.g.<br/>
        /// File(@"C:\temp\Test.txt", @"C:\temp\test.enc", @"c:\temp\test.cfg");
        /// </para>
        /// </summary>
        /// <param name="plaintextFilename">The file to be encrypted. The path and file name
        /// must be valid, because the File.OpenText function is used.</param>
        /// <param name="ciphertextFilename">The file to receive the encrypted data. The path
        /// must be valid, and the file must be writeable, because the File.Create function is
        /// used.</param>
        /// <param name="configFilename">The Encryption configuration file (which contains the
        /// enKey, enSalt, Format, FirstRow, and Columns items).</param>
        /// <example>
        /// <code>
        /// private void CallEncryption ( )
        /// {
        ///    new Encrypt ( ).File (@"C:\temp\Test.txt", @"C:\temp\test.enc",
        ///    @"c:\temp\test.cfg");
        /// }
        /// </code>
        /// </example>
        public void File(string plaintextFilename, string ciphertextFilename,
            string configFilename) {
            Logging.LogEnterMethod(this, "Encrypt.File");
            try {
                Logging.LogVariable(this, "plaintextFilename", plaintextFilename);
                Logging.LogVariable(this, "ciphertextFilename", ciphertextFilename);
                Logging.LogVariable(this, "configFilename", configFilename);

                if (!System.IO.File.Exists(plaintextFilename)) {
                    throw new FileNotFoundException(
                        string.Format("Plaintext file not found [{0}]", plaintextFilename), plaintextFilename);
                }
                if (!System.IO.File.Exists(configFilename)) {
                    throw new FileNotFoundException(
                        string.Format("Config file not found [{0}]", configFilename), configFilename);
                }

                InitConfig(configFilename);
                var config = GetConfig(plaintextFilename);
                var encryptor = GetEncryptor(config);

                // add event handlers
                encryptor.BeforeEncrypt += new EncryptionEvent(CallBeforeEncrypt);
                encryptor.BeforeEncryptBlock += new EncryptionEvent(CallBeforeEncryptBlock);
                encryptor.AfterEncryptBlock += new EncryptionEvent(CallAfterEncryptBlock);
                encryptor.AfterEncrypt += new EncryptionEvent(CallAfterEncrypt);

                if (System.IO.File.Exists(ciphertextFilename)) {
                    System.IO.File.Delete(ciphertextFilename);
                }

                try {
                    encryptor.Encrypt(plaintextFilename, ciphertextFilename);
                    SaveConfigWithKey(configFilename, config);
                    if (!System.IO.File.Exists(ciphertextFilename))
                        throw new FileNotFoundException(
                        string.Format("Ciphertext file not found [{0}]", ciphertextFilename), ciphertextFilename);

                    // delete the source file if it is so marked.
                    if (config.DeleteSourceFile &&
                        System.IO.File.Exists(plaintextFilename)) {
                        System.IO.File.Delete(plaintextFilename);
                    }
                } catch( EncryptionAbortedException ) {
                    Logging.LogWarning(this, "Encryption aborted");
                }
            } finally {
                Logging.LogExitMethod(this, "Encrypt.File");
            }
        }//End File

        public void File(
            string plaintextFilename,
            string ciphertextFilename,
            apfEncryption resourceConfig,
            string configFilename) {
            Logging.LogEnterMethod(this, "Encrypt.File");
            try {
                Logging.LogVariable(this, "plaintextFilename", plaintextFilename);
                Logging.LogVariable(this, "ciphertextFilename", ciphertextFilename);

                if (!System.IO.File.Exists(plaintextFilename)) {
                    throw new FileNotFoundException(
                        string.Format("Plaintext file not found [{0}]", plaintextFilename), plaintextFilename);
                }

                if ((resourceConfig.Items == null) || resourceConfig.Items.Count == 0) {
                    throw new InvalidOperationException(
                        "Invalid or no configuration detected in resource");
                }

                mConfig = resourceConfig;
                var config = GetConfig(plaintextFilename);
                var encryptor = GetEncryptor(config);

                // add event handlers
                encryptor.BeforeEncrypt += new EncryptionEvent(CallBeforeEncrypt);
                encryptor.BeforeEncryptBlock += new EncryptionEvent(CallBeforeEncryptBlock);
                encryptor.AfterEncryptBlock += new EncryptionEvent(CallAfterEncryptBlock);
                encryptor.AfterEncrypt += new EncryptionEvent(CallAfterEncrypt);

                // clear existing file
                if (System.IO.File.Exists(ciphertextFilename)) {
                    System.IO.File.Delete(ciphertextFilename);
                }

                try {
                    encryptor.Encrypt(plaintextFilename, ciphertextFilename);
                    SaveConfig(configFilename, config);
                    if (!System.IO.File.Exists(ciphertextFilename)) {
                        throw new FileNotFoundException(
                            string.Format("Ciphertext file not found [{0}]", ciphertextFilename), ciphertextFilename);
                    }

                    // delete the source file if it is so marked.
                    if (config.DeleteSourceFile &&
                        System.IO.File.Exists(plaintextFilename)) {
                        System.IO.File.Delete(plaintextFilename);
                    }
                } catch( EncryptionAbortedException ) {
                    Logging.LogWarning( this, "Encryption aborted" );
                }
            } finally {
                Logging.LogExitMethod(this, "Encrypt.File");
            }
        }//End File

        #endregion

        private void InitConfig(string configFilename) {
            string configXml = System.IO.File.ReadAllText(configFilename);
            mConfig = XmlSerializer.Deserialize(configXml, typeof(apfEncryption)) as apfEncryption;
        }

        private void InitConfig(object config) {
            string configXml = XmlSerializer.Serialize(config);
            mConfig = XmlSerializer.Deserialize(configXml, typeof(apfEncryption)) as apfEncryption;
        }

        private void SaveConfig(string configFilename) {
            string xml = XmlSerializer.Serialize(mConfig);
            System.IO.File.WriteAllText(configFilename, xml);
        }

        /// <summary>
        /// Removes the key and salt tags from the configuration entry and writes it
        /// to the configuration file.
        /// </summary>
        /// <param name="configFilename"></param>
        /// <param name="encConfig"></param>
        private void SaveConfig(string configFilename, encryptType encConfig) {
            string xml = string.Empty;
            XmlDocument domEnc = new XmlDocument();
            try {
                string originalConfigXml = XmlSerializer.Serialize(encConfig);
                //get rid of <xml ... > tag
                originalConfigXml = originalConfigXml.Remove(0, originalConfigXml.IndexOf("<"));

                XmlNamespaceManager ns = new XmlNamespaceManager(domEnc.NameTable);
                ns.AddNamespace("apf", "http://evmeria-medical.com/services");

                domEnc.LoadXml(originalConfigXml);

                foreach (XmlNode nodeKey in domEnc.SelectNodes("//apf:key", ns)) {
                    nodeKey.ParentNode.RemoveChild(nodeKey);
                }
                foreach (XmlNode nodeKey in domEnc.SelectNodes("//apf:salt", ns)) {
                    nodeKey.ParentNode.RemoveChild(nodeKey);
                }
            }
            finally {
                if (domEnc.SelectNodes("//key").Count == 0 && domEnc.SelectNodes("//salt").Count == 0) {
                    xml = XmlSerializer.Serialize(domEnc);
                    System.IO.File.WriteAllText(configFilename, xml);
                }
            }
        }

        private void SaveConfigWithKey(string configFilename, encryptType encConfig) {
            string xml = string.Empty;
            XmlDocument domEnc = new XmlDocument();
            try {
                string originalConfigXml = XmlSerializer.Serialize(mConfig);
                //get rid of <xml ... > tag
                originalConfigXml = originalConfigXml.Remove(0, originalConfigXml.IndexOf("<"));

                XmlNamespaceManager ns = new XmlNamespaceManager(domEnc.NameTable);
                ns.AddNamespace("apf", "http://evmeria-medical.com/services");

                domEnc.LoadXml(originalConfigXml);

                foreach (XmlNode nodeKey in domEnc.SelectNodes("//apf:salt", ns)) {
                    if (nodeKey.InnerText == "<DEFAULT_SALT_PLACEHOLDER>") {
                        nodeKey.ParentNode.RemoveChild(nodeKey);
                    }
                }
            } finally {
                xml = XmlSerializer.Serialize(domEnc);
                System.IO.File.WriteAllText(configFilename, xml);
            }
        }

        private encryptType GetConfig(string plaintextFilename) {
            foreach (encryptType entry in mConfig.Items) {
                if (plaintextFilename.Equals(entry.FileName)) {
                    return entry;
                }
            }
            foreach (encryptType entry in mConfig.Items) {
                if (plaintextFilename.EndsWith(entry.FileName)) {
                    return entry;
                }
            }
            throw new ArgumentException(
                string.Format("Encryption configuration not found for {0}", plaintextFilename));
        }

        private EncryptorBase GetEncryptor(encryptType encPrm) {
            if (encPrm is encryptCsvType) {
                // file type csv
                return new CsvEncryptor(encPrm as encryptCsvType);
            } else if (encPrm is encryptAqdType) {
                // file type aqd
                return new AqdEncryptor(encPrm as encryptAqdType);
            }
            throw new ArgumentOutOfRangeException("encPrm",
                string.Format("Configuration error. Unknown encryptType {0}",
                encPrm.GetType().Name));
        }
    }
}
