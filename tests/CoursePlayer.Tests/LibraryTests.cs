/*
 * Checks three encryption helpers against a 5000-byte sample written into a fresh temporary
 * folder. xUnit builds a new LibraryTests for each fact, so the constructor writes "plain" before
 * every test and Dispose deletes the folder after it. The helpers under test write enc, dec, bad
 * and xor into that folder. The round-trip tests decrypt with the right password and compare
 * bytes, then pass the wrong-password attempt to a shared check that accepts either an exception
 * or output that differs from the sample.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace CoursePlayer.Tests
{
    // The encryption helpers give back what they were given, and refuse a wrong password.
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cp-lib-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each value is i*7 truncated to a byte; for example i=37 gives 259, which becomes 3. With
        /// 5000 bytes the XOR test sees both its 2048 altered bytes and an untouched tail.
        /// </summary>
        private readonly byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();

        public LibraryTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "plain"), data);
        }

        public void Dispose()
        {
            // The recursive delete also removes every output file the helpers wrote.
            Directory.Delete(dir, true);
        }

        private string PathOf(string name) => Path.Combine(dir, name);

        // A wrong key mostly breaks the padding; when the padding happens to look valid, the output is still not the input.
        private void AssertWrongPasswordFails(Action decrypt)
        {
            try
            {
                decrypt();
            }
            catch (CryptographicException)
            {
                return;
            }
            // This is reached only when decryption returned normally, and it reads "bad", so the
            // action passed in must write to that name.
            Assert.NotEqual(data, File.ReadAllBytes(PathOf("bad")));
        }

        [Fact]
        public void EncryptStringHelper_RoundTripsAndRefusesWrongPassword()
        {
            string cipher = EncryptStringHelper.Encrypt("课程 courses.json", "pw");
            Assert.NotEqual("课程 courses.json", cipher);
            Assert.Equal("课程 courses.json", EncryptStringHelper.Decrypt(cipher, "pw"));
            Assert.ThrowsAny<CryptographicException>(() => EncryptStringHelper.Decrypt(cipher, "other"));
        }

        [Fact]
        public void FileEncryption_RoundTripsAndRefusesWrongPassword()
        {
            FileEncryption.Encrypt(PathOf("plain"), PathOf("enc"), "pw");
            FileEncryption.Decrypt(PathOf("enc"), PathOf("dec"), "pw");
            Assert.Equal(data, File.ReadAllBytes(PathOf("dec")));
            AssertWrongPasswordFails(() => FileEncryption.Decrypt(PathOf("enc"), PathOf("bad"), "other"));
        }

        [Fact]
        public void FileEncryption2_RoundTripsAndRefusesWrongPassword()
        {
            FileEncryption2.EncryptFile(PathOf("plain"), PathOf("enc"), "pw");
            FileEncryption2.DecryptFile(PathOf("enc"), PathOf("dec"), "pw");
            Assert.Equal(data, File.ReadAllBytes(PathOf("dec")));
            AssertWrongPasswordFails(() => FileEncryption2.DecryptFile(PathOf("enc"), PathOf("bad"), "other"));
        }

        [Fact]
        public void FileEncryption3_InvertsOnlyTheFirst2048Bytes()
        {
            string err;
            // A return of 0 means success; a missing input returns -1 and a non-empty error, as
            // asserted below.
            Assert.Equal(0, FileEncryption3.XorFile(PathOf("plain"), PathOf("xor"), out err));
            byte[] xored = File.ReadAllBytes(PathOf("xor"));
            // Each of the first 2048 bytes is XORed with 255; for example, the sample byte 7
            // becomes 248.
            Assert.Equal(data.Take(2048).Select(b => (byte)(b ^ 255)), xored.Take(2048));
            Assert.Equal(data.Skip(2048), xored.Skip(2048));

            // Applying the same XOR in place a second time restores the sample, because x^255^255
            // = x.
            Assert.Equal(0, FileEncryption3.XorCurrentFile(PathOf("xor"), out err));
            Assert.Equal(data, File.ReadAllBytes(PathOf("xor")));
            Assert.Equal(-1, FileEncryption3.XorFile(PathOf("missing"), PathOf("out"), out err));
            Assert.NotEqual("", err);
        }
    }
}
