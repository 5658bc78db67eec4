/*
 * Encrypts and decrypts files with AES-256 in CBC mode with PKCS7 padding, deriving both key and
 * IV from the password and a random 16-byte salt with 1000 iterations. EncryptFile stores the salt
 * unencrypted at the start of the output; DecryptFile reads it back and repeats the derivation, so
 * both methods depend on the same salt length, iteration count and order of derived bytes. Data is
 * copied in 1024-byte chunks.
 */
using System.IO;
using System.Security.Cryptography;

public static class FileEncryption2
{
    public static void EncryptFile(string inputFile, string outputFile, string password)
    {
        // Generate a random salt
        byte[] salt = new byte[16];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(salt);
        }

        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // Derive key and IV from password and salt using PBKDF2
            Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes(password, salt, 1000);
            // The first 32 derived bytes become the key and the next 16 the IV; DecryptFile
            // requests them in the same order and sizes, otherwise it would rebuild different
            // values.
            aes.Key = passwordBytes.GetBytes(32);
            aes.IV = passwordBytes.GetBytes(16);

            // Encrypt the file
            using (FileStream fsInput = new FileStream(inputFile, FileMode.Open))
            using (FileStream fsOutput = new FileStream(outputFile, FileMode.Create))
            using (CryptoStream cs = new CryptoStream(fsOutput, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                // Write salt to the output file
                fsOutput.Write(salt, 0, salt.Length);

                // Encrypt and write the file content
                byte[] buffer = new byte[1024];
                int bytesRead;
                // Read returns 0 only at end of file, and each pass writes exactly bytesRead
                // bytes, so a 2348-byte file goes through as two full 1024-byte chunks and one of
                // 300.
                while ((bytesRead = fsInput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Output size is 16 salt bytes plus the input rounded up to the next multiple
                    // of 16; e.g. 2348 bytes become 16 + 2352 = 2368, the padding being written
                    // when cs is disposed before fsOutput closes.
                    cs.Write(buffer, 0, bytesRead);
                }
            }
        }
    }

    public static void DecryptFile(string inputFile, string outputFile, string password)
    {
        // Read the salt from the beginning of the input file
        byte[] salt = new byte[16];
        using (FileStream fsInput = new FileStream(inputFile, FileMode.Open))
        {
            // This read leaves fsInput at offset 16, so the CryptoStream built on the same stream
            // starts at the first ciphertext byte.
            fsInput.Read(salt, 0, salt.Length);

            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                // Derive key and IV from password and salt using PBKDF2
                Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes(password, salt, 1000);
                aes.Key = passwordBytes.GetBytes(32);
                aes.IV = passwordBytes.GetBytes(16);

                // Decrypt the file
                using (FileStream fsOutput = new FileStream(outputFile, FileMode.Create))
                using (CryptoStream cs = new CryptoStream(fsInput, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    byte[] buffer = new byte[1024];
                    int bytesRead;
                    // With a wrong password the derived key differs and the padding check on the
                    // last block usually throws CryptographicException, leaving the chunks written
                    // so far in the output file.
                    while ((bytesRead = cs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fsOutput.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
    }
}
