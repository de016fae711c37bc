// Stand-in for the commercial Chilkat library (no package of it is served): only the Rsa members
// that TVTApplication.decryptString calls. UnlockComponent is the library's licence check and
// always refuses here; the other members do their real work on the framework's RSA.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    public class Rsa
    {
        private RSA key;
        public string Charset { get; set; } = "utf-8";
        public string EncodingMode { get; set; } = "base64";

        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }

        public bool ImportPrivateKey(string xmlKey)
        {
            try
            {
                key = RSA.Create();
                key.FromXmlString(xmlKey);
                return true;
            }
            catch
            {
                key = null;
                return false;
            }
        }

        // bUsePrivateKey selects the private key; the padding is PKCS#1 v1.5, the library's default.
        public string DecryptStringENC(string encoded, bool bUsePrivateKey)
        {
            if (key == null || !bUsePrivateKey)
                return null;
            byte[] data = EncodingMode == "hex" ? Convert.FromHexString(encoded) : Convert.FromBase64String(encoded);
            return Encoding.GetEncoding(Charset).GetString(key.Decrypt(data, RSAEncryptionPadding.Pkcs1));
        }
    }
}
