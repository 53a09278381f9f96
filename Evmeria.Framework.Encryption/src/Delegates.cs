/*
 * Event signature; a handler clears the flag to stop encryption.
 */
namespace Evmeria.Framework.Encryption
{
    public delegate void EncryptionEvent(object sender, ref bool continueEncryption);
}
