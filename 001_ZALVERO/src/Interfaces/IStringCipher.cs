/*
 * Declares paired string-to-string methods for AES encryption and decryption.
 */
namespace ZALVERO.Interfaces
{
    public interface IStringCipher
    {
        string AESEncryptString(string clearText);
        string AesDecryptString(string cryptText);
    }
}
