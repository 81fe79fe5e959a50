/*
 * Encrypts and decrypts strings with Triple DES and carries the ciphertext as Base64. The static
 * constructor turns both string fields into UTF-8 key and IV bytes once. It then builds one
 * encryptor and one decryptor, which all later calls reuse. Decrypt reverses Encrypt only when
 * both are given the same Encoding.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.CompilerServices;

namespace Encryption {
    internal static class StringCipher {
        /// <summary>
        /// Read only in the static constructor, so changing it after the class is first used leaves
        /// the existing transforms unchanged.
        /// </summary>
        internal static string CipherKey = "paT5GkkZf9F5md8urwd2Bh87";
        internal static string CipherIv = "XcaCJdJ5eyWVb2isyRWc3mv8";

        static byte[] keyBytes;
        static byte[] valueBytes;

        static TripleDES cipher;
        static ICryptoTransform encryptor;
        static ICryptoTransform decryptor;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static StringCipher() {
            //Naplní se proměnné klíče a soly
            keyBytes = Encoding.UTF8.GetBytes(CipherKey);
            valueBytes = Encoding.UTF8.GetBytes(CipherIv);

            cipher = TripleDES.Create();
            
            encryptor = cipher.CreateEncryptor(keyBytes, valueBytes);
            decryptor = cipher.CreateDecryptor(keyBytes, valueBytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Encrypt(ref string txtIn, out string txtOut, Encoding enc) {
            if (txtIn.Length == 0) {
                txtOut = "";
                return;
            }
            byte[] dataBytes = enc.GetBytes(txtIn);
            // With the default PKCS7 padding and 8-byte blocks, 5 input bytes become 8 encrypted
            // bytes and then 12 Base64 characters.
            txtOut = Convert.ToBase64String(encryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Decrypt( ref string txtIn, out string txtOut, Encoding enc) {
            if (txtIn.Length == 0) {
                txtOut = "";
                return;
            }
            byte[] dataBytes = Convert.FromBase64String(txtIn);
            txtOut = enc.GetString( decryptor.TransformFinalBlock( dataBytes, 0, dataBytes.Length ) );
        }
    }
}
