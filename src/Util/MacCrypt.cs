/*
 * Implements IEncrypt with DES using the static key in rgbKey and the static IV m_rgbIV, and
 * offers MD5 helpers that return hex strings. Encrypt and Decrypt pass through EncryptDES and
 * DecryptDES. Both push the whole input through a CryptoStream into a MemoryStream and return its
 * bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Util
{
    /// <summary>
    /// des加密 md5加密
    /// </summary>
    public class MacCrypt : IEncrypt
    {
        private static byte[] m_rgbIV = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        private static byte[] m_rgbKey = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };
        /// <summary>
        /// The key is static, so setting rgbKey changes it for every MacCrypt at once, including
        /// later Decrypt calls. DES needs an 8-byte key here; the IV has no setter.
        /// </summary>
        public static byte[] rgbKey
        {
            get
            {
                return m_rgbKey;
            }
            set
            {
                m_rgbKey = value;
            }
        }

        /// <summary>
        /// 通用DES加密方法
        /// </summary>
        /// <param name="input">明文字节数组</param>
        /// <param name="rgbKey">密钥字节数组</param>
        /// <returns>加密后的字节数组</returns>
        static byte[] EncryptDES(byte[] input, byte[] rgbKey)
        {
            // DESCryptoServiceProvider defaults to CBC with PKCS7 padding, so the output is
            // rounded up to a multiple of 8 bytes and a full block is added when the input is
            // already a multiple. Example: 5 bytes give 8, and 8 bytes give 16.
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateEncryptor(rgbKey, m_rgbIV), CryptoStreamMode.Write);
            cStream.Write(input, 0, input.Length);
            cStream.FlushFinalBlock();
            // MemoryStream.ToArray still returns the data after the CryptoStream has closed it.
            cStream.Close();
            return mStream.ToArray();
        }

        /// <summary>
        /// 通用DES解密方法
        /// </summary>
        /// <param name="input">密文字节数组</param>
        /// <param name="rgbKey">密钥字节数组</param>
        /// <returns>返回解密后的字节数组</returns>
        static byte[] DecryptDES(byte[] input, byte[] rgbKey)
        {
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, m_rgbIV), CryptoStreamMode.Write);
            cStream.Write(input, 0, input.Length);
            // A wrong key or damaged ciphertext usually fails the padding check here with a
            // CryptographicException.
            cStream.FlushFinalBlock();
            cStream.Close();
            return mStream.ToArray();
        }

        /// <summary>
        /// 计算字符串的MD5值
        /// </summary>
        public static string GetMD5_32(string s, string _input_charset)
        {
            return GetMD5_32(Encoding.GetEncoding(_input_charset).GetBytes(s));
        }

        public static string GetMD5_32(byte[] t)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            t = md5.ComputeHash(t);
            StringBuilder sb = new StringBuilder(32);

            for (int i = 0; i < t.Length; i++)
            {
                // PadLeft keeps two digits per byte: 0x0a formats as "a" and becomes "0a", so 16
                // hash bytes always give 32 lowercase characters.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }

            return sb.ToString();
        }

        public static string GetMd5_16(string ConvertString)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Takes hash bytes 4 through 11 as uppercase pairs joined by dashes; removing the
            // dashes leaves 16 characters. Unlike GetMD5_32 the result is uppercase, and
            // Encoding.Default depends on the platform.
            string t2 = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(ConvertString)), 4, 8);
            t2 = t2.Replace("-", "");
            return t2;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="src">原数据</param>
        /// <returns>加密后数据</returns>
        public byte[] Encrypt(byte[] src)
        {
            return EncryptDES(src, rgbKey);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="src">加密后数据</param>
        /// <returns>原数据</returns>
        public byte[] Decrypt(byte[] src)
        {
            return DecryptDES(src, rgbKey);
        }
    }
}
