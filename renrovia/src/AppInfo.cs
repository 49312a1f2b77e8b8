/*
 * Plain data holders for app catalog entries: AppInfo for a listed app, AppDetailInfo for a detail
 * record with a nested ScreenImage list, and AppClassInfo, which combines class fields with a full
 * set of app fields. They hold only strings, a few numbers and one list. No member parses,
 * validates or fetches anything, so whoever fills them decides the format of every string. AppInfo
 * alone implements INotifyPropertyChanged, and InstallStatus is the only property that raises its
 * event. AppInfo and AppClassInfo each also expose a property that returns the object itself.
 */
using log4net.Layout;
using System.Collections.Generic;
using System.ComponentModel;

namespace renrovia
{
    public class AppInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for InstallStatus, starting at 0. Writing this field directly skips the
        /// PropertyChanged notification that the property setter raises.
        /// </summary>
        private int _InstallStatus = 0;
        public string AppID { get; set; }
        public string AppName { get; set; }
        public string AppType { get; set; }
        public string AppVersion { get; set; }
        public string AppLogo { get; set; }
        public string AppPublishTime { get; set; }
        public string AppAuthor { get; set; }
        public string AppRemarks { get; set; }
        public string AppDescUrl { get; set; }
        public string AppInstallURL { get; set; }
        public string AppLoadURL { get; set; }
        public string AppPackge { get; set; }
        public string Transact_Key { get; set; }
        public string Enter_Code { get; set; }
        public string Enter_Name { get; set; }
        public string Param { get; set; }

        public string CommParam { get; set; }

        public string AppClass1Name { get; set; }
        /// <summary>
        /// Held as text, so ordering by this value without parsing it compares characters: "10"
        /// sorts before "9".
        /// </summary>
        public string AppClass1Priority { get; set; }
        public string AppClass1Code { get; set; }

        public string AppClass2Name { get; set; }
        public string AppClass2Priority { get; set; }
        public string AppClass2Code { get; set; }
        public string Priority { get; set; }

        public string Image { get; set; }
        public string AttrCode { get; set; }

        public string AttrName { get; set; }


        public string UpdateTime { get; set; }

        public int InstallStatus
        {
            get { return _InstallStatus; }
            // Raises PropertyChanged on every set, even when the new value equals the old one, so
            // setting 1 twice notifies listeners twice. The name passed must match the property
            // name exactly for listeners that filter by name.
            set { _InstallStatus = value; this.OnPropertyChanged("InstallStatus"); }
        }
        /// <summary>
        /// Returns this same instance, not a copy, so anything changed through it changes the
        /// object itself.
        /// </summary>
        public AppInfo AppInfoPtr
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Sets most string properties to empty. AppID, AppName, Platform, IsNeedUpdate, AppSize,
        /// Package_type, IsAdmin and Browser are not touched and start as null, so code that
        /// compares or concatenates them must handle null.
        /// </summary>
        public AppInfo()
        {
            AppType = "";
            AppVersion = "";

            AppLogo = "";
            AppPublishTime = "";
            AppAuthor = "";
            AppRemarks = "";

            AppDescUrl = "";
            AppInstallURL = "";
            AppLoadURL = "";

            AppPackge = "";
            Transact_Key = "";
            Enter_Code = "";

            Enter_Name = "";
            Param = "";

            this.CommParam = "";


            AppClass1Name = "";
            AppClass1Code = "";
            AppClass1Priority = "";
            AppClass2Code = "";
            AppClass2Name = "";
            AppClass2Priority = "";
            Priority = "";
            Image = "";

            AttrCode = "";

            AttrName = "";
            UpdateTime = "";

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed. Otherwise it calls the subscribed handlers
        /// with this object as sender and the given name as PropertyName.
        /// </summary>
        protected void OnPropertyChanged(string value)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(value));
            }
        }

        public string Platform
        {
            get;
            set;
        }

        public string IsNeedUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Not set by the constructor, so it reads 0 until assigned. A zero here cannot be told
        /// apart from a value that was never filled.
        /// </summary>
        public int Download_times
        {
            get;
            set;
        }

        /// <summary>
        /// A double here, while AppDetailInfo.Grade and AppClassInfo.Grade are strings, so moving a
        /// grade between these types needs parsing or formatting.
        /// </summary>
        public double Grade
        {
            get;
            set;
        }

        public string AppSize
        {
            get;
            set;
        }

        public string Package_type
        {
            get;
            set;
        }

        public string IsAdmin
        {
            get;
            set;
        }
        public string Browser
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 应用详情
    /// </summary>
    public  class AppDetailInfo
    {
        /// <summary>
        /// The class has no constructor, so every string property starts as null. ScreenImageList
        /// is the only member that starts with a value, an empty list.
        /// </summary>
        public string AppID { get; set; }

        public string Openid { get; set; }

        public string Appkey { get; set; }

        public string Logo { get; set; }

        public string Platform { get; set; }

        public string Load_url { get; set; }

        public string Install_url { get; set; }

        public string Required { get; set; }

        public string CopyRight { get; set; }

        public string AppName { get; set; }

        public string AppDesc { get; set; }

        public string AppLevel { get; set; }

        public string Recommand { get; set; }

        public string Packagename { get; set; }

        public string Lang { get; set; }

        public string Fee_type { get; set; }

        public string Remark { get; set; }

        public string Price { get; set; }

        public string Price_suf { get; set; }

        public string App_version { get; set; }

        public string PriceType { get; set; }

        public string OrderNum { get; set; }

        public string DownloadTimes { get; set; }

        public string Grade { get; set; }

        public string Region { get; set; }

        public string AppSize { get; set; }

        public string Update_time { get; set; }

        public string Developer { get; set; }

        public string Developername { get; set; }

        public string Developer_url { get; set; }

        public string App_class { get; set; }

        public string Age_limit { get; set; }

        public string Compatibility { get; set; }

        public string Family_share { get; set; }



        /// <summary>
        /// 应用包类型(zip or apk)
        /// </summary>
        public string Package_type { get; set; }

        public string Browser
        {
            get;
            set;
        }


        /// <summary>
        /// 长截图
        /// </summary>
        private List<ScreenImage> _screenImagelist = new List<ScreenImage>();

        /// <summary>
        /// The getter returns the stored list itself, so adding to the returned list changes this
        /// object. The setter accepts any value, including null, which replaces the empty list
        /// created with the object.
        /// </summary>
        public List <ScreenImage> ScreenImageList
        {
            get { return _screenImagelist; }

            set { _screenImagelist = value; }
        }

         /// <summary>
       /// Gif图_播放时长
        /// </summary>
        public string Duration
        {
            get;
            set;
        }
        /// <summary>
        /// Nested type, so outside code names it AppDetailInfo.ScreenImage. Each entry holds an id
        /// and a url, both null until set.
        /// </summary>
        public class ScreenImage
        {
            public string id
            {
                get;
                set;
            }

            public string url
            {
                get;
                set;
            }
        }
    }

    public class AppClassInfo
    {
        /// <summary>
        /// Sets only the first seven properties to empty strings. Every property from Age_limit
        /// onward stays null until assigned, unlike AppInfo, whose constructor empties most of its
        /// strings.
        /// </summary>
        public AppClassInfo()
        {
            ClassId = "";
            ClassName = "";
            LogoUrl = "";
            Level = "";
            Code = "";
            Priority = "";
            Image = "";
        }
        public string ClassId { get; set; }
        public string ClassName { get; set; }
        public string LogoUrl { get; set; }
        public string Level { get; set; }
        /// <summary>
        /// 自定义编号,();分割
        /// </summary>
        public string Code { get; set; }
        public string Priority { get; set; }
        public string Image { get; set; }
        public string Age_limit { get; set; }
        public string AppDesc { get; set; }
        public string AppID { get; set; }
        public string AppLevel { get; set; }
        public string AppName { get; set; }
        public string AppSize { get; set; }
        public string App_class { get; set; }
        public string App_version { get; set; }
        public string Appkey { get; set; }
        public string Browser { get; set; }
        public string Compatibility { get; set; }
        public string Copyright { get; set; }
        public string Developer { get; set; }
        public string Developer_url { get; set; }
        public string Developername { get; set; }
        public string Drawlive_times { get; set; }
        public string Duration { get; set; }
        public string Family_share { get; set; }
        public string Fee_type { get; set; }
        public string Grade { get; set; }
        public string Install_url { get; set; }
        public string IsAppCome { get; set; }
        public string Lang { get; set; }
        public string Load_url { get; set; }
        public string Logo { get; set; }
        public string OrderNum { get; set; }
        public string Package_type { get; set; }
        public string Packagename { get; set; }
        public string Platform { get; set; }
        public string Price { get; set; }
        public string PriceType { get; set; }
        public string Price_suf { get; set; }
        public string Recommand { get; set; }
        public string Region { get; set; }
        public string Remark { get; set; }
        public string Required { get; set; }
        public string Row_num { get; set; }
        public string Update_time { get; set; }

        /// <summary>
        /// Returns this same instance, not a copy, so writes through it land on the object itself.
        /// </summary>
        public AppClassInfo AppClassInfoPtr
        {
            get
            {
                return this;
            }
        }
    }
}
