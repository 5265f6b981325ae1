namespace Util
{
    /// <summary>
    /// 缺省加密
    /// </summary>
    public class DefaultCrypt : IEncrypt
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="src">原数据</param>
        /// <returns>加密后数据</returns>
        public byte[] Encrypt(byte[] src)
        {
            // Pass-through: the same array instance comes back, not a copy.
            return src;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="src">加密后数据</param>
        /// <returns>原数据</returns>
        public byte[] Decrypt(byte[] src)
        {
            return src;
        }
    }
}
