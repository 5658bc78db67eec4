/*
 * Encrypts and decrypts whole files with AES using the provider's default 256-bit key and 128-bit
 * block. The key is derived from the password with a fixed salt, while Encrypt picks a random IV
 * and writes it in front of the ciphertext; Decrypt reads that IV back from the first 16 bytes
 * before streaming the rest through the decryptor. Both directions create or overwrite the output
 * file.
 */
using System;
using System.IO;
using System.Security.Cryptography;

public static class FileEncryption
{
    // 加密文件
    public static void Encrypt(string inputFilePath, string outputFilePath, string password)
    {
        using (FileStream inputFileStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read))
        using (FileStream outputFileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
        using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
        {
            aes.Key = GenerateKey(password, aes.KeySize);
            aes.IV = GenerateIV(aes.BlockSize);

            // 写入初始化向量到输出文件
            outputFileStream.Write(aes.IV, 0, aes.IV.Length);

            // The IV is already on disk at offset 0 before this CryptoStream wraps the output, so
            // it stays unencrypted; disposing the CryptoStream writes the final padded block.
            using (CryptoStream cryptoStream = new CryptoStream(outputFileStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                inputFileStream.CopyTo(cryptoStream);
            }
        }
    }

    // 解密文件
    public static void Decrypt(string inputFilePath, string outputFilePath, string password)
    {
        using (FileStream inputFileStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read))
        using (FileStream outputFileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
        using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
        {
            aes.Key = GenerateKey(password, aes.KeySize);

            // 读取初始化向量
            byte[] iv = new byte[aes.BlockSize / 8];
            // After this read the stream stands just past the IV, which is where the decrypting
            // CryptoStream below starts reading ciphertext.
            inputFileStream.Read(iv, 0, iv.Length);
            aes.IV = iv;

            using (CryptoStream cryptoStream = new CryptoStream(inputFileStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(outputFileStream);
            }
        }
    }

    // 生成加密密钥
    private static byte[] GenerateKey(string password, int keySize)
    {
        // A new 8-byte array serves as salt, so the key depends only on the password: the same
        // password always yields the same key, which is what lets Decrypt rebuild it without
        // stored salt.
        byte[] key = new byte[keySize / 8];
        byte[] salt = new byte[8];
        Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(password, salt);
        Array.Copy(rfc.GetBytes(key.Length), key, key.Length);
        return key;
    }

    // 生成初始化向量
    private static byte[] GenerateIV(int blockSize)
    {
        // Filled with fresh random bytes on each call, so encrypting the same file twice gives
        // different output.
        byte[] iv = new byte[blockSize / 8];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(iv);
        }
        return iv;
    }
}
