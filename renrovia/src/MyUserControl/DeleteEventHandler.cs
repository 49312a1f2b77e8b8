namespace renrovia.MyUserControl
{
    /// <summary>
    /// 删除标签或教育经历时通知，参数为标签文字或经历的 id
    /// </summary>
    public delegate void DeleteEventHandler(string id);
}
