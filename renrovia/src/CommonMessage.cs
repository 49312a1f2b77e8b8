/*
 * Plain data for one message from a missed-message notice; messageType holds the text-or-image
 * kind as an enum, separate from the string type field.
 */
namespace renrovia
{
    public enum MESSAGE_TYPE
    {
        TEXT,
        IMAGE
    }

    /// <summary>
    /// 漏发消息通知里的一条消息
    /// </summary>
    public class CommonMessage
    {
        public string msgid;
        public string from;
        public string to;
        public string time;
        public string content_format;
        public string content;
        public string format;
        public string type;
        public string subject;
        public MESSAGE_TYPE messageType;
    }
}
