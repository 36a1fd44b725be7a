/*
 * Encrypts and decrypts short strings with a key derived from a fixed password and salt; Settings
 * uses it for the passwords kept in its file. Both methods rebuild the same key with
 * Rfc2898DeriveBytes, so Encrypt's output only decrypts with a Crypto built from the same password
 * and salt. The ciphertext is base64 of a 4-byte IV length, the IV, then the Rijndael-encrypted
 * UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RDS
{
    class Crypto
    {
        public string Password;
        public byte[] Salt;
        public Crypto(string password, string salt)
        {
            Password = password;
            // The salt is taken as ASCII bytes, so any non-ASCII character becomes '?' before key
            // derivation.
            Salt = Encoding.ASCII.GetBytes(salt);
        }

        public string Encrypt(string s)
        {
            byte[] bytes = null;
            RijndaelManaged rijndaelCipher = null;
            try
            {
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(Password, Salt);
                rijndaelCipher = new RijndaelManaged();
                // KeySize defaults to 256 bits, so 32 key bytes are derived. The IV is the random
                // one the cipher generates when it is first read.
                rijndaelCipher.Key = rfc.GetBytes(rijndaelCipher.KeySize / 8);
                ICryptoTransform encryptor = rijndaelCipher.CreateEncryptor(rijndaelCipher.Key, rijndaelCipher.IV);
                using (MemoryStream encryptionStream = new MemoryStream())
                {
                    // The IV length goes first as a 4-byte BitConverter integer, so Decrypt can
                    // read the IV back without knowing the block size.
                    encryptionStream.Write(BitConverter.GetBytes(rijndaelCipher.IV.Length), 0, 4);
                    encryptionStream.Write(rijndaelCipher.IV, 0, rijndaelCipher.IV.Length);
                    using (CryptoStream encrypt = new CryptoStream(encryptionStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(encrypt))
                        {
                            writer.Write(s);
                        }
                    }
                    // ToArray runs only after the CryptoStream is disposed, because disposing it
                    // writes the final padded block. Reading earlier would drop that block.
                    bytes = encryptionStream.ToArray();
                }
            }
            catch (Exception e)
            {
                Program.Logger.Error("Failed to encrypt directory password: {0}", e.Message);
            }
            finally
            {
                if (rijndaelCipher != null)
                {
                    rijndaelCipher.Clear();
                }
            }
            // A failure above is only logged, and the caller gets an empty string instead of an
            // exception.
            if (bytes != null)
                return System.Convert.ToBase64String(bytes);
            return "";
        }

        public string Decrypt(string s)
        {
            string output = null;
            RijndaelManaged rijndaelCipher = null;
            try
            {
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(Password, Salt);
                rijndaelCipher = new RijndaelManaged();
                rijndaelCipher.Key = rfc.GetBytes(rijndaelCipher.KeySize / 8);
                using (MemoryStream encryptionStream = new MemoryStream(System.Convert.FromBase64String(s)))
                {
                    byte[] lbytes = new byte[4];
                    if (encryptionStream.Read(lbytes, 0, lbytes.Length) != lbytes.Length)
                        return "";
                    // The IV length comes from the data itself. A negative length, or one that
                    // isn't the cipher's block size in bytes, throws, and the catch turns that
                    // into a null result.
                    lbytes = new byte[BitConverter.ToInt32(lbytes, 0)];
                    if (encryptionStream.Read(lbytes, 0, lbytes.Length) != lbytes.Length)
                        return "";
                    rijndaelCipher.IV = lbytes;
                    ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor(rijndaelCipher.Key, rijndaelCipher.IV);
                    using (CryptoStream cryptoStream = new CryptoStream(encryptionStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cryptoStream))
                        {
                            output = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Program.Logger.Error("Failed to decrypt directory password: {0}", e.Message);
            }
            finally
            {
                if (rijndaelCipher != null)
                {
                    rijndaelCipher.Clear();
                }
            }

            // The result is null when an exception was caught (for example bad base64 or padding
            // that fails to check), an empty string when the header is short, and otherwise the
            // plaintext.
            return output;
        }
    }
}
