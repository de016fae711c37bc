/*
 * Encrypts and decrypts strings with TripleDES in ECB mode with PKCS7 padding, using a fixed key
 * string that is either hashed with MD5 or taken as raw UTF-8 bytes. Encrypt turns UTF-8 text into
 * Base64 ciphertext and Decrypt reverses it. The two only round-trip when both get the same
 * useHashing flag, because the flag picks the key bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace devextreme_chunkUploadingCore.Controllers
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "encrypt symbol names")]
    [System.Reflection.Obfuscation(Exclude = false)]
    public class CryptorEngine
    {
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            string key = "YOUR_ENCRYPTION_KEY";

            // MD5 yields 16 bytes, which TripleDES accepts as a key. Without hashing, the key
            // string's UTF-8 bytes must come to 16 or 24 bytes, or assigning tdes.Key throws.
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8
                                                            .GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;

            tdes.Mode = CipherMode.ECB;

            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string Decrypt(string cipherString, bool useHashing)

        {

            byte[] keyArray;

            // The input must be valid Base64 or FromBase64String throws. A wrong key or flag
            // usually surfaces as a padding error in TransformFinalBlock.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            var key = "YOUR_ENCRYPTION_KEY";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8
                                                            .GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;

            tdes.Mode = CipherMode.ECB;

            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return UTF8Encoding.UTF8.GetString(resultArray);

        }
    }
}
