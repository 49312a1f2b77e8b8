/*
 * Shows one voice message as an icon with a duration label, downloading the audio file on first
 * load and playing it on click. On load, an existing local file is measured at once; otherwise
 * BeginToLoad streams it from file_url on a thread-pool task, posting percent progress and then
 * the duration to the UI through the dispatcher. GetPath turns a .caf file into a .wav beside it
 * with ffmpeg.exe from the startup folder, and both the duration reader and the MediaPlayer use
 * that path. The animation timer and the MediaPlayer events share the icon: while playing, the
 * three voice frames cycle, and when playback ends or fails the default icon returns.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using renrovia.BaseClass;
using System.Diagnostics;
using System.Windows.Input;
using MediaInfoDotNet;
using System.Windows.Threading;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// NormalVoiceUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class NormalVoiceUIControl : UserControl
    {
        /// <summary>
        /// Frames of the playing animation, cycled by timerOut. Init loads them once from the
        /// Photo/IM folder next to the executable (siteoforigin).
        /// </summary>
        BitmapImage voice1;
        BitmapImage voice2;
        BitmapImage voice3;
        /// <summary>
        /// Idle icon that stop_paly_animation restores when playback stops.
        /// </summary>
        BitmapImage default_img;
        /// <summary>
        /// Bytes received so far and the Content-Length of the download. Their ratio drives the
        /// percent label, and on failure it decides whether the partial file is deleted.
        /// </summary>
        double totalRead;
        double totalSize;
        /// <summary>
        /// Its IsEnabled state also serves as the "currently playing" flag read by the click
        /// handler.
        /// </summary>
        System.Windows.Threading.DispatcherTimer animation_timer = new System.Windows.Threading.DispatcherTimer();
        System.Media.SoundPlayer sp = new System.Media.SoundPlayer();
        /// <summary>
        /// Plays the converted .wav. Its open, end and failure events drive the animation through
        /// the handlers attached in init_player.
        /// </summary>
        MediaPlayer mp = new MediaPlayer();

        public NormalVoiceUIControl()
        {
            InitializeComponent();
            // init_player and Init only set up fields and handlers, so the images and events are
            // ready before any click or timer tick can use them.
            init_player();
            Init();
        }

        private void Init()
        {
            img.Height = 22;
            img.Width = 40;

            voice1 = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/voice1.png"));
            voice2 = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/voice2.png"));
            voice3 = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/voice3.png"));
            default_img = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/P2PVoice.png"));
        }

        public string question_id { get; set; }

        /// <summary>
        /// 语音文件大小
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// 语音文件URL
        /// </summary>
        public string file_url { get; set; }

        /// <summary>
        /// 语音文件存储地址包括文件名+后缀
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Frame counter for the animation. It is reset to 0 on start and on stop, so each playback
        /// begins with voice1.
        /// </summary>
        private int animationTick = 0;

        /// <summary>
        /// 执行外部程序并等待其结束
        /// </summary>
        /// <param name="exe">程序路径</param>
        /// <param name="arg">启动参数</param>
        /// <param name="output">错误输出的处理方法，可为null</param>
        private void ExcuteProcess(string exe, string arg, DataReceivedEventHandler output)
        {
            //声明一个Process类型的变量
            Process p = new Process();
            //设置生成Process实例的文件名
            p.StartInfo.FileName = exe;
            //设置启动进程参数
            p.StartInfo.Arguments = arg;
            // UseShellExecute must be false for RedirectStandardError to take effect. Because
            // stderr is redirected and read asynchronously by BeginErrorReadLine, a tool that
            // writes a lot to stderr cannot stall on a full pipe while WaitForExit waits.
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            if (output != null)
            {
                p.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(output);
            }
            p.Start();
            p.BeginErrorReadLine();
            // Blocks the calling thread until the process exits, so a call from the UI thread
            // holds the control until conversion finishes.
            p.WaitForExit();
            p.Close();
            p.Dispose();
        }
        // timer时间到，动画代码
        private void timerOut(object sender, object e)
        {
            this.Dispatcher.BeginInvoke(new ThreadDelegate(
                    () =>
                    {
                        animationTick++;
                        // Tick 1 shows voice1, tick 2 voice2, tick 3 voice3 and tick 4 voice1
                        // again. At the 0.5 s interval one full cycle takes 1.5 s.
                        if (animationTick % 3 == 1)
                        {
                            img.Source = voice1;
                        }
                        else if (animationTick % 3 == 2)
                        {
                            img.Source = voice2;
                        }
                        else if (animationTick % 3 == 0)
                        {
                            img.Source = voice3;
                        }
                    }
                ));
        }

        //开始播放动画
        private void start_paly_animation()
        {
            animationTick = 0;
            animation_timer.Start();
        }

        //停止播放动画
        private void stop_paly_animation()
        {
            animationTick = 0;
            animation_timer.Stop();
            this.Dispatcher.BeginInvoke(new ThreadDelegate(
                 () =>
                 {
                     img.Source = default_img;
                 }
             ));
        }

        private void mp_MediaOpened(object sender, EventArgs e)
        {
            // Restarts the animation once the media has actually opened, resetting the frame
            // counter that the click handler already started.
            start_paly_animation();
        }
        private void mp_MediaEnded(object sender, EventArgs e)
        {
            stop_paly_animation();
        }

        private void init_player()
        {
            animation_timer.Interval = TimeSpan.FromSeconds(0.5);
            //设置timer执行的代码
            animation_timer.Tick += new EventHandler(timerOut);
            mp.MediaOpened += mp_MediaOpened;
            mp.MediaEnded += mp_MediaEnded;
            // A failed open or decode is handled like a normal end, so the animation stops and the
            // idle icon comes back instead of cycling on.
            mp.MediaFailed += mp_MediaEnded;
        }

        /// <summary>
        /// Playback goes through WPF's MediaPlayer; ffmpeg is used only inside GetPath, to produce
        /// the file that is played.
        /// </summary>
        private void play_with_ffmpeg()
        {
            string path = GetPath();
            mp.Open(new Uri(path));
            mp.Play();
        }

        private string GetPath()
        {
            // The executable path is wrapped in quotes so that a startup folder containing spaces
            // is passed as one file name.
            string file = "\"" + System.Windows.Forms.Application.StartupPath + @"\ffmpeg.exe" + "\"";
            // Example: "C:\v\a.caf" gives "C:\v\a.wav". A name without ".caf" comes back
            // unchanged, so the existence check finds the original file and no conversion runs.
            string filename = Filename.Replace(".caf", ".wav");
            if (!System.IO.File.Exists(filename))
            {
                // Conversion runs only when the .wav is missing, so later plays and duration reads
                // reuse it. Input and output are quoted for paths with spaces, and the -vol option
                // changes the audio volume during conversion.
                string cmd = "-i " + "\"" + Filename + "\"" + " -vol 2000 " + "\"" + filename + "\"";
                ExcuteProcess(file, cmd, null);
            }
            return filename;
        }

        private void UserControl_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(Filename))
                {
                    // A running timer means playback is in progress, so each click toggles between
                    // stop and play.
                    if (animation_timer.IsEnabled)
                    {//如果已经开始语音播放动画就关闭它
                        mp.Stop();
                        stop_paly_animation();
                    }
                    else
                    {//如果没有动画就开始播放
                        // The animation starts before play_with_ffmpeg, so the icon already moves
                        // while a first-time conversion is running.
                        start_paly_animation();
                        play_with_ffmpeg();
                    }
                }
                else
                {
                    // Shown when the voice file is not on disk, for example before the download
                    // finishes or after a failed download removed it.
                    MyMessageBox.Show(Application.Current.Resources["OpenFileFailTip"].ToString(), "", "");
                }
            }
            catch (Exception ex)
            {
                Global.log.Error(ex.Message);
            }
        }

        private async Task BeginToLoad()
        {
            Stream stream_response = null;
            Stream stream_save = null;
            try
            {
                HttpWebRequest request_file = (HttpWebRequest)HttpWebRequest.Create(file_url);
                // An empty WebProxy makes the request connect directly instead of through the
                // system proxy.
                request_file.Proxy = new WebProxy();
                request_file.Method = "GET";
                // Limits the wait for GetResponse to 10 seconds; a timeout throws and ends in the
                // catch block.
                request_file.Timeout = 10 * 1000;
                using (var response = request_file.GetResponse() as HttpWebResponse)
                {
                    if (response == null)
                    {
                        LoadFail();
                        return;
                    }

                    totalSize = response.ContentLength;

                    // With no Content-Length (-1) or an empty body, the method returns without
                    // writing a file or calling LoadFail, so the loading icon stays.
                    if (totalSize <= 0)
                        return;

                    stream_response = response.GetResponseStream();
                    if (stream_response == null)
                    {
                        LoadFail();
                        return;
                    }

                    int iReadCount = 0;
                    byte[] btArray = new byte[1024];
                    string dirPath = string.Empty;
                    // The folder is everything before the last backslash, e.g. "D:\voice\a.caf"
                    // gives "D:\voice". A name without a backslash makes Substring throw, which
                    // leads to the catch block and LoadFail.
                    dirPath = Filename.Substring(0, Filename.LastIndexOf(@"\"));
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    // FileMode.Create truncates any existing file with this name.
                    stream_save = new FileStream(Filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    iReadCount = stream_response.Read(btArray, 0, 1024);

                    while (iReadCount > 0)
                    {
                        // Example: with totalSize 4096, after two full 1024-byte chunks totalRead
                        // is 2048 and the label shows 50%. The lambda reads the fields when it
                        // runs, so it can show a later value than the one at the time of posting.
                        totalRead += (double)iReadCount;
                        this.Dispatcher.BeginInvoke((ThreadDelegate)(() =>
                        {
                            double progress = (totalRead / totalSize) * 100d;
                            percent.Text = ((int)(progress)).ToString() + "%";
                        }), DispatcherPriority.Input);
                        stream_save.Write(btArray, 0, iReadCount);
                        iReadCount = stream_response.Read(btArray, 0, 1024);
                    }
                }

                if (stream_response != null)
                {
                    stream_response.Close();
                    stream_response.Dispose();
                }

                if (stream_save != null)
                {
                    stream_save.Flush();
                    stream_save.Close();
                    stream_save.Dispose();
                }
                request_file.Abort();
                // Runs on the background thread, so any ffmpeg conversion and the MediaInfo read
                // finish before the duration is posted to the UI.
                var seconds = GetCTS();
                this.Dispatcher.BeginInvoke(new ThreadDelegate(
                                () =>
                                {
                                    percent.Text = "";
                                    percent.Visibility = Visibility.Hidden;
                                    duration.Text = seconds.ToString();
                                    img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/P2PVoice.png"));
                                }
                            ), DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                Global.log.Error("load message pic failed,the reason is:" + ex.Message);
                // A download broken off leaves a partial file that would count as cached; it is
                // removed so the next load fetches the voice again.
                if (stream_save != null && totalRead < totalSize)
                {
                    stream_save.Dispose();
                    File.Delete(Filename);
                }
                LoadFail();
            }
        }

        /// <summary>
        /// 下载失败
        /// </summary>
        private void LoadFail()
        {
            // Send is the highest dispatcher priority, so the failure icon goes ahead of progress
            // updates still queued at Input priority.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(
                () =>
                {
                    percent.Text = "";
                    percent.Visibility = Visibility.Hidden;
                    img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/volicefail1.png"));
                }
            ), DispatcherPriority.Send);
        }

        /// <summary>
        /// 加载语音文件，本地不存在时下载
        /// </summary>
        private void UserControl_Loaded_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A cached file skips the network. GetCTS runs here on the UI thread and may
                // convert the file first.
                if (File.Exists(Filename))
                {
                    var seconds = GetCTS();
                    duration.Text = seconds.ToString();
                    img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/P2PVoice.png"));
                    return;
                }
                else
                {
                    img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/voiceloading1.png"));//正在加载的图片
                    Func<Task> downloadFunc = async () =>
                    {
                        await BeginToLoad();
                    };
                    // Started without awaiting so the UI thread is not held. Exceptions inside
                    // BeginToLoad are caught there, not by this try block.
                    Task.Run(downloadFunc);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("下载语音异常：" + ex.Message);
            }

        }

        /// <summary>
        /// 获取转化的时分秒结构
        /// </summary>
        /// <returns></returns>
        private ConvertToSeconds GetCTS()
        {
            string file = GetPath();
            MediaFile mfile = new MediaFile(file);
            // MediaInfo reports the general stream duration in milliseconds.
            int num = ((MediaInfoDotNet.Models.GeneralStream)mfile).duration;
            // Converts to whole seconds, rounded down, with a minimum of 1: 2500 ms gives 2, and
            // 800 ms gives 0, which is raised to 1.
            num = num / 1000 > 0 ? num / 1000 : 1;
            return new ConvertToSeconds() { Seconds = num };
        }
    }
}
