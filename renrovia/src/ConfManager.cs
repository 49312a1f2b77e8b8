/*
 * The HttpClient property reads Global.HttpClient on every access.
 */
namespace renrovia
{
    /// <summary>
    /// 视频会议管理：会议相关的HTTP请求与事件
    /// </summary>
    public class ConfManager
    {
        public MyHttpClient HttpClient
        {
            get { return Global.HttpClient; }
        }
    }
}
