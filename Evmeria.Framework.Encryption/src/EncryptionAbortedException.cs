/*
 * Raised when an encryption event handler asks to stop.
 */
using System;

namespace Evmeria.Framework.Encryption
{
    public class EncryptionAbortedException: Exception
    {
        public EncryptionAbortedException()
        {
        }
    }
}
