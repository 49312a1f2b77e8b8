namespace ScreenCapture
{
    /// <summary>
    /// The mouse button change an MHookEventArgs reports.
    /// </summary>
    public enum ButtonStatus
    {
        LeftDown,
        LeftUp,
        RightDown,
        RightUp,
        None
    }
}
