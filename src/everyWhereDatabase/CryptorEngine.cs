/*
 * Converts strings to Base64-encoded Triple DES ciphertext and back, using a key written into each
 * method. Encrypt and Decrypt set up the cipher the same way: ECB mode, PKCS7 padding, and a key
 * that is either the MD5 hash of the key text or its raw UTF-8 bytes. A value therefore decrypts
 * only when both calls pass the same useHashing flag. TVTEncrypt and TVTDecrypt call them with
 * hashing on and pass an empty string and one fixed literal through unchanged.
 */
using System.Security.Cryptography;
using System.Text;
using System;
using System.Reflection;

namespace everyWhereDatabase
{
    public class CryptorEngine
    {
        [Obfuscation(Exclude = false)]
        [Obfuscation(Feature = "encrypt symbol names", Exclude = false)]
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            string key = "<encryption-key>";
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // The Key setter accepts only 16 or 24 bytes: the MD5 branch always gives 16, while
            // the raw branch works only when the key text encodes to one of those lengths.
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            // PKCS7 pads up to the next multiple of 8 bytes and always adds at least one byte, so
            // a 5-byte input gives 8 bytes of ciphertext and an 8-byte input gives 16.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        [Obfuscation(Exclude = false)]
        [Obfuscation(Feature = "encrypt symbol names", Exclude = false)]
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public static string Decrypt(string cipherString, bool useHashing)
        {
            string key = "<encryption-key>";
            byte[] keyArray;
            // Input that is not valid Base64 throws FormatException here, before any decryption
            // starts.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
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


        //-------------TVT
        public static string TVTEncrypt(string toEncrypt)
        {
            if (toEncrypt == "" || toEncrypt == "melusine")
                return toEncrypt;

            string toEncrypt2 = CryptorEngine.Encrypt(toEncrypt, true);
            return toEncrypt2.Trim();
        }//-----------------------------------

        public static string TVTDecrypt(string cipherString)
        {
            // Mirrors the check in TVTEncrypt so that these two values round-trip unchanged
            // without touching the cipher.
            if (cipherString == "" || cipherString == "melusine")
                return cipherString;

            return CryptorEngine.Decrypt(cipherString, true);
        }//-----------------------------


    }
}
