using System;
using System.Text;
using System.Security.Cryptography;
using System.Linq;


namespace SELDELOR.Utils
{
    /// <summary>
    /// Class provides a static methods to quickly obfuscate a string used mostly for string data needing to be written to file.
    /// The obfuscation will require the same key value to decrypt back to a readable formatted string.
    /// </summary>
    internal class SSTCryptographer
    {
        public SSTCryptographer()
        {

        }

        /// <summary>
        /// Encrypt the input text.
        /// </summary>
        /// <param name="strToEncrypt">Input text that needs to be encrypted.</param>
        /// <param name="strKey">Key to encrypt the input text.</param>
        /// <returns>Encrypted text as base64 encoded string.</returns>
        public static string Encrypt(string strToEncrypt, string strKey, bool removeBuffer = true)
        {
            try
            {
                TripleDESCryptoServiceProvider objDESCrypto = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
                byte[] byteHash, byteBuff;
                string strTempKey = strKey;

                byteHash = objHashMD5.ComputeHash(Encoding.ASCII.GetBytes(strTempKey));
                objHashMD5 = null;
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = CipherMode.ECB; //CBC, CFB

                byteBuff = Encoding.UTF8.GetBytes(strToEncrypt);
                string encrypted = Convert.ToBase64String(objDESCrypto.CreateEncryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));

                /// Need to remove buffer from string or it cannot be saved during playerprefs save and results in not beign able to decrypt once loaded back in.
                if (removeBuffer && encrypted.Contains("="))
                    encrypted = encrypted.Substring(0, encrypted.IndexOf("="));

                return encrypted;
            }
            catch (Exception ex)
            {
                return string.Format("Encrypt Failed for {0} Wrong Input. {1}", strToEncrypt, ex.Message);
            }
        }

        /// <summary>
        /// Decrypt the encrypted data.
        /// </summary>
        /// <param name="strEncrypted">Encrypted data as base64 encoded string.</param>
        /// <param name="strKey">Key to decrypt the input text.</param>
        /// <returns>Decrypted text, or null when the key or the data is wrong.</returns>
        public static string Decrypt(string strEncrypted, string strKey, bool restoreBuffer = true)
        {
            try
            {
                if (restoreBuffer)
                {
                    /// Need to check if string is correct length, if data is reloaded into playerprefs formatting gets removed.
                    if (strEncrypted.Length % 4 != 0)
                    {
                        int required = 4 - (strEncrypted.Length % 4);
                        strEncrypted = strEncrypted.PadRight(strEncrypted.Length + required, '=');
                    }
                }

                TripleDESCryptoServiceProvider objDESCrypto = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
                byte[] byteHash, byteBuff;
                string strTempKey = strKey;
                byteHash = objHashMD5.ComputeHash(Encoding.ASCII.GetBytes(strTempKey));
                objHashMD5 = null;
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = CipherMode.ECB; //CBC, CFB
                byteBuff = Convert.FromBase64String(strEncrypted);
                string plainText = Encoding.UTF8.GetString(objDESCrypto.CreateDecryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
                objDESCrypto = null;
                return plainText;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
