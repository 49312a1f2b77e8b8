/*
 * Plays one video from a URL in a manually driven MediaElement: it starts when the control loads
 * and closes when it unloads. isPlaying follows the play state so that clicking the picture
 * switches between pause and play, and the ended and failed events keep it in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// ViewWindow 中的视频播放控件：WPF 的 MediaElement 播放 url，点击画面暂停或继续
    /// </summary>
    public class MediaControl : UserControl
    {
        private MediaElement media = new MediaElement();
        private bool isPlaying = true;

        public MediaControl(string url)
        {
            // Manual behaviour is what lets the Play, Pause and Stop calls here drive playback.
            media.LoadedBehavior = MediaState.Manual;
            media.UnloadedBehavior = MediaState.Close;
            media.Source = new Uri(url, UriKind.RelativeOrAbsolute);
            // Played to the end, the video goes back to its start and waits for a click.
            media.MediaEnded += (s, e) => { media.Stop(); isPlaying = false; };
            media.MediaFailed += (s, e) => Global.log.Error("play video failed,the reason is:" + e.ErrorException.Message);
            media.MouseLeftButtonUp += media_MouseLeftButtonUp;
            Content = media;
            Loaded += (s, e) => { media.Play(); isPlaying = true; };
            Unloaded += (s, e) => media.Close();
        }

        private void media_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isPlaying)
            {
                media.Pause();
            }
            else
            {
                media.Play();
            }
            isPlaying = !isPlaying;
        }
    }
}
