/*
 * Encrypts strings to bytes and decrypts them back with AES, using a 128-bit key taken from the
 * MD5 hash of the secret followed by the token. An init overload must run before either
 * conversion, because both conversions check the key and IV fields and throw when they are unset.
 * Encryption writes UTF-8 text through a CryptoStream in ECB mode with PKCS7 padding, and
 * decryption reverses those steps to return the text.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DM2WebDB
{
    /// <summary>
    /// This class is used to encrypt and decrypt data exchanged for third party logins.
    /// The input string is encrypted with 128 bit AES.
    /// A null or empty input string is rejected with an ArgumentNullException.
    /// The encrypted result is returned as a byte array.
    /// </summary>
    /// <remarks>
    /// Reference for .NET implementation of AES from MSDN.
    /// http://msdn.microsoft.com/en-us/library/system.security.cryptography.aesmanaged.aspx
    /// </remarks>
    public class CryptoHelperForThirdPartyLogins
    {
        /// <summary>
        /// Token and secret last passed to init, or the defaults when both arguments were null.
        /// </summary>
        private string token;
        private string secret;
        /// <summary>
        /// key is the 16-byte MD5 digest of ST, which sets a 128-bit AES key; IV holds the ASCII
        /// bytes of initVector.
        /// </summary>
        private byte[] key;
        private byte[] IV;
        /// <summary>
        /// ST keeps the secret-then-token string that the key was hashed from.
        /// </summary>
        private string ST;

        /// <summary>
        /// Defaults used by the parameterless init and when init receives two nulls.
        /// </summary>
        private const string defaultToken = "TOKEN_PLACEHOLDER";
        private const string defaultSecret = "SECRET_PLACEHOLDER";
        private const string initVector = "IV_PLACEHOLDER16";

        /// <summary>
        /// Initializes an AES crypto
        /// </summary>
        /// <returns></returns>
        public bool init()
        {
            // Routes through the two-argument overload, so both entry points derive the key the
            // same way.
            token = defaultToken;
            secret = defaultSecret;

            return init(token, secret);
        }

       
        /// <summary>
        /// Initializes a double key AES crypto
        /// </summary>
        /// <param name="i_token"></param>
        /// <param name="i_secret"></param>
        /// <returns></returns>
        public bool init(string i_token, string i_secret)
        {
            // Defaults apply only when both arguments are null; with just one null, string
            // concatenation treats it as empty, so init(null, "abc") hashes only "abc".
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

            // Secret comes before token, so swapping the two arguments gives a different key, and
            // earlier ciphertext will no longer decrypt.
            ST = secret + token;

            //For 128 Bit Encrypton ,get MD5 Hash of string
            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {

                // ASCII encoding turns any non-ASCII character into '?', so inputs that differ
                // only in such characters give the same key. MD5 output is always 16 bytes, the
                // size of a 128-bit AES key.
                key = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(ST));
            }

            if (key == null)
            {
                return false;
            }


            IV = System.Text.Encoding.ASCII.GetBytes(initVector);

            return true;
        }

        /// <summary>
        /// Needs a prior init; otherwise the key check throws ArgumentNullException.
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

            byte[] encrypted;

            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                aesAlg.Key = key;
                aesAlg.IV = IV;
                // With PKCS7 the output length is the UTF-8 byte count rounded up to the next
                // multiple of 16, adding a full block when it is already aligned: 5 bytes give 16,
                // and 16 bytes give 32.
                aesAlg.Mode = CipherMode.ECB;
                aesAlg.Padding = PaddingMode.PKCS7;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // StreamWriter encodes as UTF-8 by default. Disposing it flushes and
                        // closes the CryptoStream, which writes the final padded block.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // ToArray is read only after the writer is disposed, so the final block is
                        // included; a MemoryStream still allows ToArray once it is closed.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        /// <summary>
        /// Needs the same token and secret as the encryptor, since the key is derived from them.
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

            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                aesAlg.Key = key;
                aesAlg.IV = IV;
                aesAlg.Mode = CipherMode.ECB;
                // These settings match the encryptor. The CryptoStream strips the PKCS7 padding,
                // and input whose length is not a multiple of 16, or whose padding does not check
                // out, makes the read throw a CryptographicException.
                aesAlg.Padding = PaddingMode.PKCS7;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // ReadToEnd decodes the bytes as UTF-8 by default, matching the
                            // encoder's output.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

    }
}
