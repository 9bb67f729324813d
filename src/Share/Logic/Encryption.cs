using System;
using System.Security.Cryptography;
using System.Text;

namespace VELLERO.CommunicationGrid.Share.Logic {
    /// <summary>
    /// Encryption of the user and password in the configuration file: AES-GCM with a key fixed in
    /// the code, written as Base64 of nonce, tag and cipher text
    /// </summary>
    public class Encryption {

        const int NONCE_SIZE = 12;
        const int TAG_SIZE   = 16;

        static readonly byte[] aKey = Encoding.ASCII.GetBytes("CommunicationGrid-xdb-credential");

        /// <summary>
        /// Encrypt: printable encrypted form of a text
        /// </summary>
        /// <param name="sText">text to encrypt</param>
        /// <returns>Base64 text</returns>
        public string Encrypt(string sText) {
            byte[] aPlain = Encoding.UTF8.GetBytes(sText);
            byte[] aData = new byte[NONCE_SIZE + TAG_SIZE + aPlain.Length];

            RandomNumberGenerator.Fill(aData.AsSpan(0, NONCE_SIZE));
            using (AesGcm aes = new AesGcm(aKey, TAG_SIZE)) {
                aes.Encrypt(aData.AsSpan(0, NONCE_SIZE), aPlain, aData.AsSpan(NONCE_SIZE + TAG_SIZE), aData.AsSpan(NONCE_SIZE, TAG_SIZE));
            }
            return Convert.ToBase64String(aData);
        }

        /// <summary>
        /// Decrypt: original text of an output of Encrypt
        /// </summary>
        /// <param name="sText">Base64 text</param>
        /// <returns>decrypted text</returns>
        /// <exception>text is no Base64, too short, or not made by Encrypt</exception>
        public string Decrypt(string sText) {
            byte[] aData = Convert.FromBase64String(sText);
            // a text shorter than nonce and tag gives a negative size, which throws
            byte[] aPlain = new byte[aData.Length - NONCE_SIZE - TAG_SIZE];

            using (AesGcm aes = new AesGcm(aKey, TAG_SIZE)) {
                aes.Decrypt(aData.AsSpan(0, NONCE_SIZE), aData.AsSpan(NONCE_SIZE + TAG_SIZE), aData.AsSpan(NONCE_SIZE, TAG_SIZE), aPlain);
            }
            return Encoding.UTF8.GetString(aPlain);
        }
    }
}
