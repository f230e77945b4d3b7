using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Keeps the program's record files (login, Sketchfab sign-in) encrypted on disk: AES-256 in CBC
/// mode with the program's key, a new random IV at the start of each file.
/// </summary>
public static class ValvovexEncryption
{
    private const string Passphrase = "Valvovex.RecordFile.v1";

    private static readonly byte[] Key = SHA256.HashData(EncryptionHelper.Encoding.GetBytes(Passphrase));

    /// <summary>
    /// Encrypts the text into the file, replacing it, then calls onFinished. The folder must exist.
    /// </summary>
    public static void EncrypContentAsFile(string path, string content, Action onFinished)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(EncryptionHelper.Encoding.GetBytes(content), aes.IV);

            byte[] data = new byte[aes.IV.Length + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, data, 0, aes.IV.Length);
            Buffer.BlockCopy(cipher, 0, data, aes.IV.Length, cipher.Length);
            File.WriteAllBytes(path, data);
        }
        onFinished?.Invoke();
    }

    /// <summary>
    /// The text of a file written by EncrypContentAsFile; null when there is no such file or it
    /// does not decrypt.
    /// </summary>
    public static string DecrypContentFromFile(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            byte[] data = File.ReadAllBytes(path);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                int ivLength = aes.BlockSize / 8;
                byte[] iv = new byte[ivLength];
                Buffer.BlockCopy(data, 0, iv, 0, ivLength);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);
                return EncryptionHelper.Encoding.GetString(plain);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}
