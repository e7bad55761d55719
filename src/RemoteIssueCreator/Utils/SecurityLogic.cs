using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RemoteIssueCreator.Utils
{
  /// <summary>
  /// Symmetric helpers built on 256-bit-block Rijndael. The string forms add a DPAPI layer bound to
  /// the current Windows user; the stream forms do not.
  /// </summary>
  internal static class SecurityLogic
  {
    // EncryptString and DecryptString also protect the text with the Windows user's key (DPAPI),
    // so these built-in values alone don't decrypt stored data.
    public const string ClientKey = "eLwIzmrUgqOa7XGC4qBRANlikHEsTmF2COzuWM4n74w=";
    public const string ClientIv = "DQG8lzSR+0ZSTQaCzQ2Muin4HjpVEEpUu5oFUuIRX8Y=";

    /// <summary>
    /// Repeats the key cyclically over the input, so the output is as long as the input. With a
    /// 16-byte key and 32-byte input, each key byte is used twice. An empty key throws
    /// DivideByZeroException from the modulo. XOR with the same key twice restores the input.
    /// </summary>
    public static byte[] XorIt(byte[] key, byte[] input)
    {
      var output = new byte[input.Length];

      for (var i = 0; i < input.Length; i++)
        output[i] = (byte)(input[i] ^ key[i % key.Length]);

      return output;
    }

    public static string EncryptString(string text, string key, string iv)
    {
      // Order is UTF-8, then Rijndael, then DPAPI, then Base64. DecryptString must undo these in
      // exactly the reverse order. Another Windows user cannot decrypt the result.
      return Convert.ToBase64String(ProtectedData.Protect(EncryptStream(new MemoryStream(Encoding.UTF8.GetBytes(text)), Convert.FromBase64String(key), Convert.FromBase64String(iv)), null, DataProtectionScope.CurrentUser));
    }

    public static byte[] EncryptStream(Stream stream, byte[] key, byte[] iv)
    {
      if (key == null || key.Length <= 0)
        throw new ArgumentNullException(nameof(key));
      if (iv == null || iv.Length <= 0)
        throw new ArgumentNullException(nameof(iv));

      // Create an RijndaelManaged object with the specified key and IV.
      using (var rijAlg = new RijndaelManaged())
      {
        // A 256-bit block is Rijndael, not AES. The IV must be 32 bytes, and BlockSize has to be
        // set before IV because the IV length is checked against it. Mode stays at the default CBC
        // with PKCS7 padding.
        rijAlg.BlockSize = 256;
        rijAlg.FeedbackSize = 256;
        rijAlg.KeySize = 256;
        rijAlg.Key = key;
        rijAlg.IV = iv;

        // Create an encryptor to perform the stream transform.
        var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

        // Create the streams used for encryption.
        using (var msEncrypt = new MemoryStream())
        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
        {
          // Copies from the stream's current position, not from its start.
          stream.CopyTo(csEncrypt);
          // Writes the final padded block; without it the last block is missing from the output.
          csEncrypt.FlushFinalBlock();

          return msEncrypt.ToArray();
        }
      }
    }

    /// <summary>
    /// Pairs only with EncryptStream, since no DPAPI layer is removed. Length needs a seekable
    /// stream. A null or empty stream yields null rather than an exception. Disposing the
    /// CryptoStream also disposes cipher_stream.
    /// </summary>
    public static byte[] DecryptStream(Stream cipher_stream, byte[] key, byte[] iv)
    {
      if (cipher_stream == null || cipher_stream.Length <= 0)
        return null;

      if (key == null || key.Length <= 0)
        throw new ArgumentNullException(nameof(key));
      if (iv == null || iv.Length <= 0)
        throw new ArgumentNullException(nameof(iv));

      // Create an RijndaelManaged object with the specified key and IV.
      using (var rijAlg = new RijndaelManaged())
      {
        rijAlg.BlockSize = 256;
        rijAlg.FeedbackSize = 256;
        rijAlg.KeySize = 256;
        rijAlg.Key = key;
        rijAlg.IV = iv;

        // Create a decryptor to perform the stream transform.
        var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

        // Create the streams used for decryption.
        using (var csDecrypt = new CryptoStream(cipher_stream, decryptor, CryptoStreamMode.Read))
        using (var msPlaintext = new MemoryStream())
        {
          csDecrypt.CopyTo(msPlaintext);

          return msPlaintext.ToArray();
        }
      }
    }

    public static string DecryptString(string cipher_text, string key, string iv)
    {
      return DecryptString(cipher_text, Convert.FromBase64String(key), Convert.FromBase64String(iv));
    }

    public static string DecryptString(string cipher_text, byte[] key, byte[] iv)
    {
      // Empty input gives null, while a bad key or IV throws. A wrong key, IV or Windows user
      // throws CryptographicException during the read.
      if (cipher_text == null || cipher_text.Length <= 0)
        return null;

      if (key == null || key.Length <= 0)
        throw new ArgumentNullException(nameof(key));
      if (iv == null || iv.Length <= 0)
        throw new ArgumentNullException(nameof(iv));

      // Create an RijndaelManaged object with the specified key and IV.
      using (var rijAlg = new RijndaelManaged())
      {
        rijAlg.BlockSize = 256;
        rijAlg.FeedbackSize = 256;
        rijAlg.KeySize = 256;
        rijAlg.Key = key;
        rijAlg.IV = iv;

        // Create a decryptor to perform the stream transform.
        var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

        // Create the streams used for decryption.
        using (var msDecrypt = new MemoryStream(ProtectedData.Unprotect(Convert.FromBase64String(cipher_text), null, DataProtectionScope.CurrentUser)))
        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
        using (var srDecrypt = new StreamReader(csDecrypt))
          return srDecrypt.ReadToEnd();
      }
    }

    /// <summary>
    /// RijndaelManaged defaults to a 256-bit key, so this returns 32 random bytes.
    /// </summary>
    public static byte[] GenerateKey()
    {
      using (var rijAlgorithm = new RijndaelManaged())
      {
        rijAlgorithm.GenerateKey();

        return rijAlgorithm.Key;
      }
    }

    /// <summary>
    /// Binds a key to this machine and install folder by XORing it with two 16-byte MD5 hashes. The
    /// result is as long as the given key; a 32-byte key uses each hash twice. Renaming the machine
    /// or moving the application yields a different key.
    /// </summary>
    public static byte[] GetUniqueKey(byte[] key)
    {
      var baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      var machineNameValue = System.Environment.MachineName;

      // Hash the unique identifier strings and combine them into one key.
      using (var md5 = MD5.Create())
      {
        using (var memoryStream1 = new MemoryStream(Encoding.UTF8.GetBytes(machineNameValue)))
          key = XorIt(md5.ComputeHash(memoryStream1), key);
        using (var memoryStream2 = new MemoryStream(Encoding.UTF8.GetBytes(baseDirectory.FullName)))
          key = XorIt(md5.ComputeHash(memoryStream2), key);
      }

      return key;
    }

    public static byte[] GenerateIv()
    {
      using (var rijAlg = new RijndaelManaged())
      {
        rijAlg.GenerateIV();
        return rijAlg.IV;
      }
    }
  }
}
