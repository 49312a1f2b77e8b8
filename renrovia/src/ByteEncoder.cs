/*
 * Static helpers that turn byte arrays into other forms and back: XOR of two equal-length arrays,
 * cryptographic random bytes, a shuffled run of distinct byte values, hex strings,
 * two-bytes-per-char string encoding and strings of 0s and 1s. Each encoder has a decoder that
 * reverses it: ByteArrayToHexStr with HexStrToByteArray, EncodeStringToBytes with
 * UncodeBytesToString, and EncodeBytesToBinaryString with UncodeBinaryStringToBytes. The methods
 * share no state and may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace renrovia
{
    /// <summary>
    /// 2进制数据器
    /// </summary>
    static class ByteEncoder
    {
        #region 异或(XOR)运算
        /// <summary>
        /// 异或(XOR)运算
        /// </summary>
        /// <param name="data">要运算的字节数组</param>
        /// <param name="operateData">操作数</param>
        /// <returns></returns>
        public static Byte[] XorBytes(Byte[] data, Byte[] operateData)
        {
            // Both arrays must be non-null and non-empty. When both fail, data is checked first,
            // so the exception names data.
            if (data == null || data.Length == 0
                || operateData == null || operateData.Length == 0)
            {
                bool tag = (data == null || data.Length == 0);
                throw new ArgumentNullException(tag ? "data" : "operateData",
                                                string.Format("{0} 数组为 null 或 数组长度为0！",
                                                              tag ? "data" : "operateData"));
            }

            // The XOR pairs bytes by position, so the lengths must match exactly. No wrapping or
            // padding is done.
            if (data.Length != operateData.Length)
            {
                throw new ArgumentException("data 数组与 operateData 数组的长度不相等！");
            }

            int len = data.Length;
            // The result is a new array and neither input is changed. XORing the result with
            // operateData again gives back data, for example 0x0F ^ 0xFF = 0xF0 and 0xF0 ^ 0xFF =
            // 0x0F.
            byte[] resultBytes = new Byte[len];
            for (int i = 0; i < len; i++)
            {
                resultBytes[i] = (Byte)(data[i] ^ operateData[i]);
            }
            return resultBytes;
        }
        #endregion

        #region 创建随机的 Byte 数组
        /// <summary>
        /// 创建随机的 Byte 数组
        /// </summary>
        /// <param name="length">随机数组的长度</param>
        /// <returns></returns>
        public static Byte[] CreateRandomBytes(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length","要创建的随机数组的长度不能小于等于0！");
            }
            else
            {
                byte[] randomBytes = new Byte[length];
                // The provider fills the whole array in one call and is disposed as soon as the
                // fill is done.
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(randomBytes);
                }
                return randomBytes;
            }
        }
        #endregion

        #region 创建指定范围内的不重复的随机 Byte 数组
        /// <summary>
        /// 创建指定范围内(0-255)的"不重复的"随机 Byte 数组
        /// </summary>
        /// <param name="startNum">起始8位无符号整数(首位)</param>
        /// <param name="endNum">结束8位无符号整数(末位)</param>
        /// <returns></returns>
        public static Byte[] CreateRandomBytes(Byte startNum, Byte endNum)
        {
            //由于8位无符号整数(0-255)
            if (startNum > endNum)
            {
                throw new ArgumentException("起始8位无符号整数不能大于结束8位无符号整数！");
            }
            Random r = new Random();
            // The range is inclusive, so startNum 3 and endNum 5 gives count 3, and the result is
            // some ordering of 3, 4 and 5. A range of 0 to 255 gives all 256 values.
            int count = endNum - startNum + 1;
            byte[] uniqueRandomBytes = new Byte[count];
            List<byte> tempList = new List<byte>();
            int i = 0;
            // Draws repeat until every value in the range has been taken once, and duplicates are
            // thrown away. Draws that are rejected become more frequent as the list fills up.
            while (i < count)
            {
                // Random.Next has an exclusive upper bound, so endNum + 1 is needed for endNum
                // itself to be drawn.
                byte b = (byte)r.Next(startNum, endNum + 1);
                if (tempList.Contains(b) == false)
                {
                    uniqueRandomBytes[i++] = b;
                    tempList.Add(b);
                }
            }
            return uniqueRandomBytes;
        } 
        #endregion

        #region 16进制字符串转换成字节数组
        /// <summary>
        /// 16进制字符串转换成字节数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Byte[] HexStrToByteArray(String str)
        {
            //每2个表示一个字节(8位2进制 = 1字节)
            byte[] bytes = null;

            //若是没有加空格的字符串(可以通过在数据库存时处理)
            try
            {
                // Spaces are removed first, so "0A FF" and "0AFF" both give the bytes 0x0A and
                // 0xFF.
                str = str.Replace(" ", "");
                if (str.Length % 2 != 0)
                {
                    str += " ";//空格
                }
                bytes = new byte[str.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each pair of characters is parsed as one base-16 byte, taken from index i*2.
                    bytes[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
                }
            }
            catch (Exception)
            {
                //转换出错
            }
            // Any exception is swallowed, so the caller gets whatever bytes held at that moment. A
            // null str fails in Replace and returns null.
            return bytes;//返回字节数组

        } 
        #endregion

        #region 字节数组转换成16进制字符串
        /// <summary>
        /// 字节数组转换成16进制字符串
        /// </summary>
        /// <param name="bytes">字节数组</param>
        /// <returns></returns>
        public static string ByteArrayToHexStr(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "X2" writes each byte as exactly two upper-case hex digits, so 10 becomes
                    // "0A". A null array gives an empty string.
                    sb.Append(bytes[i].ToString("X2"));
                }
            }
            return sb.ToString();
        }
        #endregion

        #region 将字符串编码为字节数组
        /// <summary>
        /// 将字符串编码为字节数组
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static byte[] EncodeStringToBytes(string s)
        {
            // Null and empty input both return null, not an empty array.
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            // Every char takes two bytes, so the result is always twice the string's length.
            byte[] resultByte = new byte[s.Length * 2];
            for (int i = 0; i < s.Length; i++)
            {
                // BitConverter writes the char in the platform's byte order. On a little-endian
                // machine "A" becomes 0x41, 0x00.
                byte[] byteChar = BitConverter.GetBytes(s[i]);
                byteChar.CopyTo(resultByte, i * 2);
            }
            return resultByte;
        }
        #endregion

        #region 将字符串编码的字节数组解码为字符串
        /// <summary>
        /// 将字符串编码的字节数组解码为字符串
        /// 注：当 bytes 的长度必须为2的倍数（原本的字符串编码为字节数组时翻了一倍）
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string UncodeBytesToString(byte[] bytes)
        {
            // Only even-length arrays can hold whole chars. Null or odd-length input returns an
            // empty string instead of throwing.
            if (bytes == null || bytes.Length % 2 != 0)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i = i + 2)
            {
                // Reads two bytes at a time, in the same platform byte order that
                // EncodeStringToBytes used, so the two round-trip.
                char ch = BitConverter.ToChar(bytes, i);
                sb.Append(ch);
            }
            return sb.ToString();
        }
        #endregion

        #region 字节数组转换二进制串
        /// <summary>
        /// 字节数组转换二进制串
        /// </summary>
        /// <param name="bytes">字节数组</param>
        /// <returns></returns>
        public static string EncodeBytesToBinaryString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // PadLeft keeps every byte at eight digits, for example 5 becomes "00000101", so
                // the output length is always 8 times the byte count.
                sb.Append(Convert.ToString(b, 2).PadLeft(8, '0'));
            }
            return sb.ToString();
        }
        #endregion

        #region 二进制串转换成字节数组
        /// <summary>
        /// 将未加空格的无符号二进制数(即二进制的串形式)转换成字节数组
        /// </summary>
        /// <param name="binaryString">未加空格的无符号二进制串</param>
        /// <returns></returns>
        public static byte[] UncodeBinaryStringToBytes(string binaryString)
        {
            // Returns null for empty input, a length that is not a multiple of 8, or any character
            // other than 0 or 1. Removing every 0 and 1 must leave nothing.
            if (string.IsNullOrEmpty(binaryString) || binaryString.Length % 8 != 0
                || !binaryString.Replace("0", "").Replace("1", "").Equals(""))
            {
                return null;
            }
            else
            {
                byte[] bytes = new byte[binaryString.Length / 8];
                for (int i = 0; i < binaryString.Length; i = i + 8)
                {
                    // Each eight-character slice is parsed in base 2, so "0000010111111111" gives
                    // the bytes 5 and 255.
                    bytes[i / 8] = Convert.ToByte(binaryString.Substring(i, 8), 2);
                }
                return bytes;
            }
        } 
        #endregion
    }
}
