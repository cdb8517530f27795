/*
 * Encrypts and decrypts raw byte blocks with Rijndael in ECB mode and no padding, so the two
 * methods undo each other for the same key.
 */
using System.Security.Cryptography;

namespace pelbenix
{
    class aes
    {
        /// <summary>
        /// Without padding, the input must be whole 16-byte blocks and the key 16, 24 or 32 bytes;
        /// output matches the input length.
        /// </summary>
        public byte[] AES_Encrypt(byte[] toEncrypt, byte[] key)
        {
            byte[] encryptedData;

            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = key;
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.None;

                using (ICryptoTransform cTransform = rDel.CreateEncryptor())
                {
                    encryptedData = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
                }
            }

            return encryptedData;
        }

        /// <summary>
        /// No padding is stripped, so any filler bytes added before encryption remain.
        /// </summary>
        public byte[] AES_Decrypt(byte[] toDecrypt, byte[] key)
        {
            byte[] plainOriginalArr;

            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = key;
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.None;

                using (ICryptoTransform cTransform = rDel.CreateDecryptor())
                {
                    plainOriginalArr = cTransform.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);
                }
            }

            return plainOriginalArr;
        }
    }
}
