/*
 * Encrypts and decrypts text with Rijndael using a 256-bit key, 128-bit blocks, CBC mode and PKCS7
 * padding, and returns Base64. The constructor fills DivinationBox with 0..31 and calls Rock to
 * shuffle it. GetNextP then hands those values out in order as rotation amounts. EncryptP,
 * EncryptP_DefaultKey and DecryptP rotate the stored key and IV strings by such an amount before
 * calling Encrypt or Decrypt, so decryption needs the same amount and the same strings.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class CryptClass  {
    /// <summary>
    /// Next read position in DivinationBox, kept in 0..31 by GetNextP and reset to 0 by Rock.
    /// </summary>
    private int DivinationIndex;

    public string Key = string.Empty;
    public string IV = string.Empty;
    public string DefaultKey = string.Empty;
    public string DefaultIV = string.Empty;
    
    
    /// <summary>
    /// Holds each value 0..31 exactly once, in the order Rock leaves.
    /// </summary>
    private int[] DivinationBox = new int[32];
    
    public CryptClass ()
    {
        for (int i = 0; i < 32; i++)
        {
            DivinationBox[i] = i;
        }

        Rock();
    }

    public void Rock()
    {
        System.Random rng = new System.Random();

        DivinationIndex = 0;
        
        int n = 0;
        // Each of the 256 passes swaps the entry at n with one at a random position 0..31, so the
        // box stays a permutation of 0..31.
        for (int i = 0; i < 256; i++)
        {
            int pos = rng.Next(0, 32);
            int n2 = DivinationBox[n];
            DivinationBox[n] = DivinationBox[pos];
            DivinationBox[pos] = n2;
        }


        for (int i = 0; i < 32; i++)
        {
            Console.WriteLine("i={0}, data={1}", i, DivinationBox[i]);
        }
    }

    public int GetNextP()
    {
        int GetP = DivinationBox[DivinationIndex];

        // Wraps at the box length, so after index 31 is read, reading restarts at index 0.
        DivinationIndex = (DivinationIndex + 1) % DivinationBox.Length;

        return GetP;
    }

    public string StringShift(string data, int p)
    {
        // Rotates left by p modulo the length, e.g. "abcdef" with p 8 uses p 2 and gives "cdefab";
        // data must not be empty and p must not be negative, or this line or Substring throws.
        p = p % data.Length;
        return data.Substring(p) + data.Substring(0, p);
    }

    public string EncryptP(string Input, int p)
    {
        // Rotation keeps the same characters, so the UTF-8 byte counts of key and IV do not
        // change.
        string key = StringShift(Key, p);
        string iv = StringShift(IV, p);

        return Encrypt(Input, key, iv);
    }

    public string EncryptP_DefaultKey(string Input, int p)
    {
        string key = StringShift(DefaultKey, p);
        string iv = StringShift(DefaultIV, p);

        return Encrypt(Input, key, iv);
    }
    

    /// <summary>
    /// Recovers EncryptP output only with the same p and the same Key and IV fields.
    /// </summary>
    public string DecryptP(string Input, int p)
    {
        string key = StringShift(Key, p);
        string iv = StringShift(IV, p);

        return Decrypt(Input, key, iv);
    }

    public string Encrypt(string Input)
    {
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.KeySize = 256;
        rijndaelManaged.BlockSize = 128;
        rijndaelManaged.Mode = CipherMode.CBC;
        rijndaelManaged.Padding = PaddingMode.PKCS7;
        // The UTF-8 bytes must number exactly 32 for the key and 16 for the IV to match the sizes
        // set above, or the setter throws.
        rijndaelManaged.Key = Encoding.UTF8.GetBytes(Key);
        rijndaelManaged.IV = Encoding.UTF8.GetBytes(IV);

        var encryptor = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);

        byte[] encrypted = null;

        using (var memoryStream = new MemoryStream())
        {
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                var sendBytes = Encoding.UTF8.GetBytes(Input);
                cryptoStream.Write(sendBytes, 0, sendBytes.Length);
            }
            // Closing the CryptoStream writes the final padded block, so ToArray must come after
            // it; e.g. 5 input bytes give 16 cipher bytes and 24 Base64 characters.
            encrypted = memoryStream.ToArray();
        }

        string encryptedData = System.Convert.ToBase64String(encrypted);

        return encryptedData;
    }

    /// <summary>
    /// Works like Encrypt(Input), but the Key and IV parameters hide the fields of the same name.
    /// </summary>
    public string Encrypt(string Input, string Key, string IV)
    {
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.KeySize = 256;
        rijndaelManaged.BlockSize = 128;
        rijndaelManaged.Mode = CipherMode.CBC;
        rijndaelManaged.Padding = PaddingMode.PKCS7;
        rijndaelManaged.Key = Encoding.UTF8.GetBytes(Key);
        rijndaelManaged.IV = Encoding.UTF8.GetBytes(IV);

        var encryptor = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);

        byte[] encrypted = null;

        using (var memoryStream = new MemoryStream())
        {
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                var sendBytes = Encoding.UTF8.GetBytes(Input);
                cryptoStream.Write(sendBytes, 0, sendBytes.Length);
            }
            encrypted = memoryStream.ToArray();
        }

        string encryptedData = System.Convert.ToBase64String(encrypted);

        return encryptedData;
    }

    public string Decrypt(string Input, string Key, string IV)
    {     
        var rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.KeySize = 256;
        rijndaelManaged.BlockSize = 128;
        rijndaelManaged.Mode = CipherMode.CBC;
        rijndaelManaged.Padding = PaddingMode.PKCS7;
        rijndaelManaged.Key = Encoding.UTF8.GetBytes(Key);
        rijndaelManaged.IV = Encoding.UTF8.GetBytes(IV);
        var decryptor = rijndaelManaged.CreateDecryptor();

        byte[] decrypted = null;

        using (var memoryStream = new MemoryStream())
        {
            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
            {
                // Padding is checked when the stream closes, so a wrong key or IV usually throws
                // CryptographicException there.
                var inputBytes = System.Convert.FromBase64String(Input);
                cryptoStream.Write(inputBytes, 0, inputBytes.Length);
            }
            decrypted = memoryStream.ToArray();
        }
        string decryptData = Encoding.UTF8.GetString(decrypted);

        return decryptData;
    }
}
