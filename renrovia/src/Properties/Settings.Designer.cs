using System.Runtime.CompilerServices;

namespace renrovia.Properties
{
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public Settings()
        {
        }

        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// 是否启用ctrl作为抢微包辅助键
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool isCtrlHotKey
        {
            get
            {
                return ((bool)(this["isCtrlHotKey"]));
            }
            set
            {
                this["isCtrlHotKey"] = value;
            }
        }

        /// <summary>
        /// 是否启用Alt作为抢微包辅助键
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool isAltHotKey
        {
            get
            {
                return ((bool)(this["isAltHotKey"]));
            }
            set
            {
                this["isAltHotKey"] = value;
            }
        }

        /// <summary>
        /// 设置自定义的抢微包快捷键
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A")]
        public System.Windows.Forms.Keys HotKey
        {
            get
            {
                return ((System.Windows.Forms.Keys)(this["HotKey"]));
            }
            set
            {
                this["HotKey"] = value;
            }
        }

        /// <summary>
        /// 设置默认的抢微包快捷键
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A")]
        public System.Windows.Forms.Keys DefaultHotKey
        {
            get
            {
                return ((System.Windows.Forms.Keys)(this["DefaultHotKey"]));
            }
            set
            {
                this["DefaultHotKey"] = value;
            }
        }

        /// <summary>
        /// 重置抢微包快捷键
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Z")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public System.Windows.Forms.Keys ZHotKey
        {
            get
            {
                return ((System.Windows.Forms.Keys)(this["ZHotKey"]));
            }
            set
            {
                this["ZHotKey"] = value;
            }
        }
    }
}
