using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Net;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace renrovia.MyUserControl
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Not set by the constructor, so it stays null until the raiser assigns it.
        /// </summary>
        public Exception ErrorException;
        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        {
             
        }
    }

    /// <summary>
    /// Bundles the request, the streams and the read buffer of one image download.
    /// </summary>
    internal class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }
}
