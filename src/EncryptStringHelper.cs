/*
 * Turns a string into Base64 ciphertext and back with a password. Both methods derive the same
 * 256-bit key and 128-bit IV from the password and a fixed salt, so Decrypt only recovers text
 * produced by Encrypt with the same password. Because salt and IV come from the password alone,
 * equal inputs always give equal output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class EncryptStringHelper
{
    // 预定义的盐
    private static readonly byte[] SaltBytes = Encoding.ASCII.GetBytes("ThisIsASalt");

    // 加密字符串
    public static string Encrypt(string plainText, string password)
    {
        using (var key = new PasswordDeriveBytes(password, SaltBytes))
        using (var rijndaelManaged = new RijndaelManaged())
        {
            rijndaelManaged.KeySize = 256;
            rijndaelManaged.BlockSize = 128;
            rijndaelManaged.Mode = CipherMode.CBC;
            // Key and IV are read in this order from one PasswordDeriveBytes instance: the first
            // 32 bytes become the key and the next 16 the IV; Decrypt repeats the same sequence,
            // and swapping the calls in either method breaks round-tripping.
            rijndaelManaged.Key = key.GetBytes(rijndaelManaged.KeySize / 8);
            rijndaelManaged.IV = key.GetBytes(rijndaelManaged.BlockSize / 8);

            using (MemoryStream memoryStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // FlushFinalBlock writes the last padded block before ToArray is read; e.g. 5
                // bytes of UTF-8 text pad to one 16-byte block, which Base64 turns into 24
                // characters.
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }

    // 解密字符串
    public static string Decrypt(string encryptedText, string password)
    {
        using (var key = new PasswordDeriveBytes(password, SaltBytes))
        using (var rijndaelManaged = new RijndaelManaged())
        {
            rijndaelManaged.KeySize = 256;
            rijndaelManaged.BlockSize = 128;
            rijndaelManaged.Mode = CipherMode.CBC;
            rijndaelManaged.Key = key.GetBytes(rijndaelManaged.KeySize / 8);
            rijndaelManaged.IV = key.GetBytes(rijndaelManaged.BlockSize / 8);

            using (MemoryStream memoryStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write))
            {
                // Invalid Base64 throws FormatException here, and a wrong password usually
                // surfaces as a CryptographicException from FlushFinalBlock when the padding does
                // not check out; neither is caught in this method.
                byte[] encryptedTextBytes = Convert.FromBase64String(encryptedText);
                cryptoStream.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
                cryptoStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
    }
}
