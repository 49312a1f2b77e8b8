using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Net;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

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
    /// 播放GIF动画（表情）
    /// </summary>
    public class GifImage : UserControl
    {
        public static readonly RoutedEvent ExceptionEvent = EventManager.RegisterRoutedEvent(
            "ExceptionOccurred", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GifImage));

        public event RoutedEventHandler ExceptionOccurred
        {
            add { AddHandler(ExceptionEvent, value); }
            remove { RemoveHandler(ExceptionEvent, value); }
        }

        private Image _image = new Image();
        private BitmapDecoder _decoder;
        private int _frameIndex;
        private DispatcherTimer _timer = new DispatcherTimer();
        private string _source;

        public GifImage()
        {
            _image.Stretch = System.Windows.Media.Stretch.None;
            Content = _image;
            _timer.Tick += new EventHandler(timer_Tick);
            Unloaded += (s, e) => _timer.Stop();
            Loaded += (s, e) => { if (_decoder != null && _decoder.Frames.Count > 1) _timer.Start(); };
        }

        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                try
                {
                    _timer.Stop();
                    _decoder = BitmapDecoder.Create(new Uri(value, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    _frameIndex = 0;
                    ShowFrame();
                    if (_decoder.Frames.Count > 1)
                    {
                        _timer.Start();
                    }
                }
                catch (Exception ex)
                {
                    GifImageExceptionRoutedEventArgs args = new GifImageExceptionRoutedEventArgs(ExceptionEvent, this);
                    args.ErrorException = ex;
                    RaiseEvent(args);
                }
            }
        }

        private void ShowFrame()
        {
            BitmapFrame frame = _decoder.Frames[_frameIndex];
            _image.Source = frame;
            // The frame delay is kept in hundredths of a second; 0 plays at 10 frames a second.
            int delay = 10;
            try
            {
                BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
                if (metadata != null && metadata.ContainsQuery("/grctlext/Delay"))
                {
                    delay = Convert.ToInt32(metadata.GetQuery("/grctlext/Delay"));
                }
            }
            catch (Exception)
            {
            }
            _timer.Interval = TimeSpan.FromMilliseconds((delay > 0 ? delay : 10) * 10);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            _frameIndex = (_frameIndex + 1) % _decoder.Frames.Count;
            ShowFrame();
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
