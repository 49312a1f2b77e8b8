/*
 * Encrypts and decrypts byte arrays and hex strings with Rijndael, using per-instance key and IV
 * strings that are padded or cut to 32 and 16 bytes. The byte methods stream data through a
 * CryptoStream in 4096-byte chunks, record the running output count in static fields exposed by
 * EncryptFileLength and DecryptFileLength, and pump the Windows Forms message loop after each
 * chunk. Byte methods return null on failure, while string Decrypt returns an empty string. String
 * Encrypt turns UTF-8 text into bytes and hex-encodes the result through ByteEncoder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace renrovia
{
    // 易信加密帮助类
    public class YXDES
    {
        /// <summary>
        /// The parameterless constructor keeps these defaults; the other constructor or the Key and
        /// Vector setters replace them.
        /// </summary>
        private string key = "YOUR_AES_KEY_32_CHARACTERS_HERE!";
        private string vector = "YOUR_AES_IV_16CH";
        /// <summary>
        /// Static, so all instances share these counters and each call overwrites them; they reset
        /// to 0 at the start of every run.
        /// </summary>
        private static long encryptFileLength; // 加密文件大小
        private static long decryptFileLength; // 解密文件大小

        #region ====属性====
        /// <summary>
        /// 加密文件长度
        /// </summary>
        public static long EncryptFileLength
        {
            get
            {
                return YXDES.encryptFileLength;
            }
        }

        /// <summary>
        /// 解密文件长度
        /// </summary>
        public static long DecryptFileLength
        {
            get
            {
                return YXDES.decryptFileLength;
            }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Vector
        {
            get { return vector; }
            set { vector = value; }
        }
        #endregion

        #region ====构造方法====
        public YXDES()
        {
        }

        public YXDES(string key, string vector)
        {
            this.key = key;
            this.vector = vector;
        }
        #endregion


        #region ====公用方法====
        /// <summary>
        /// 对数据进行加密
        /// </summary>
        /// <param name="data">字节数据</param>
        /// <returns>加密后的字节数据</returns>
        public byte[] Encrypt(byte[] data)
        {
            //分组密钥
            byte[] rgbKey = new byte[32];
            // PadRight adds spaces up to 32 characters, and only the first 32 UTF-8 bytes are
            // kept, so a longer or multibyte key is cut. A null key throws here, before the try,
            // and so escapes the null-on-error handling.
            Array.Copy(Encoding.UTF8.GetBytes(key.PadRight(rgbKey.Length)), rgbKey, rgbKey.Length);
            //分组初始向量
            byte[] rgbIV = new byte[16];
            // The IV follows the same pad-and-cut rule to 16 bytes.
            Array.Copy(Encoding.UTF8.GetBytes(vector.PadRight(rgbIV.Length)), rgbIV, rgbIV.Length);

            byte[] encryptedBytes = null;
            //获得Rijndael加密算法对象
            Rijndael rijndael = Rijndael.Create();

            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    // In Read mode the encryptor pulls plaintext from ms and adds the final padded
                    // block at end of input. With the default PKCS7 padding, 20 bytes encrypt to
                    // 32 and exactly 16 bytes also become 32.
                    using (CryptoStream cs = new CryptoStream(ms, rijndael.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Read))
                    {
                        using (MemoryStream msr = new MemoryStream())
                        {
                            byte[] buffe = new byte[4096];
                            int readByte = 0;
                            YXDES.encryptFileLength = 0;
                            while ((readByte = cs.Read(buffe, 0, 4096)) > 0)
                            {
                                msr.Write(buffe, 0, readByte);
                                YXDES.encryptFileLength += readByte;
                                // DoEvents lets the UI repaint between chunks and read the running
                                // length, but it also lets other UI handlers run mid-operation.
                                Application.DoEvents();
                            }
                            encryptedBytes = msr.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged; the exception message is not.
                Global.log.Error("Global.yxDes.Encrypt:Encrypt error" + ex.StackTrace);
                encryptedBytes = null;
            }
            return encryptedBytes;
        }

        /// <summary>
        /// 对字符串加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Encrypt(string data)
        {
            Global.log.Info("Global.yxDes.Encrypt 开始");
            return ByteEncoder.ByteArrayToHexStr(this.Encrypt(Encoding.UTF8.GetBytes(data)));
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data">需要解密的数据</param>
        /// <returns></returns>
        public byte[] Decrypt(byte[] data)
        {
            //分组密钥
            byte[] rgbKey = new byte[32];
            // Decrypt reads the key and IV through the properties, with the same padding rule as
            // Encrypt.
            Array.Copy(Encoding.UTF8.GetBytes(this.Key.PadRight(rgbKey.Length)), rgbKey, rgbKey.Length);
            //分组初始向量
            byte[] rgbIV = new byte[16];
            Array.Copy(Encoding.UTF8.GetBytes(this.Vector.PadRight(rgbIV.Length)), rgbIV, rgbIV.Length);

            byte[] decryptedBytes = null;
            //获得Rijndael加密算法对象
            Rijndael rijndael = Rijndael.Create();

            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    // A wrong key or corrupt input usually fails the padding check at the last
                    // block. The exception is caught without logging and gives null.
                    using (CryptoStream cs = new CryptoStream(ms, rijndael.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Read))
                    {
                        using (MemoryStream msr = new MemoryStream())
                        {
                            byte[] buffe = new byte[4096];
                            int readByte = 0;
                            YXDES.decryptFileLength = 0;
                            while ((readByte = cs.Read(buffe, 0, 4096)) > 0)
                            {
                                msr.Write(buffe, 0, readByte);
                                YXDES.decryptFileLength += readByte;
                                Application.DoEvents();
                            }
                            decryptedBytes = msr.ToArray();
                        }
                    }
                }
            }
            catch
            {
                decryptedBytes = null;
            }
            return decryptedBytes;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Decrypt(string data)
        {
            string ret;
            try
            {
                // If Decrypt returns null, GetString throws ArgumentNullException. That and any
                // hex conversion error both fall to the catch and give an empty string.
                ret = Encoding.UTF8.GetString(this.Decrypt(ByteEncoder.HexStrToByteArray(data)));
            }
            catch
            {
                ret = string.Empty;
            }
            return ret;
        }
        #endregion
    }
}
