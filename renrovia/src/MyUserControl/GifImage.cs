/*
 * Decodes an image source into fully composited GIF frames and plays them in a hosted Image with a
 * DispatcherTimer. Setting Source stops playback, rebuilds the frame and delay lists through
 * LoadFrames, shows frame 0 and starts the timer only when there is more than one frame. Each tick
 * advances the index, and ShowFrame swaps the bitmap and sets the interval to that frame's delay.
 * Loaded and Unloaded resume and pause the same timer, and any failure while loading is reported
 * through the bubbling ExceptionOccurred event instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Net;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Collections.Generic;

namespace renrovia.MyUserControl
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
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
        /// <summary>
        /// The handler type is the plain RoutedEventHandler, so listeners must cast the args to
        /// GifImageExceptionRoutedEventArgs to read ErrorException.
        /// </summary>
        public static readonly RoutedEvent ExceptionEvent = EventManager.RegisterRoutedEvent(
            "ExceptionOccurred", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GifImage));

        public event RoutedEventHandler ExceptionOccurred
        {
            add { AddHandler(ExceptionEvent, value); }
            remove { RemoveHandler(ExceptionEvent, value); }
        }

        private Image _image = new Image();
        private List<BitmapSource> _frames = new List<BitmapSource>();
        private List<int> _delays = new List<int>();
        private int _frameIndex;
        private DispatcherTimer _timer = new DispatcherTimer();
        private string _source;

        public GifImage()
        {
            _image.Stretch = Stretch.None;
            Content = _image;
            _timer.Tick += new EventHandler(timer_Tick);
            // Pausing on Unloaded keeps the timer from ticking while the control is out of the
            // visual tree; Loaded restarts it only for multi-frame images.
            Unloaded += (s, e) => _timer.Stop();
            Loaded += (s, e) => { if (_frames.Count > 1) _timer.Start(); };
        }

        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                try
                {
                    // Stopping first keeps a tick from indexing the lists while LoadFrames clears
                    // and refills them.
                    _timer.Stop();
                    // BitmapCacheOption.OnLoad decodes every frame now, so a null or malformed
                    // string, a missing file or a source with no frames throws here or inside
                    // LoadFrames and lands in the catch below.
                    LoadFrames(BitmapDecoder.Create(new Uri(value, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
                    _frameIndex = 0;
                    ShowFrame();
                    if (_frames.Count > 1)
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

        /// <summary>
        /// GIF frames may cover only part of the picture: each one is drawn at its offset over the
        /// previous picture (cleared first when the previous frame asks for it).
        /// </summary>
        private void LoadFrames(BitmapDecoder decoder)
        {
            _frames.Clear();
            _delays.Clear();
            // The canvas starts at the first frame's pixel size and takes the logical screen width
            // and height when the container metadata has them, because later frames may sit
            // anywhere inside that area.
            int width = decoder.Frames[0].PixelWidth;
            int height = decoder.Frames[0].PixelHeight;
            BitmapMetadata screen = decoder.Metadata as BitmapMetadata;
            if (screen != null && screen.ContainsQuery("/logscrdesc/Width"))
            {
                width = Convert.ToInt32(screen.GetQuery("/logscrdesc/Width"));
                height = Convert.ToInt32(screen.GetQuery("/logscrdesc/Height"));
            }
            BitmapSource previous = null;
            // Holds the disposal method of the frame just drawn; it decides how the next frame
            // starts, so it is updated only after the current frame is rendered.
            int disposal = 0;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
                int left = (int)Query(metadata, "/imgdesc/Left", 0);
                int top = (int)Query(metadata, "/imgdesc/Top", 0);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    // Disposal 2 starts the frame on a transparent canvas; 0, 1, 3 and any other
                    // value keep the previous composite underneath.
                    if (previous != null && disposal != 2)
                    {
                        context.DrawImage(previous, new Rect(0, 0, width, height));
                    }
                    context.DrawImage(frame, new Rect(left, top, frame.PixelWidth, frame.PixelHeight));
                }
                // Every frame becomes a full-canvas 96 DPI Pbgra32 bitmap, frozen before it is
                // stored and reused as the next background.
                RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmap.Freeze();
                _frames.Add(bitmap);
                // The delay is kept in hundredths of a second; 0 plays at 10 frames a second.
                int delay = (int)Query(metadata, "/grctlext/Delay", 10);
                // For example, a stored delay of 5 becomes 50 ms, and a missing delay defaults to
                // 10, giving 100 ms.
                _delays.Add((delay > 0 ? delay : 10) * 10);
                disposal = (int)Query(metadata, "/grctlext/Disposal", 0);
                previous = bitmap;
            }
        }

        private static long Query(BitmapMetadata metadata, string query, long defaultValue)
        {
            if (metadata != null && metadata.ContainsQuery(query))
            {
                return Convert.ToInt64(metadata.GetQuery(query));
            }
            return defaultValue;
        }

        private void ShowFrame()
        {
            _image.Source = _frames[_frameIndex];
            _timer.Interval = TimeSpan.FromMilliseconds(_delays[_frameIndex]);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The modulo wraps back to frame 0, so playback loops forever; with 4 frames, index 3
            // becomes 0.
            _frameIndex = (_frameIndex + 1) % _frames.Count;
            ShowFrame();
        }
    }

    internal class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }
}
