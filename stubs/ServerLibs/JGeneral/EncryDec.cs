// Stand-in for the maker's JGeneral.EncryDec: DES (CBC, PKCS7, key and IV = the 8-byte key) of UTF-8 text, written as
// upper-case hex, and back.
using System;
using System.Security.Cryptography;
using System.Text;

namespace JGeneral
{
    public static partial class EncryDec
    {
        public static string encDESEncryptStrToHex(string text, object key)
        {
            using (DES des = Des(key))
            using (ICryptoTransform enc = des.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                StringBuilder sb = new StringBuilder(cipher.Length * 2);
                foreach (byte b in cipher) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        public static string endDESDecryptStrFromHex(string hex, object key)
        {
            if (string.IsNullOrEmpty(hex)) return string.Empty;
            byte[] cipher = new byte[hex.Length / 2];
            for (int i = 0; i < cipher.Length; i++)
                cipher[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            using (DES des = Des(key))
            using (ICryptoTransform dec = des.CreateDecryptor())
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        private static DES Des(object key)
        {
            byte[] k = Encoding.ASCII.GetBytes(Convert.ToString(key).PadRight(8).Substring(0, 8));
            DES des = DES.Create();
            des.Key = k;
            des.IV = k;
            return des;
        }
    }
}
