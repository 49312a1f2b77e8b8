namespace renrovia.MyUserControl
{
    /// <summary>
    /// 按钮点击通知（ImageButtonControl、FunctionButton），参数为被点击的按钮
    /// </summary>
    public delegate void ImageButtonControlClickEventHandler(object sender);
}
