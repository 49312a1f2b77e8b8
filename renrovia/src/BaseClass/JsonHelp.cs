/*
 * Converts between JSON text and .NET objects with Newtonsoft.Json. The generic ParseJson<T> reads
 * a string into a T, and the non-generic overload writes any object to a string. Each call builds
 * its own serializer and string reader or writer, so calls share no state. Serializer errors are
 * rethrown to the caller, and the reader or writer is closed in finally whether or not the call
 * fails.
 */
using System;
using Newtonsoft.Json.Linq;

namespace renrovia.BaseClass
{
    #region Json解析类
    /// <summary>
    /// 有关json解析出来的类
    /// </summary>
    public class JsonHelp
    {
        /// <summary>
        /// 解析JSON字符串成对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strJson">JSON字符串</param>
        /// <returns></returns>
        public static T ParseJson<T>(string strJson)
        {
            // StringReader throws on a null string here, before the try block, so that case never
            // reaches the finally.
            System.IO.StringReader sr = new System.IO.StringReader(strJson);
            try
            {
                // 使用了Newtonsoft.Json类库
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                // Ignore makes JSON properties with no matching member on T get skipped instead of
                // raising an error, so {"x":1} read into a type without x yields an object left at
                // its defaults.
                serializer.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore;

               // Deserialize returns object, so the result is cast back to T; for the JSON text
               // null the result is null.
               return (T)serializer.Deserialize(sr, typeof(T));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sr.Close();
                sr.Dispose();
            }
        }

        /// <summary>
        /// 序列化对象或列表成JSON格式的字符串
        /// </summary>
        /// <param name="objModel"></param>
        /// <returns></returns>
        public static string ParseJson(object objModel)
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();

            try
            {
                // 使用了Newtonsoft.Json类库
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore;

                // A null objModel is written as the JSON text null.
                serializer.Serialize(sw, objModel);

                // The text is read out here, before finally closes the writer.
                return sw.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sw.Close();
                sw.Dispose();
            }
        }
    }
    #endregion
}
