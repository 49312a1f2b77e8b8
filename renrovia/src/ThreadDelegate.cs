namespace renrovia
{
    /// <summary>
    /// Work queued on a Dispatcher.
    /// </summary>
    public delegate void ThreadDelegate();

    /// <summary>
    /// Hands a captured screen picture (a file path) to the chat page that sends it.
    /// </summary>
    public delegate void OnSendScreenImg(string fileName);
}
