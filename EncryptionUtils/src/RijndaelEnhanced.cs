/*
 * Encrypts byte arrays with Rijndael under a key derived from a pass phrase and a new random salt
 * on each encode, and decrypts them again. encode writes the salt's length and the salt ahead of
 * the cipher text, so decode can rebuild the same key through createRijndael from its input alone.
 * Both directions share the pass phrase, IV and key size set at construction.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionUtils {
    public class RijndaelEnhanced : EncryptionRoutine {
        public const int MIN_ALLOWED_SALT_LEN = 8;
        public const int MAX_ALLOWED_SALT_LEN = 16;

        private string passPhrase;
        private byte[] initVector;
        private int minSaltLen, maxSaltLen, keySize;

        public RijndaelEnhanced(string passPhrase, string initVector, int minSaltLen, int maxSaltLen, int keySize) {
            this.passPhrase = passPhrase;
            this.initVector = Encoding.ASCII.GetBytes(initVector);
            this.minSaltLen = minSaltLen;
            this.maxSaltLen = maxSaltLen;
            // keySize is in bits; a size Rijndael does not take is raised to the next one it does (64 -> 128).
            this.keySize = keySize <= 128 ? 128 : keySize <= 192 ? 192 : 256;
        }

        // Encoded bytes: salt length (1 byte), salt, then the cipher text of src.
        public override byte[] encode(byte[] src) {
            // Next's upper bound is exclusive, so the length runs from minSaltLen to maxSaltLen
            // inclusive, 8 to 16 with the class's limits.
            byte[] salt = new byte[new Random().Next(minSaltLen, maxSaltLen + 1)];
            new RNGCryptoServiceProvider().GetBytes(salt);
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)salt.Length);
            ms.Write(salt, 0, salt.Length);
            byte[] cipher = transform(createRijndael(salt).CreateEncryptor(), src, 0);
            ms.Write(cipher, 0, cipher.Length);
            return ms.ToArray();
        }

        public override byte[] decode(byte[] src) {
            byte[] salt = new byte[src[0]];
            Array.Copy(src, 1, salt, 0, salt.Length);
            return transform(createRijndael(salt).CreateDecryptor(), src, 1 + salt.Length);
        }

        private Rijndael createRijndael(byte[] salt) {
            Rijndael rijndael = Rijndael.Create();
            // Rfc2898DeriveBytes takes no salt under 8 bytes; keySize / 8 turns bits into bytes,
            // so 128 gives a 16-byte key.
            rijndael.Key = new Rfc2898DeriveBytes(passPhrase, salt).GetBytes(keySize / 8);
            rijndael.IV = initVector;
            return rijndael;
        }

        private static byte[] transform(ICryptoTransform t, byte[] src, int offset) {
            return t.TransformFinalBlock(src, offset, src.Length - offset);
        }
    }
}
