/*
 * Encrypts UTF-8 text with Triple DES in ECB mode with PKCS7 padding. The key is the 16-byte MD5
 * hash of the key text, so a key string of any length works. The output length is the input byte
 * count rounded up to a multiple of 8: for example, 5 bytes give 8 and 8 bytes give 16.
 */
using System.Security.Cryptography;
using System.Text;

namespace renrovia
{
    /// <summary>
    /// 3DES加密（ECB，PKCS7；密钥取其MD5，任意长度的密钥字符串均可）
    /// </summary>
    public class TripleDESCryptoHelper
    {
        public byte[] Encrypt(string str, string key)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = MD5.HashData(Encoding.UTF8.GetBytes(key));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] data = Encoding.UTF8.GetBytes(str);
                using (ICryptoTransform transform = des.CreateEncryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
