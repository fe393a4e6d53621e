/*
 * Static helpers that turn text into Base64 ciphertext and back. The text is UTF-8 encoded and run
 * through the platform's default symmetric algorithm with a fixed key and IV, so DecryptString
 * reads correctly only what EncryptString produced.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DaldeLor.Helpe
{
    public class StringEncoder
    {
        public static string EncryptString(string ClearText)
        {
            byte[] clearTextBytes = Encoding.UTF8.GetBytes(ClearText);
            SymmetricAlgorithm rij = SymmetricAlgorithm.Create();
            MemoryStream ms = new MemoryStream();

            byte[] rgbIV = Encoding.ASCII.GetBytes("ryojvlzmdalyglrj");
            byte[] key = Encoding.ASCII.GetBytes("hcxilkqbbhczfeultgbskdmaunivmfuo");
            CryptoStream cs = new CryptoStream(ms, rij.CreateEncryptor(key, rgbIV), CryptoStreamMode.Write);

            cs.Write(clearTextBytes, 0, clearTextBytes.Length);
            // Closing flushes the final padded block into the memory stream, so ToArray must come
            // after it.
            cs.Close();

            return System.Convert.ToBase64String(ms.ToArray());
        }

        public static string DecryptString(string EncryptedText)
        {
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            byte[] encryptedTextBytes = System.Convert.FromBase64String(EncryptedText);

            MemoryStream ms = new MemoryStream();

            SymmetricAlgorithm rij = SymmetricAlgorithm.Create();

            byte[] rgbIV = Encoding.ASCII.GetBytes("ryojvlzmdalyglrj");
            byte[] key = Encoding.ASCII.GetBytes("hcxilkqbbhczfeultgbskdmaunivmfuo");
            CryptoStream cs = new CryptoStream(ms, rij.CreateDecryptor(key, rgbIV), CryptoStreamMode.Write);

            cs.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
            cs.Close();


            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }

}
