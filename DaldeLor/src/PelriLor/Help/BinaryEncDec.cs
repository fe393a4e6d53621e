/*
 * Encrypts and decrypts data with the framework's Rijndael class, for byte arrays, strings and
 * whole files. The byte-array overload that takes a key and IV does the work for the array and
 * string paths. The password overloads first derive a 32-byte key and then a 16-byte IV from the
 * password and a fixed salt. The string overloads add UTF-16 encoding and Base64, while the file
 * overloads stream data through their own cipher in 4096-byte chunks. Data encrypted by one
 * overload must be decrypted by its matching counterpart with the same password.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace PelriLor.Help
{
    public class BinaryEncDec
    {
        #region Static Methods
        /// <summary>
        /// The key must be 16, 24 or 32 bytes and the IV 16 bytes for the default block size.
        /// Output is the input rounded up to the next multiple of 16: 20 bytes give 32, and 16
        /// bytes also give 32, because the default PKCS7 padding always adds at least one byte.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing the CryptoStream writes the final padded block into ms; calling ToArray
            // before this would miss that block.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        public static String Encrypt(String clearText, String Password)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            // The salt is fixed, so one password always yields the same key and IV, and the same
            // text always encrypts to the same Base64 string.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            // The two GetBytes calls continue one derived stream, so the key is the first 32 bytes
            // and the IV the next 16. Decrypt has to request them in the same order and sizes.
            byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }

        public static byte[] Encrypt(byte[] clearData, String Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        public static void Encrypt(String fileIn, String fileOut, String Password)
        {
            FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            Rijndael alg = Rijndael.Create();
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);
            CryptoStream cs = new CryptoStream(fsOut, alg.CreateEncryptor(), CryptoStreamMode.Write);
            int bufferLen = 4096;
            byte[] buffer = new byte[bufferLen];
            int bytesRead;
            // Read returns 0 at end of file, and that last pass writes zero bytes. cs.Close then
            // pads and flushes the final block and closes fsOut along with it.
            do
            {
                bytesRead = fsIn.Read(buffer, 0, bufferLen);
                cs.Write(buffer, 0, bytesRead);
            } while (bytesRead != 0);
            cs.Close();
            fsIn.Close();
        }

        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        public static string Decrypt(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            // Decoding as UTF-16 mirrors Encrypt's Encoding.Unicode. A wrong password or altered
            // data normally surfaces as a CryptographicException from the padding check rather
            // than as garbled text.
            return Encoding.Unicode.GetString(decryptedData);
        }

        public static byte[] Decrypt(byte[] cipherData, String Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        public static void Decrypt(string fileIn, string fileOut, String Password)
        {
            FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            Rijndael alg = Rijndael.Create();
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);
            CryptoStream cs = new CryptoStream(fsOut, alg.CreateDecryptor(), CryptoStreamMode.Write);
            int bufferLen = 4096;
            byte[] buffer = new byte[bufferLen];
            int bytesRead;
            // The finally block closes both files even when decryption throws, for example on a
            // wrong password.
            try
            {
                do
                {
                    bytesRead = fsIn.Read(buffer, 0, bufferLen);
                    cs.Write(buffer, 0, bytesRead);
                } while (bytesRead != 0);
                cs.Close();
            }
            finally
            {
                fsIn.Close();
                fsOut.Close();
            }
        }
        #endregion
    }
}
