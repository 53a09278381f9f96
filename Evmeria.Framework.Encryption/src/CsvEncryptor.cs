/*
 * Encrypts chosen columns of a delimited text file row by row. The row at FirstRow decides the
 * columns. When fields are given by name, that row is a header: the positions of matching columns
 * are collected and the header is written unchanged. When fields are given by index, that row is a
 * data row and the configured positions are used as given. Rows before FirstRow are copied
 * untouched, later rows go through EncryptLine, and each row is framed by the base class block
 * events.
 */
using System;
using System.Collections.Generic;
using Evmeria.Framework.Diagnostics;
using Evmeria.Framework.Text;
using System.IO;

namespace Evmeria.Framework.Encryption
{
    class CsvEncryptor : EncryptorBase
    {
        public CsvEncryptor(encryptCsvType encPrm): base(encPrm) {
        }

        protected override void EncryptFile(string plaintextFilename, string ciphertextFilename) {
            // Zero-based number of the row that sets the columns; rows above it pass through as
            // they are.
            int idx = encPrm.FirstRow;

            bool hasHeaderRow = encPrm.Item is encryptCsvTypeEncryptFieldsByName;
            Logging.LogInformation(this, string.Format("Plain Text File Name; '{0}'", plaintextFilename));
            Logging.LogInformation(this, string.Format("Cipher Text File Name; '{0}'", ciphertextFilename));
            using (TextReader txtReader = File.OpenText(plaintextFilename)) {
                using (TextWriter txtWriter = File.CreateText(ciphertextFilename)) {
                    string ln = txtReader.ReadLine();
                    // Fields chosen by index from row zero make the first line a data row: keep it out of the log.
                    if (hasHeaderRow || idx > 0) {
                        Logging.LogInformation(this, string.Format("ReadLine; '{0}'", ln));
                    }
                    int i = 0;
                    // Stays null until row idx is reached; every later row uses the list built
                    // there.
                    List<int> encFields = null;
                    while (ln != null) {
                        CallBeforeEncryptBlock();
                        if (i < idx) {
                            txtWriter.WriteLine(ln);
                        } else if (i == idx) { // Header Row
                            if (hasHeaderRow) {
                                // Header text must equal a configured name exactly. For header
                                // Id,Name,Dob and names Name and Dob, the list becomes 1 and 2.
                                List<string> headerFields = (encPrm.Item as encryptCsvTypeEncryptFieldsByName).Field;
                                encFields = new List<int>();
                                string[] flds = Evmeria.Framework.Text.CsvParser.Split(ln);
                                for (int j = 0; j < flds.Length; ++j) {
                                    if (headerFields.Contains(flds[j])) {
                                        encFields.Add(j);
                                    }
                                }
                            } else {
                                encFields = (encPrm.Item as encryptCsvTypeEncryptFieldsByIndex).Field;
                            }
                            if (hasHeaderRow) {
                                Logging.LogInformation(this, string.Format("Writing Header Row; '{0}'", ln));
                                txtWriter.WriteLine(ln);
                            } else {
                                string encLine = EncryptLine(encFields, ln);
                                txtWriter.WriteLine(encLine);
                                Logging.LogInformation(this, string.Format("Writing Encrypted Data Row; '{0}'", encLine));
                            }
                        } else {
                            string encLine = EncryptLine(encFields, ln);
                            txtWriter.WriteLine(encLine);
                            Logging.LogInformation(this, string.Format("Writing Encrypted Data Row; '{0}'", encLine));
                        }
                        CallAfterEncryptBlock();
                        ln = txtReader.ReadLine();
                        i++;
                    }
                    txtReader.Close();
                    txtWriter.Close();
                }
            }
        }

        private string EncryptLine(List<int> idx, string ln) {
            string[] flds = Evmeria.Framework.Text.CsvParser.Split(ln);
            // Each listed position must exist in the row; a position past the row's last field
            // throws.
            for (int i = 0; i < idx.Count; ++i) {
                flds[idx[i]] = EncryptString(flds[idx[i]]);
            }
            // With the default separator "," (quote, comma, quote), seps[0] is a quote. So fields
            // a and b are joined as a","b, and the outer quotes added here give "a","b".
            string[] seps = mEncPrm.Seperator.Split(new char[] { ',' });

            return string.Format("{1}{0}{1}",
                string.Join(mEncPrm.Seperator, flds),
                seps[0]);
        }

        private encryptCsvType encPrm {
            get {
                return mEncPrm as encryptCsvType;
            }
        }

    }

}
