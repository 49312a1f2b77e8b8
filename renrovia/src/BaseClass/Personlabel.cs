/*
 * Holds the text of one personal label and nothing else.
 */
namespace renrovia.BaseClass
{
    /// <summary>
    /// 个人标签
    /// </summary>
    public class Personlabel
    {
        public string LabelContent { get; set; }
    }
}
