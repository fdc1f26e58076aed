using System;
using System.Security.Cryptography;
using System.Text;

namespace config
{
    /// <summary>
    /// 字符串加解密
    /// </summary>
    public class StringUtil
    {
        /// <summary>
        /// 解密 AES-256-CBC(PKCS7) 的 Base64 密文：前16字节为IV，其后为密文；密钥为 key 的 UTF-8 字节的 SHA-256。
        /// </summary>
        /// <param name="cipherText">Base64 密文</param>
        /// <param name="key">密码</param>
        /// <returns>UTF-8 明文</returns>
        public static string decrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
