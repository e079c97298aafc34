/*
 * Turns strings into Base64 AES ciphertext and back again. The key and IV are both derived by
 * PBKDF2 from the fixed password and salt constants below. Every input to that derivation is
 * constant, so any instance derives the same key and IV, and AesDecryptString reverses what
 * AESEncryptString produced.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZALVERO.Droid;

[assembly: Dependency(typeof(StringCipher))]
namespace ZALVERO.Droid
{
    [Preserve(AllMembers = true)]
    public class StringCipher : Interfaces.IStringCipher
    {
        static readonly Encoding encoding = Encoding.UTF8;
        const int KeySize = 256;
        /// <summary>
        /// Changing the key size, the iteration count, the password or the salt makes ciphertext
        /// produced earlier undecryptable.
        /// </summary>
        const int Iterations = 10000;
        const string passText = "PASS_TEXT_PLACEHOLDER";
        const string saltText = "SALT_TEXT_PLACEHOLDER";

        public string AESEncryptString(string clearText)
        {
            // Null, empty or whitespace-only input gives an empty string instead of ciphertext.
            if (string.IsNullOrWhiteSpace(clearText)) return string.Empty;

            var clearBytes = encoding.GetBytes(clearText);
            var passBytes = encoding.GetBytes(passText);
            var saltBytes = encoding.GetBytes(saltText);

            // AES defaults to CBC mode with PKCS7 padding. For example, 5 plaintext bytes pad to
            // one 16-byte block, which Base64 turns into 24 characters.
            return Convert.ToBase64String(AESEncryptBytes(clearBytes, passBytes, saltBytes));
        }

        private static byte[] AESEncryptBytes(byte[] clearBytes, byte[] passBytes, byte[] saltBytes)
        {
            byte[] encryptedBytes = null;
            var rfc = new Rfc2898DeriveBytes(passBytes, saltBytes, Iterations);
            using (Aes symmetricKey = new AesManaged())
            {
                symmetricKey.KeySize = KeySize;
                symmetricKey.Key = rfc.GetBytes(symmetricKey.KeySize / 8);
                // The IV is the next 16 bytes of the same derivation stream, taken after the 32
                // key bytes, so it differs from the key. The decrypt path must request the bytes
                // in this same order.
                symmetricKey.IV = rfc.GetBytes(symmetricKey.BlockSize / 8);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, symmetricKey.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing flushes the final padded block into ms, so reading ms before
                        // this point would lose that block.
                        cs.Close();
                    }

                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

        public string AesDecryptString(string cryptText)
        {
            // Throws on null or non-Base64 input; a wrong key or damaged data usually fails at the
            // padding check when the crypto stream closes.
            var cryptBytes = Convert.FromBase64String(cryptText);
            var passBytes = encoding.GetBytes(passText);
            var saltBytes = encoding.GetBytes(saltText);

            return encoding.GetString(AESDecryptBytes(cryptBytes, passBytes, saltBytes));
        }

        private static byte[] AESDecryptBytes(byte[] cryptBytes, byte[] passBytes, byte[] saltBytes)
        {
            byte[] decryptedBytes = null;
            var rfc = new Rfc2898DeriveBytes(passBytes, saltBytes, Iterations);
            using (Aes symmetricKey = new AesManaged())
            {
                symmetricKey.KeySize = KeySize;
                symmetricKey.Key = rfc.GetBytes(symmetricKey.KeySize / 8);
                symmetricKey.IV = rfc.GetBytes(symmetricKey.BlockSize / 8);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, symmetricKey.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cryptBytes, 0, cryptBytes.Length);
                        cs.Close();
                    }

                    decryptedBytes = ms.ToArray();
                }
            }

            return decryptedBytes;
        }
    }
}
