using System;
using System.IO;
using System.Security.Cryptography;

namespace Bauplanung.Logic
{
  internal class Cryo
  {
    /// <summary>
    /// Salt is the UTF-16 bytes of this string, two per char. Encrypt and decrypt must use the same
    /// salt and secret, or decryption yields "".
    /// </summary>
    static byte[] Salt = GetBytes("SALT_PLACEHOLDER");
    public static string Pepper = "PEPPER_PLACEHOLDER";

    /// <summary>
    /// Copies the raw UTF-16 code units with no encoding step, so "ab" gives 4 bytes.
    /// </summary>
    static byte[] GetBytes(string str)
    {
      byte[] bytes = new byte[str.Length * sizeof(char)];
      System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
      return bytes;
    }

    /// <summary>
    /// Output is Base64 of: 4-byte IV length (BitConverter byte order), the IV, then the
    /// ciphertext. DecryptStringAES reads this layout back. Empty input throws, just like null.
    /// </summary>
    public static string EncryptStringAES(string plainText, string sharedSecret)
    {
      if (string.IsNullOrEmpty(plainText))
        throw new ArgumentNullException("plainText");
      if (string.IsNullOrEmpty(sharedSecret))
        throw new ArgumentNullException("sharedSecret");

      string outStr = null;                       // Encrypted string to return
      RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

      try
      {
        Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, Salt);
        // create a RijndaelManaged object
        // with the specified key and IV.
        aesAlg = new RijndaelManaged();
        // KeySize defaults to 256 bits, so 32 derived bytes. The IV is random per call, so equal
        // inputs give different output.
        aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);


        // for encryption.
        var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

        // Create the streams used for encryption.
        using (var msEncrypt = new MemoryStream())
        {
          // prepend the IV
          msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
          msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
          using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
          {
            using (var swEncrypt = new StreamWriter(csEncrypt))
            {
              swEncrypt.Write(plainText);
            }
          }

          // This must run after the CryptoStream is disposed, because disposal writes the final
          // padded block.
          outStr = Convert.ToBase64String(msEncrypt.ToArray());
        }
      }
      finally
      {
        aesAlg?.Clear();
      }

      // Return the encrypted bytes from the memory stream.
      return outStr;

    }

    /// <summary>
    /// Any failure, such as a wrong secret, bad Base64 or a truncated header, returns "" instead of
    /// throwing. Callers cannot tell this apart from real empty text.
    /// </summary>
    public static string DecryptStringAES(string cipherText, string sharedSecret)
    {
      if (string.IsNullOrEmpty(cipherText))
        throw new ArgumentNullException("cipherText");
      if (string.IsNullOrEmpty(sharedSecret))
        throw new ArgumentNullException("sharedSecret");

      // Declare the RijndaelManaged object
      // used to decrypt the data.
      RijndaelManaged aesAlg = null;

      // Declare the string used to hold
      // the decrypted text.
      string plaintext = null;

      // prepare the streams:
      try
      {
        Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, Salt);
        using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
        {
          aesAlg = new RijndaelManaged();
          aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
          // This must run before CreateDecryptor. It also moves the stream past the header, so
          // decryption starts at the ciphertext.
          aesAlg.IV = ReadByteArray(msDecrypt);

          // Create a decrytor to perform the stream transform.

          // Create the streams used for decryption.
          ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

          using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
          using (StreamReader srDecrypt = new StreamReader(csDecrypt))
          {
            plaintext = srDecrypt.ReadToEnd();
          }
        }
      }
      catch
      {
        return "";
      }
      finally
      {
        aesAlg?.Clear();
      }
      return plaintext;
    }

    /// <summary>
    /// Reads an int32 length prefix and then that many bytes. A negative length makes the
    /// allocation throw.
    /// </summary>
    private static byte[] ReadByteArray(Stream s)
    {
      byte[] rawLength = new byte[sizeof(int)];
      if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
      {
        throw new SystemException("Stream did not contain properly formatted byte array");
      }

      byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
      if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
      {
        throw new SystemException("Did not read byte array properly");
      }

      return buffer;
    }
  }
}
