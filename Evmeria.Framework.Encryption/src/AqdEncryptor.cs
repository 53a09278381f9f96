/*
 * Copies a text file line by line. On lines containing FieldName=" markers, it replaces the quoted
 * value after each configured field name with its encrypted form. EncryptLine does the rewriting
 * and sends values through the shared EncryptString cache.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace Evmeria.Framework.Encryption
{
    class AqdEncryptor : EncryptorBase
    {
        private const string cFieldStart = "FieldName=\"";

        public AqdEncryptor(encryptAqdType encPrm): base(encPrm) {
        }

        protected override void EncryptFile(string plaintextFilename, string ciphertextFilename) {
            using (TextReader txtReader = File.OpenText(plaintextFilename)) {
                using (TextWriter txtWriter = File.CreateText(ciphertextFilename)) {
                    string ln = txtReader.ReadLine();
                    while (ln != null) {
                        CallBeforeEncryptBlock();
                        txtWriter.WriteLine(EncryptLine(encPrm.EncryptFields, ln));
                        CallAfterEncryptBlock();
                        ln = txtReader.ReadLine();
                    }
                    txtReader.Close();
                    txtWriter.Close();
                }
            }
        }

        private string EncryptLine(List<string> encFieldNames, string ln) {
            // Splitting on the marker leaves each later part starting with a field name. A line
            // without the marker yields one part and is returned unchanged.
            string[] lineParts = Regex.Split(ln, cFieldStart);
            if (lineParts.Length == 1) {
                return ln;
            } else {
                for (int i = 0; i < lineParts.Length; ++i) {
                    string parms = lineParts[i];
                    // are we interested in this tag?
                    foreach (string encFieldName in encFieldNames) {
                        if (parms.StartsWith(encFieldName + "\"")) {
                            // Splitting the part Ssn" Value="123"/> on quotes gives Ssn, then a
                            // space with Value=, then 123, then />. So index 2 is the first quoted
                            // value after the name, and joining with the quote restores the
                            // surrounding text.
                            string[] fragments = lineParts[i].Split(new char[] { '\"' });
                            fragments[2] = EncryptString(fragments[2]);
                            lineParts[i] = string.Join("\"", fragments);
                            // Stops at the first matching name so a part is encrypted only once.
                            break;
                        }
                    }
                }
                return string.Join(cFieldStart, lineParts);
            }
        }


        private encryptAqdType encPrm {
            get {
                return mEncPrm as encryptAqdType;
            }
        }
    }
}
