/*
 * Values read once, when the class is first used: three come from the appSettings section of the
 * application configuration file, and the version is that of the running assembly. A key missing
 * from the file leaves its field null.
 */
using System.Configuration;
using System.Reflection;

namespace renrovia
{
    /// <summary>
    /// 软件配置：升级查询的服务名、应用ID、版本号、文件上传地址（取自app.config）
    /// </summary>
    public static class SoftConfig
    {
        public static string serviceName = ConfigurationManager.AppSettings["serviceName"];
        public static string appId = ConfigurationManager.AppSettings["APPID"];
        public static string softVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string uploadUrl = ConfigurationManager.AppSettings["uploadUrl"];
    }
}
