/*
 * Decrypts a Base64 AES-256-CBC ciphertext whose decoded bytes carry an 8-byte salt at offsets
 * 8–15, after deriving the key and IV from the passphrase and salt with chained MD5 hashes.
 * DecryptAes decodes and splits the input, and DeriveKeyAndIv expands passphrase plus salt into 48
 * bytes: the first 32 become the key and the next 16 the IV. The plaintext is read back as text
 * through a CryptoStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NorroVel.Cryptography
{
    public static class CryptoJsStaticHelper
    {
        public static string DecryptAes(string encryptedString, string passphrase)
        {
            byte[] encryptedBytesWithSalt;
            try
            {
                // Input that is not valid Base64 makes the method return an empty string instead
                // of throwing.
                encryptedBytesWithSalt = Convert.FromBase64String(encryptedString);
            }
            catch (FormatException e)
            {
                new FormatException("Custom exception DecryptAes. EncryptedString = " + encryptedString + ", passphrase = " + passphrase, e);
                return string.Empty;
            }
           
            // The first eight bytes are skipped; decoded data shorter than 16 bytes makes these
            // range slices throw.
            var salt = encryptedBytesWithSalt[8..16];
            var encryptedBytes = encryptedBytesWithSalt[16..];

            // An iteration count of 1 means each hash block is a single MD5 pass, with no extra
            // rehashing.
            DeriveKeyAndIv(Encoding.UTF8.GetBytes(passphrase), salt, 1, out byte[] key, out byte[] iv);

            using var aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;
            aes.KeySize = 256;
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;

            // The decryptor is built from the derived key and IV passed in explicitly, so it uses
            // them whatever the properties set on aes above hold.
            using var decryptor = aes.CreateDecryptor(key, iv);
            using var memoryStream = new MemoryStream(encryptedBytes);
            using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            using var streamReader = new StreamReader(cryptoStream);
            string result = string.Empty;
           
            // StreamReader decodes the decrypted bytes, as UTF-8 unless a byte order mark says
            // otherwise; the CryptoStream strips the PKCS7 padding as it reads.
            result = streamReader.ReadToEnd();

            return result;
        }

        /// <summary>
        /// Each block is MD5 of the previous block, the passphrase and the salt, and the first
        /// block has no previous part; blocks are appended until at least 48 bytes exist. Trace:
        /// MD5 yields 16 bytes, so blocks 1, 2 and 3 give 16, 32 and 48 bytes and the loop stops.
        /// </summary>
        private static void DeriveKeyAndIv(byte[] passphrase, byte[] salt, int iterations, out byte[] key, out byte[] iv)
        {
            List<byte> concatenatedHashes = new ();

            // A null salt is treated as empty, so only the passphrase is hashed.
            byte[] passwordBytes = new byte[passphrase.Length + (salt?.Length ?? 0)];
            Buffer.BlockCopy(passphrase, 0, passwordBytes, 0, passphrase.Length);
            if (salt != null)
            {
                Buffer.BlockCopy(salt, 0, passwordBytes, passphrase.Length, salt.Length);
            }

            using var md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(passwordBytes);

            // Runs only when iterations is above 1, rehashing the block's own output.
            for (int i = 1; i < iterations; i++)
            {
                hash = md5.ComputeHash(hash);
            }

            concatenatedHashes.AddRange(hash);

            while (concatenatedHashes.Count < 48)
            {
                // Later blocks put the previous hash in front, chaining each block to the one
                // before.
                passwordBytes = new byte[hash.Length + passphrase.Length + (salt?.Length ?? 0)];
                Buffer.BlockCopy(hash, 0, passwordBytes, 0, hash.Length);
                Buffer.BlockCopy(passphrase, 0, passwordBytes, hash.Length, passphrase.Length);
                if (salt != null)
                {
                    Buffer.BlockCopy(salt, 0, passwordBytes, hash.Length + passphrase.Length, salt.Length);
                }
                hash = md5.ComputeHash(passwordBytes);

                for (int i = 1; i < iterations; i++)
                {
                    hash = md5.ComputeHash(hash);
                }

                concatenatedHashes.AddRange(hash);
            }

            md5.Clear();

            key = new byte[32]; // 256 bits for AES key
            iv = new byte[16]; // 128 bits for AES IV

            // Bytes 0–31 become the key and bytes 32–47 the IV; with 16-byte blocks the list holds
            // exactly 48 bytes.
            concatenatedHashes.CopyTo(0, key, 0, 32);
            concatenatedHashes.CopyTo(32, iv, 0, 16);
        }
    }
}
