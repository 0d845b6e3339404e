using System;
using System.IO;
using System.Security.Cryptography;

namespace DM2WebDB
{
    /// <summary>
    /// This class is used to encrypt and decrypt token and PID in http get
    /// url which used to download archived item. The input string is encrypted with 128 bit AES.
    /// A null or empty input string is rejected with an ArgumentNullException.
    /// The encrypted result is returned as a byte array.
    /// </summary>
    /// <remarks>
    /// Reference for .NET implementation of AES from MSDN.
    /// http://msdn.microsoft.com/en-us/library/system.security.cryptography.aesmanaged.aspx
    /// </remarks>
    public class CryptoHelper
    {
        /// <summary>
        /// token and secret only feed the hash input; key and IV are what the cipher uses, and both
        /// stay null until an init overload succeeds.
        /// </summary>
        private string token;
        private string secret;
        private byte[] key;
        private byte[] IV;

        private const string defaultToken = "TOKEN_PLACEHOLDER";
        private const string defaultSecret = "SECRET_PLACEHOLDER";
        private const string initVector = "IV_PLACEHOLDER16";

        /// <summary>
        /// Initializes a default AES crypto
        /// </summary>
        /// <returns></returns>
        public bool init()
        {
            token = defaultToken;
            secret = defaultSecret;

            // Both values are non-null here, so the two-argument overload takes its else branch
            // and keeps them as given.
            return init(token, secret);
        }

        /// <summary>
        /// Initializes a single key AES crypto
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool init(string key)
        {
            return initialize(key);
        }

        /// <summary>
        /// Initializes a double key AES crypto
        /// </summary>
        /// <param name="i_token"></param>
        /// <param name="i_secret"></param>
        /// <returns></returns>
        public bool init(string i_token, string i_secret)
        {
            // Defaults apply only when both parts are null. A single null part joins as an empty
            // string, e.g. secret "s" with token null hashes "s".
            if ((i_token == null) && (i_secret == null))
            {
                token = defaultToken;
                secret = defaultSecret;
            }
            else
            {
                token = i_token;
                secret = i_secret;
            }

            // Secret comes before token. Swapping them changes the hash and the key, so existing
            // ciphertext could no longer be decrypted.
            string combo = secret + token;

            return initialize(combo);

        }

        /// <summary>
        /// Initializes the 128 bits key from the SHA-256 hash of the input
        /// </summary>
        /// <param name="singleKey"></param>
        /// <returns></returns>
        private bool initialize(string singleKey)
        {
            // Only null is rejected; an empty string still hashes to a full key.
            if (singleKey == null)
            {
                return false;
            }

            key = System.Text.Encoding.UTF8.GetBytes(singleKey);
            using (System.Security.Cryptography.SHA256CryptoServiceProvider sha512 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
            {
                key = sha512.ComputeHash(System.Text.Encoding.UTF8.GetBytes(singleKey));
            }

            if (key == null)
            {
                return false;
            }

            // SHA-256 yields 32 bytes; the first 16 are kept as the 128-bit AES key.
            byte[] secretKey = new byte[16];
            Array.Copy(key, 0, secretKey, 0, 16);

            key = secretKey;
            // The constant must encode to exactly 16 bytes, or assigning aesAlg.IV throws.
            IV = System.Text.Encoding.UTF8.GetBytes(initVector);

            return true;
        }

        /// <summary>
        /// Throws ArgumentNullException if no init overload has run, because key is still null.
        /// </summary>
        public byte[] EncryptStringToBytes(string plainText)
        {
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            // With PaddingMode.None the input must be a whole number of 16-byte blocks, which the
            // zero padding provides.
            plainText = getPaddedBlobToEncrypt(plainText);

            byte[] encrypted;

            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = key;
                aesAlg.IV = IV;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.None;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // Disposing the StreamWriter also disposes the CryptoStream, which writes
                        // the final block, so ToArray sees the complete ciphertext.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        /// <summary>
        /// cipherText must be whole 16-byte blocks made by EncryptStringToBytes with the same key
        /// and IV.
        /// </summary>
        public String DecryptStringFromBytes(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            string plaintext = null;

            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = key;
                aesAlg.IV = IV;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.None;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            // The zero bytes added before encryption are stripped here.
            plaintext = unPadZeros(plaintext);

            return plaintext;
        }

        /// <summary>
        /// This implementation has been added to avoid String.Format to remove the 0x00 padded text at the ending
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        private string getPaddedBlobToEncrypt(string plainText)
        {

            // Length is counted in UTF-8 bytes, not characters. Example: 20 bytes pad to 16 * (20
            // / 16 + 1) = 32, adding 12 zero bytes; 32 bytes stay as they are.
            byte[] plainTextByteCodes = System.Text.Encoding.UTF8.GetBytes(plainText);
            int actualLength = plainTextByteCodes.Length;
            if (actualLength % 16 != 0)
            {
                int padLength = 16 * ((actualLength / 16) + 1);
                byte[] paddedBlob = new byte[padLength];
                for (int i = 0; i < padLength; ++i)
                {
                    if (i < actualLength)
                    {
                        paddedBlob[i] = plainTextByteCodes[i];
                    }
                    else
                    {
                        paddedBlob[i] = 0x00;
                    }

                }

                // A zero byte is a one-byte UTF-8 character, so the StreamWriter re-encodes this
                // string to the same padded byte count.
                return System.Text.Encoding.UTF8.GetString(paddedBlob);
            }
            else
            {
                return plainText;
            }
        }

        /// <summary>
        /// This implementation has been added to avoid String.Format to remove the 0x00 padded text at the ending
        /// </summary>
        /// <param name="toUnpad"></param>
        /// <returns></returns>
        private string unPadZeros(string toUnpad)
        {
            // Every zero byte is dropped wherever it occurs, so U+0000 characters in the original
            // text do not survive a round trip.
            System.Collections.Generic.List<byte> decodedBytes = new System.Collections.Generic.List<byte>();
            byte[] byteCode = System.Text.Encoding.UTF8.GetBytes(toUnpad);
            for (int i = 0; i < byteCode.Length; ++i)
            {
                if (byteCode[i] != 0x00)
                {
                    decodedBytes.Add(byteCode[i]);
                }
            }
            byte[] unpaddedBytes = new byte[decodedBytes.Capacity];
            unpaddedBytes = decodedBytes.ToArray();

            return System.Text.Encoding.UTF8.GetString(unpaddedBytes);
        }

    }
}
