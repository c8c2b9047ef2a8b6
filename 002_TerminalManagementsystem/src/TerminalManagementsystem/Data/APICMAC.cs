/*
 * Encrypts strings with AES-CBC under a key supplied by the caller, decrypts them again, and
 * computes an AES-CMAC over hex input. Encryption returns a fresh random 16-byte IV followed by
 * the ciphertext, and decryption expects exactly that layout. For the CMAC, two subkeys are
 * derived from the encryption of a zero block. The last block is then masked, after padding if
 * needed, and one unpadded CBC pass with a zero IV through AESEncrypt runs over the data; its
 * final block is the MAC.
 */
using System.Security.Cryptography;

namespace TerminalManagementsystem.Data;

/// <summary>
/// AES-Verschlüsselung von Texten und Berechnung eines AES-CMAC.
/// </summary>
public static class APICMAC
{
    /// <summary>
    /// Verschlüsselt den Text mit AES-CBC und einem zufälligen IV, der dem Ergebnis vorangestellt wird.
    /// </summary>
    public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key)
    {
        byte[] encrypted;
        byte[] iv;
        using (var aes = Aes.Create()) {
            aes.Key = Key;
            aes.GenerateIV();
            iv = aes.IV;
            aes.Mode = CipherMode.CBC;
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using var memory = new MemoryStream();
            using (var crypto = new CryptoStream(memory, encryptor, CryptoStreamMode.Write)) {
                // The writer must be disposed before memory.ToArray so the CryptoStream flushes
                // its final PKCS7-padded block; reading the array earlier would drop that block.
                // StreamWriter writes the text as UTF-8 here.
                using (var writer = new StreamWriter(crypto)) {
                    writer.Write(plainText);
                }
                encrypted = memory.ToArray();
            }
        }

        // Output layout is 16 IV bytes and then the ciphertext, so a 5-character ASCII text gives
        // 16 + 16 = 32 bytes.
        var combined = new byte[iv.Length + encrypted.Length];
        Array.Copy(iv, 0, combined, 0, iv.Length);
        Array.Copy(encrypted, 0, combined, iv.Length, encrypted.Length);
        return combined;
    }

    /// <summary>
    /// Entschlüsselt, was <see cref="EncryptStringToBytes_Aes"/> erzeugt hat: IV vorneweg, dann der Geheimtext.
    /// </summary>
    public static string DecryptStringFromBytes_Aes(byte[] cipherTextCombined, byte[] Key)
    {
        string plainText;
        using (var aes = Aes.Create()) {
            aes.Key = Key;
            // BlockSize is 128 bits, so the IV is 16 bytes; input shorter than 16 bytes makes the
            // ciphertext array length negative and throws.
            var iv = new byte[aes.BlockSize / 8];
            var cipherText = new byte[cipherTextCombined.Length - iv.Length];
            Array.Copy(cipherTextCombined, iv, iv.Length);
            Array.Copy(cipherTextCombined, iv.Length, cipherText, 0, cipherText.Length);
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            using var memory = new MemoryStream(cipherText);
            using var crypto = new CryptoStream(memory, decryptor, CryptoStreamMode.Read);
            using var reader = new StreamReader(crypto);
            plainText = reader.ReadToEnd();
        }
        return plainText;
    }

    /// <summary>
    /// Raw CBC without padding, so data must be a multiple of 16 bytes; with a zero IV and a single
    /// block this equals plain AES on that block.
    /// </summary>
    private static byte[] AESEncrypt(byte[] key, byte[] iv, byte[] data)
    {
        using var memory = new MemoryStream();
        var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.None;
        using var crypto = new CryptoStream(memory, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write);
        crypto.Write(data, 0, data.Length);
        crypto.FlushFinalBlock();
        return memory.ToArray();
    }

    /// <summary>
    /// Schiebt den ganzen Block um ein Bit nach links.
    /// </summary>
    private static byte[] Rol(byte[] block)
    {
        var shifted = new byte[block.Length];
        byte carry = 0;
        for (var index = block.Length - 1; index >= 0; index--) {
            // Bytes are walked from last to first, so byte 0 is the most significant: the bit
            // shifted out of each byte becomes the low bit of the byte before it, and the top bit
            // of byte 0 is dropped.
            var value = (ushort)(block[index] << 1);
            shifted[index] = (byte)((value & 0xFF) + carry);
            carry = (byte)((value & 0xFF00) >> 8);
        }
        return shifted;
    }

    public static string AESCMAC(string hexkey, string hexdata)
    {
        var key = Convert.FromHexString(hexkey);
        var data = Convert.FromHexString(hexdata);

        // Encrypting one zero block under a zero IV yields L = AES(key, 0). Each subkey is L, or
        // subkey1, shifted left one bit, with 0x87 XORed into its last byte when the dropped top
        // bit was 1.
        var zeroBlock = AESEncrypt(key, new byte[16], new byte[16]);
        var subkey1 = Rol(zeroBlock);
        if ((zeroBlock[0] & 0x80) == 0x80) {
            subkey1[15] ^= 0x87;
        }
        var subkey2 = Rol(subkey1);
        if ((subkey1[0] & 0x80) == 0x80) {
            subkey2[15] ^= 0x87;
        }

        // A non-empty message of whole blocks has its last block XORed with subkey1; anything else
        // is padded and uses subkey2. For example, 20 bytes get 16 - 4 = 12 padding bytes (0x80,
        // then zeros) for 32 in all, and empty input becomes one block of 0x80 followed by 15
        // zeros.
        if (data.Length != 0 && data.Length % 16 == 0) {
            for (var i = 0; i < subkey1.Length; i++) {
                data[data.Length - 16 + i] ^= subkey1[i];
            }
        }
        else {
            var padding = new byte[16 - data.Length % 16];
            padding[0] = 0x80;
            data = [.. data, .. padding];
            for (var i = 0; i < subkey2.Length; i++) {
                data[data.Length - 16 + i] ^= subkey2[i];
            }
        }

        // With a zero IV the CBC pass chains every block, and the last 16 bytes of its output are
        // the MAC, returned as uppercase hex.
        var encrypted = AESEncrypt(key, new byte[16], data);
        var mac = new byte[16];
        Array.Copy(encrypted, encrypted.Length - mac.Length, mac, 0, mac.Length);
        return Convert.ToHexString(mac);
    }
}
