/*
 * Keeps a per-account cache of avatar file paths loaded from the local SQLite store and refreshes
 * it in the background. A caller asking for an avatar gets the cached path or the bundled default
 * image at once, and the account is queued. A looping background task drains that queue and runs
 * refreshes that ask the server whether a newer image exists, download it into the resource
 * folder, record a timestamp and raise AvaterChanged. UpdateAvater and ImUpdateAvater read
 * LocalAvaterDic without a null check, so Init has to load it first; the class also builds
 * four-image chat room lists and turns image files into WPF ImageSources through GDI bitmaps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace renrovia
{
    public class AvaterManager
    {
        #region Event
        public delegate void AvaterChangedHandler(string account, string avaterPath);
        /// <summary>
        /// Raised by UpdateAvater after a new image is saved, so handlers run on a thread-pool
        /// thread rather than the UI thread.
        /// </summary>
        public event AvaterChangedHandler AvaterChanged;

        protected void OnAvaterChanged(string account, string avaterPath)
        {
            if (AvaterChanged != null)
            {
                AvaterChanged(account, avaterPath);
            }
        }
        #endregion

        #region 构造
        /// <summary>
        /// Maps account to AvaterInfo (path and timestamp string); it stays null until Init loads
        /// it, and AddLocalAvaterDic writes to it under _dic_locker.
        /// </summary>
        public Dictionary<string, AvaterInfo> LocalAvaterDic;
        //聊天室用的图片列表
        public Dictionary<string, List<string>> ChatroomImageDic = new Dictionary<string, List<string>>();
        public AvaterManager()
        {

        }
        #endregion

        #region 成员
        /// <summary>
        /// Number of UpdateAvater calls in progress, changed with Interlocked and read by the loop
        /// to cap concurrent refreshes at 10.
        /// </summary>
        int _taskCount = 0;

        ImageSource _defaultAvater;

        /// <summary>
        /// Accounts waiting for a refresh; AddAvaterList keeps it free of duplicates.
        /// </summary>
        List<string> _avaterList = new List<string>();
        /// <summary>
        /// Last time each account was queued, used by AddAvaterList for its five-minute throttle.
        /// </summary>
        Dictionary<string, DateTime> _updatedAvaterDic = new Dictionary<string, DateTime>();

        object _list_locker = new object();//AvaterList线程锁
        object _dic_locker = new object();//LocalAvater线程锁
        #endregion
        #region 初始化头像数据
        public void Init()
        {
            InitLocalAvater();

            // The loop never ends, so it occupies a thread-pool task for the life of the process.
            Task.Run(new Action(UpdateAvaterTask));
        }

        async void UpdateAvaterTask()
        {
            while (true)
            {
                if (_avaterList.Count > 0)
                {
                    // Takes the oldest account and removes it before dispatching, so the same
                    // account can be queued again while its refresh runs.
                    string account = _avaterList[0];
                    RemoveAvaterList(account);

                    // When 10 or more refreshes are running, the account already removed is not
                    // retried here; it returns only if something queues it again.
                    if (_taskCount < 10)
                    {
                        // Fire-and-forget: the returned task is not awaited, and UpdateAvater
                        // handles its own errors.
                        Task.Run(() => {
                            UpdateAvater(account);
                        });
                    }
                    else
                    {
                        await Task.Delay(100);
                    }
                   
                }
                else
                {
                    await Task.Delay(200);
                }
            }
        }

        private async Task UpdateAvater(string account)
        {
            // The decrement sits after the try/catch, so the counter is restored even when the
            // refresh throws.
            System.Threading.Interlocked.Increment(ref _taskCount);
            try
            {
                string timeStamp = null;
                // With no local entry the timestamp stays null, and the server's answer alone
                // decides whether to download.
                if (LocalAvaterDic.ContainsKey(account))
                {
                    timeStamp = LocalAvaterDic[account].TimeStamp;
                }
                bool needUpdate = await Global.HttpClient.CheckAvater(account, timeStamp, 1);
                if (needUpdate)
                {
                    MyHttpClient.DownloadPhotoEventArgs args = await Global.HttpClient.RequestDownloadAvaterAsyn(account, 1);
                    // Only Status 0 with a non-null result leads to writing a file; any other
                    // result leaves cache and disk unchanged.
                    if (args != null && args.Status == 0)
                    {
                        string resourcePath = Global.ResourceDir;
                        string avaterDir = resourcePath + "avaterImage\\";
                        string path = avaterDir + account + "." + args.PhotoType;
                        // An account containing ..\ could resolve outside the folder; the throw is
                        // caught below and only logged.
                        if (!IsInsideFolder(path, avaterDir))
                        {
                            throw new InvalidOperationException("Avater path is outside the avater folder: " + account);
                        }
                        byte[] imageArray = Convert.FromBase64String(args.PhotoContent);
                        // FileMode.Create truncates any existing file for the account, so the new
                        // image replaces the old one.
                        FileStream myStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        if (myStream != null)
                        {
                            await myStream.WriteAsync(imageArray, 0, imageArray.Count());
                            await myStream.FlushAsync();
                            myStream.Close();
                            myStream.Dispose();
                        }

                        //更新数据库缓存记录的时间戳
                        DateTime time = DateTime.Now;
                        // Stored in the current culture's format; ImUpdateAvater parses it back
                        // with DateTime.Parse, so both rely on the same culture.
                        timeStamp = time.ToString();
                        // The database is updated first, then the in-memory entry, then listeners
                        // are told the new path.
                        await Global.SQLiteClient.InsertAvater(account, path, timeStamp);
                        AddLocalAvaterDic(account, path, timeStamp);
                        OnAvaterChanged(account, path);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("UpdateAvater error:" + ex.StackTrace);
            }
            System.Threading.Interlocked.Decrement(ref _taskCount);
        }

        //收到聊天消息，根据更新时间戳时间更新头像
        public void ImUpdateAvater(string account, string time)
        {
            // Only accounts already cached are refreshed from chat messages; unknown accounts are
            // ignored.
            if (LocalAvaterDic.ContainsKey(account))
            {
                if (string.IsNullOrEmpty(LocalAvaterDic[account].TimeStamp) == false)
                {
                    DateTime timeStamp = DateTime.Parse(LocalAvaterDic[account].TimeStamp);
                    // A message time earlier than the cached one is skipped: cached 10:00, message
                    // 09:59 returns, while 10:00 or later is queued.
                    if (DateTime.Parse(time).CompareTo(timeStamp) < 0)
                    {
                        return;
                    }
                }
                // isIm true bypasses the five-minute throttle in AddAvaterList.
                AddAvaterList(account, true);
            }
        }
        private void InitLocalAvater()
        {
            // Loads only once; calling Init again keeps the existing dictionary.
            if (LocalAvaterDic == null)
            {
                LocalAvaterDic = Global.SQLiteClient.GetLocalAvater();
            }
        }
        #endregion

        #region 获取头像列表和头像
        //获取聊天室成员头像
        public async Task<List<string>> GetChatroomImageList(string roomId)
        {
            List<string> chatroomImageList = null;
            try
            {
                // A cached entry is returned as is, even a null list stored after a failed query.
                if (ChatroomImageDic.ContainsKey(roomId))
                {
                    chatroomImageList = ChatroomImageDic[roomId];
                    return chatroomImageList;
                }
                else
                {
                    // Called synchronously; the method never awaits, so it runs entirely on the
                    // caller's thread.
                    var result = Global.HttpClient.RequestQueryChatroomMembers(roomId);
                    if (result.status == 0 && result.MemberList != null && result.MemberList.Count != 0)
                    {
                        int num = 0;
                        chatroomImageList = new List<string>();
                        foreach (ChatroomMemberInfo item in result.MemberList)
                        {
                            string account = item.UserJID;
                            // A JID like u100@host becomes u100; a JID without @, or starting with
                            // it, is skipped.
                            if (account.IndexOf("@") > 0)
                            {
                                account = account.Substring(0, account.IndexOf("@"));
                                //获取本地已缓存的头像（不管是否是最新的）
                                if (LocalAvaterDic.ContainsKey(account) == false) continue;
                                chatroomImageList.Add(LocalAvaterDic[account].Path);
                                num++;//统计取得的头像数目，如果不足4个以带有default.png的列表补充至4个
                            }
                            if (num == 4) break;
                        }
                        // If no member has a cached avatar the list stays empty; with 1 found, 3
                        // default paths are added to reach 4.
                        if (num != 0)
                        {
                            for (int i = 0; i < 4 - num; i++)
                            {
                                chatroomImageList.Add(AppDomain.CurrentDomain.BaseDirectory + "Photo/avater/default.png");
                            }
                        }
                    }
                }
                // Stores the result even when it is null, so later calls for the room return it
                // without querying again.
                if (ChatroomImageDic.ContainsKey(roomId) == false)
                {
                    ChatroomImageDic.Add(roomId, chatroomImageList);
                }
            }
            catch (Exception ex)
            {
                Global.log.Info("get ChatRoomImage failed the reaon is：" + ex.Message);
            }
            return chatroomImageList;
        }

        #region 获取某人的头像
        /// <summary>
        /// Returns the cached path at once, stale or not, or the default path, and queues the
        /// account for a background check.
        /// </summary>
        private string GetAvater(string account)
        {
            string chatRoomAvater = AppDomain.CurrentDomain.BaseDirectory + "Photo/avater/default.png";

            try
            {
                if (LocalAvaterDic != null && LocalAvaterDic.ContainsKey(account))
                {
                    chatRoomAvater = LocalAvaterDic[account].Path;
                }
                AddAvaterList(account);
            }
            catch (Exception ex)
            {
                Global.log.Error("GetAvater Account failed：" + ex.StackTrace);
            }
            return chatRoomAvater;
        }

        /// <summary>
        /// A queued account is not added twice; a non-IM request within five minutes of the last
        /// queuing is dropped (queued 12:00, ignored at 12:03, queued at 12:06), while IM requests
        /// always queue and reset the time.
        /// </summary>
        private void AddAvaterList(string account, bool isIm = false)
        {
            lock (_list_locker)
            {
                if (_avaterList.Contains(account) == false)
                {
                    DateTime now = DateTime.Now;
                    if (_updatedAvaterDic.ContainsKey(account))
                    {
                        DateTime time = _updatedAvaterDic[account];
                        if (isIm == false)
                        {
                            if (now.Subtract(time).TotalMinutes < 5)
                            {
                                return;
                            }
                        }
                        _updatedAvaterDic[account] = now;
                    }
                    else
                    {
                        _updatedAvaterDic.Add(account, now);
                    }
                    _avaterList.Add(account);
                }
            }
        }

        private void RemoveAvaterList(string account)
        {
            lock (_list_locker)
            {
                if(_avaterList.Contains(account))
                {
                    _avaterList.Remove(account);
                }
            }
        }
        /// <summary>
        /// An existing AvaterInfo is updated in place, so code holding that object sees the new
        /// path and timestamp.
        /// </summary>
        private void AddLocalAvaterDic(string account, string path, string timeStamp)
        {
            lock (_dic_locker)
            {
                if (LocalAvaterDic != null)
                {
                    if (LocalAvaterDic.ContainsKey(account))
                    {
                        LocalAvaterDic[account].TimeStamp = timeStamp;
                        LocalAvaterDic[account].Path = path;
                    }
                    else
                    {
                        LocalAvaterDic.Add(account, new AvaterInfo() { Account = account, Path = path, TimeStamp = timeStamp });
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Utility函数
        //将其他图片格式转化为BitmapImage格式的Bitmap图片
        private BitmapSource ToBitmapSource(System.Drawing.Bitmap bmp)
        {
            try
            {
                // GetHbitmap creates a GDI handle that the WPF source copies, so the handle is
                // deleted right after; any failure returns null.
                IntPtr hBitmap = bmp.GetHbitmap();
                BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);// release the HBitmap
                return source;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The trailing separator keeps a sibling such as avaterImageX from matching avaterImage;
        /// the check ignores case.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        //获得ImageSource
        public ImageSource GetAvaterImage(string account)
        {
            try
            {
                // Empty account gives null; otherwise GetBitmap's own fallback usually yields the
                // default image.
                if (string.IsNullOrEmpty(account)) return null;
                string avaterPath = null;
                avaterPath = GetAvater(account);
                var imageSource = GetBitmap(avaterPath);
                return imageSource;
            }
            catch (Exception ex)
            {
                Global.log.Error("get ChatRoomImage failed the reaon is：" + ex.Message);
                return GetDefaultAvater();
            }
        }

        //根据图片路径获取头像
        public ImageSource GetBitmap(string path)
        {
            ImageSource imignSource = null;
            try
            {
                if (File.Exists(path))
                {
                    // The file is read fully into memory, so no handle to it stays open after
                    // loading.
                    byte[] buffer = File.ReadAllBytes(path);
                    MemoryStream ms = new MemoryStream(buffer);
                    System.Drawing.Bitmap bmpImage = new System.Drawing.Bitmap(ms);//创建bitmap
                    imignSource = ToBitmapSource(bmpImage);//转成图片BitmapImage格式的Bitmap图片
                    ms.Close();
                    bmpImage.Dispose();
                }
                else
                {
                    imignSource = GetDefaultAvater();
                }
            }
            catch (Exception)
            {
                imignSource = GetDefaultAvater();
            }
            return imignSource;
        }
        //Default.png
        public ImageSource GetDefaultAvater()
        {
            // Built once and reused; if default.png cannot be read this throws, including when
            // reached from GetBitmap's catch.
            if (_defaultAvater == null)
            {
                byte[] buffer = File.ReadAllBytes(AppDomain.CurrentDomain.BaseDirectory + "Photo/avater/default.png");
                MemoryStream ms = new MemoryStream(buffer);
                System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(ms);
                _defaultAvater = ToBitmapSource(bitMap);
                ms.Close();
                bitMap.Dispose();
            }
            return _defaultAvater;
        }
        #endregion
    }
}
