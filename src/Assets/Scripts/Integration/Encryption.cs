using System;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

// Hashes and the device-bound encryption of saved data: AES with the device id hash
// (GlobalSetup.DeviceIdHash) as key and GlobalSetup.iv as initialization vector.
public static class Encryption
{
    static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

    public static byte[] Md5(string text)
    {
        using (var md5 = MD5.Create())
            return md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    public static byte[] Hash(string text)
    {
        using (var sha = SHA256.Create())
            return sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    // Never negative, so callers can take it modulo a count.
    public static int HashInt(string text)
    {
        return BitConverter.ToInt32(Hash(text), 0) & int.MaxValue;
    }

    public static string Serialize(object data)
    {
        return JsonWriter.Serialize(data);
    }

    public static string Encrypt(string text)
    {
        using (var aes = CreateAes())
        using (var encryptor = aes.CreateEncryptor())
        {
            byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    // Plain JSON text (not encrypted, not base64).
    public static bool IsDecrypted(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        string trimmed = text.Trim();
        if (trimmed.Length < 2)
            return false;
        char first = trimmed[0], last = trimmed[trimmed.Length - 1];
        return (first == '{' && last == '}') || (first == '[' && last == ']');
    }

    // Plain JSON as it is, base64 of plain JSON, or base64 of Encrypt's output: the JSON text.
    // Null for no text; FormatException when the text is none of these.
    public static string AutoDecryptJson(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        if (IsDecrypted(text))
            return text;

        byte[] bytes = Convert.FromBase64String(text.Trim());
        string decoded = null;
        try
        {
            decoded = StrictUtf8.GetString(bytes);
        }
        catch (ArgumentException)
        {
        }
        if (decoded != null && IsDecrypted(decoded))
            return decoded;

        string decrypted;
        try
        {
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
                decrypted = StrictUtf8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
        }
        catch (CryptographicException e)
        {
            throw new FormatException("Cannot decrypt saved data: " + e.Message, e);
        }
        catch (ArgumentException e)
        {
            throw new FormatException("Cannot decrypt saved data: " + e.Message, e);
        }
        if (!IsDecrypted(decrypted))
            throw new FormatException("Decrypted saved data is not JSON");
        return decrypted;
    }

    static Aes CreateAes()
    {
        byte[] key = GlobalSetup.DeviceIdHash;
        byte[] iv = GlobalSetup.iv;
        if (key == null || iv == null)
        {
            // the project config is not set yet: the same keys GlobalSetup derives from the device id
            key = Hash(SystemInfo.deviceUniqueIdentifier);
            iv = new byte[] { 100, 221, 56, 37, 249, 255, 60, 199, 57, key[8], 233, 122, 123, 95, 95, 5 };
        }
        Aes aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key = key;
        aes.IV = iv;
        return aes;
    }
}
