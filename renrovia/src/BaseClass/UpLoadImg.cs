/*
 * Uploads local images through Global.HttpClient.RequestUploadFile, returning its result string,
 * or an empty string when anything throws (the message is logged). GetSmallImgPath first writes a
 * scaled, compressed thumbnail into the small cache folder under Global.ResourceDir and uploads
 * that file. GetBigImgPath copies the original into the big cache folder and uploads the copy
 * unchanged. Private helpers pick the target quality and format name, and read a stream into a
 * byte array in 2 KB pieces.
 */
using System;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace renrovia.BaseClass
{
    /// <summary>
    /// 上传图片到文件服务器
    /// </summary>
    public class UpLoadImg
    {
        /// <summary>
        /// 上传小图片
        /// </summary>
        /// <param name="imgPath">图片路径</param>
        /// <returns></returns>
        public async Task<string> GetSmallImgPath(string imgPath)
        {
            string retResult = string.Empty;
            try
            {
                double dstHeight = 0.0;
                double dstWidth = 0.0;
                double sizeRate = 1.0;
                string name = string.Empty;
                // With no backslash in the path, name stays empty, and the destination becomes the
                // cache folder path itself.
                if (imgPath.LastIndexOf("\\") >= 0)
                {
                    name = imgPath.Substring(imgPath.LastIndexOf("\\") + 1);
                }

                string dstFilename = Global.ResourceDir + "ImageCach\\small\\" + name;

                //防止copy大文件时溢出，改用原图大小压缩存储
                BitmapImage bitmapImage = Global.GetImageSource(imgPath, -1, -1);
                // The width is capped at 100 pixels: a 400x300 image gives sizeRate 4 and a 100x75
                // target, while images 100 wide or narrower keep sizeRate 1 and their own size.
                // Height is divided by the same rate to keep the aspect ratio.
                if (bitmapImage.PixelWidth > 100)
                {
                    sizeRate = bitmapImage.PixelWidth / 100d;
                }
                dstWidth = bitmapImage.PixelWidth / sizeRate;
                dstHeight = bitmapImage.PixelHeight;
                dstHeight = dstHeight / sizeRate;

                // The source stream is opened only so GetRate can read the file length.
                using (FileStream stream = new FileStream(imgPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The bool from PressImg is ignored; opening dstFilename next is what detects
                    // a missing thumbnail, by throwing into the catch.
                    this.PressImg(stream, name, imgPath, dstFilename, dstHeight, dstWidth, sizeRate);
                
                    // 判断文件是否存在，不存在则结束
                    using (FileStream dstFile = new FileStream(dstFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        dstFile.Seek(0, SeekOrigin.Begin);
                        byte[] readByte = this.GetBytes(dstFile);
                        // Awaiting inside both using blocks keeps the source and thumbnail files
                        // open until the upload finishes.
                        retResult = await Global.HttpClient.RequestUploadFile(name, readByte);
                        dstFile.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("上传小图片异常：" + ex.Message);
            }
            return retResult;
        }

        /// <summary>
        /// 上传大图片
        /// </summary>
        /// <param name="imgPath">图片路径</param>
        /// <returns></returns>
        public async Task<string> GetBigImgPath(string imgPath)
        {
            string retResult = string.Empty;

            try
            {
                string name = string.Empty;
                if (imgPath.LastIndexOf("\\") >= 0)
                {
                    name = imgPath.Substring(imgPath.LastIndexOf("\\") + 1);
                }

                // 大图片处理
                string dstFilename = Global.ResourceDir + "ImageCach\\big\\" + name;

                //防止copy大文件时溢出，改用原图大小压缩存储
                File.Copy(imgPath, dstFilename, true);

                // The copy in the cache folder is uploaded, not the file at imgPath.
                using (FileStream stream = new FileStream(dstFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    byte[] readByte = this.GetBytes(stream);
                    retResult = await Global.HttpClient.RequestUploadFile(name, readByte);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("上传大图片异常：" + ex.Message);
            }
            return retResult;
        }

        private bool PressImg(FileStream stream, string name, string imgPath, string smallFilename, double dstHeight, double dstWidth, double sizeRate)
        {
            bool retResult = false;

            // The quality comes from the source file size, scaled by the same sizeRate used for
            // the dimensions.
            double rate = this.GetRate(stream, sizeRate);
            string imgType = this.GetImgType(name);

            // A thumbnail of an earlier image with the same name is replaced, not reused.
            if (File.Exists(smallFilename))
            {
                File.Delete(smallFilename);
            }

            // The quality percentage is truncated to int before Global.CompressImage writes the
            // thumbnail.
            retResult = Global.CompressImage(imgPath, smallFilename, dstHeight, dstWidth, imgType, (int)rate);
            return retResult;
        }

        /// <summary>
        /// Reads from the current position into a buffer sized to the whole file, at most 2048
        /// bytes per Read. A 5000-byte file reads 2048, 2048, then 904, after which maxLength is 0,
        /// Read returns 0 and the loop ends.
        /// </summary>
        private byte[] GetBytes(FileStream fileStream)
        {
            int start = 0;
            byte[] readByte = new byte[fileStream.Length];
            int maxLength = (int)fileStream.Length - start;
            if (maxLength > 1024 * 2)
            {
                maxLength = 1024 * 2;
            }
            int readLength = 0;
            readLength = fileStream.Read(readByte, start, maxLength);
            while (readLength > 0)
            {
                start = start + readLength;

                maxLength = (int)fileStream.Length - start;
                if (maxLength > 1024 * 2)
                {
                    maxLength = 1024 * 2;
                }
                readLength = fileStream.Read(readByte, start, maxLength);
            }
            return readByte;
        }

        /// <summary>
        /// len is the size in KB and the budget is 10 KB times sizeRate. A 200 KB file with
        /// sizeRate 4 has budget 40, so temp is 200/40 = 5, then 0.2, then quality 20. Files at or
        /// under the budget keep 100.
        /// </summary>
        private double GetRate(FileStream stream, double sizeRate)
        {
            double len = stream.Length / 1024d;

            double temp = 100;
            if (len > 10 * sizeRate)
            {
                //缩小
                temp = len / (10 * sizeRate);
                temp = 1 / temp;
                temp = temp * 100;
            }
            return temp;
        }

        private string GetImgType(string Filename)
        {
            // Upper-cases the extension and maps JPG to JPEG, so "b.jpg" gives "JPEG" and "a.png"
            // gives "PNG"; a name without a dot is upper-cased whole.
            string type = Filename.Substring(Filename.LastIndexOf(".") + 1).ToUpper();
            if (type == "JPG")
            {
                type = "JPEG";
            }
            return type;
        }
    }
}
