using Android.Support.V4.Hardware.Fingerprint;
using Javax.Crypto;

namespace DRATETIX.Portable.Droid.Implementations.FingerPrintAuth
{
    /// <summary>
    /// Builds the crypto object a fingerprint authentication is bound to: an AES cipher set up
    /// for encryption with a newly made key.
    /// </summary>
    public class CryptoObjectHelper
    {
        const string KeyAlgorithm = "AES";
        const string Transformation = "AES/CBC/PKCS7Padding";

        public FingerprintManagerCompat.CryptoObject BuildCryptoObject()
        {
            KeyGenerator keyGenerator = KeyGenerator.GetInstance(KeyAlgorithm);
            keyGenerator.Init(256);
            Cipher cipher = Cipher.GetInstance(Transformation);
            cipher.Init(CipherMode.EncryptMode, keyGenerator.GenerateKey());
            return new FingerprintManagerCompat.CryptoObject(cipher);
        }
    }
}
