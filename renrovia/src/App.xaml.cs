/*
 * Starts the program only with administrator rights and as a single instance, then hosts the WPF
 * application inside that process. Main first checks the current Windows identity, and a non-admin
 * process asks the shell to relaunch the executable elevated and then exits. The elevated process
 * hands control to a Visual Basic single-instance manager. Its first startup builds and runs the
 * WPF App, while later launches only bring the existing main window forward. The App loads
 * localized string resources when it is constructed and configures log4net before it creates the
 * main window.
 */
using System;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;
using log4net.Config;
using log4net;
using System.Diagnostics;

namespace renrovia
{
    public class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
          
            // Runs before the single-instance manager, so a non-elevated launch exits without ever
            // registering as the running instance.
            CheckAdministrator();

            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }

        static void CheckAdministrator()
        {
            try
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                bool bRet = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                if (!bRet)
                {
                    //权限检查
                    // Under .NET the assembly is renrovia.dll; the program to start again is the .exe.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(Environment.ProcessPath);
                    //设置启动动作,确保以管理员身份运行
                    processStartInfo.UseShellExecute = true;
                    // With shell execute enabled, the runas verb makes Windows show the elevation
                    // prompt for the relaunched copy.
                    processStartInfo.Verb = "runas";
                    //如果管理员权限执行过程出错
                    try
                    {
                        System.Diagnostics.Process.Start(processStartInfo);
                    }
                    catch (Exception ex)
                    {
                        Global.log.Error(@"管理员身份运行：" + ex.Message);
                    }
                    // Reached whether or not the elevated start succeeded, so a declined prompt
                    // also ends this process instead of letting it continue without rights.
                    System.Environment.Exit(0);
                }
                
            }
            catch (Exception ex)
            {
                // A failure of the check itself is only logged, and startup then continues in the
                // current, unelevated process.
                Global.log.Error(@"检查管理员身份运行：" + ex.Message);
            }
        }

    }

    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private App app;

        public SingleInstanceManager()
        {
            // With this set, a second launch does not start another app; the base class raises
            // OnStartupNextInstance in the first process instead.
            IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            try
            {
                app = new App();
                // Blocks until the WPF application shuts down.
                app.Run();
            }
            catch (Exception ex)
            {
                Global.log.Fatal("异常：" + ex.StackTrace);
            }

            // Closes the main window once the WPF run loop has ended, whether it ended normally or
            // through an exception logged above.
            Global.MainWindow.Close();

            // Returning false tells the base class not to go on into its own run loop, so the
            // process ends after the WPF app does.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            // Both checks cover a next launch that arrives before the first instance has created
            // its App or its main window.
            if (app != null && Global.MainWindow != null)
            {
                Global.MainWindow.ShowWindow();
            }
        }
    }


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private MainWindow window;

        public App()
        {
            AddLanguage();
        }

        public void NextStartup(String arg)
        {
            if (window != null)
            {
                window.Activate();
                // Brings the existing window forward first, then passes the argument to it; does
                // nothing if OnStartup has not yet created the window.
                window.WebProcess(arg);
            }
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            if (window == null)
            {
                window = new MainWindow();
            }
            window.Show();
            window.Activate();
        }

        void AddLanguage()
        {
            System.Globalization.CultureInfo language = System.Globalization.CultureInfo.CurrentUICulture;
            // The file name comes from the UI culture, so en-US gives
            // /Resource/StringResource.en-US.xaml.
            String url = String.Format("/Resource/StringResource.{0}.xaml", language.Name);

            ResourceDictionary resourceDictionary = null;
            try
            {
                resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(url, UriKind.Relative));
            }
            catch (Exception ex)
            {
                Global.log.Error("load resource error1:" + ex.Message);
                resourceDictionary = null;
            }
            // Any failure to load the culture's file, including a missing file, falls back to the
            // zh-CN dictionary.
            if (resourceDictionary == null)
            {
                url = "Resource/StringResource.zh-CN.xaml";
                try
                {
                    resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(url, UriKind.Relative));
                }
                catch (Exception ex)
                {
                    Global.log.Error("load resource error:" + ex.Message);
                    resourceDictionary = null;
                }

            }

            // If both loads failed, no dictionary is merged and only the logged errors remain.
            if (resourceDictionary != null)
            {
                // The first merged dictionary is replaced rather than another one added, so
                // repeated loads do not stack string dictionaries.
                if (Application.Current.Resources.MergedDictionaries.Count == 0)
                {
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
                else
                {
                    Application.Current.Resources.MergedDictionaries[0] = resourceDictionary;
                }

            }
        }
    }
}
