/*
 * Fills the About page when it loads. The version line is the localized label followed by the
 * first five characters of the application version. The icon, logo, link text and title are chosen
 * by Global.AppVersion. Clicking the link opens its address through Global.StartWBrowser, marks
 * the navigation as handled and logs the operation.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace renrovia.ConfigControl
{
    /// <summary>
    /// Description for About.
    /// </summary>
    public partial class About : Page
    {
        /// <summary>
        /// Initializes a new instance of the About class.
        /// </summary>
        public About()
        {
            InitializeComponent();
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            ApplicationBase applicationBase = new ApplicationBase();
            this.version.Text = string.Format("{0} v{1}", Application.Current.Resources["About_Version"],
                                              applicationBase.Info.Version.ToString().Substring(0, 5));

            // Cleared so only the CYMERA branch shows link text. Values not listed below keep
            // the XAML images.
            this.link.Inlines.Clear();

            // All images load from the Photo folder beside the application through siteoforigin
            // pack URIs, so those files must ship next to the executable.
            switch (Global.AppVersion)
            {
                case Global.CompanyVersion.OBNORIO:
                    this.img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/uyou.ico"));
                    break;
                case Global.CompanyVersion.CYMERA:
                    this.logo.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/login/logoabout.png"));
                    this.img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/scon.png"));
                    Run c= new Run() { Text = "http://www.vendor.example" };
                    this.link.Inlines.Add(c);
                    this.title.Text = Application.Current.Resources["About_Website"].ToString();
                    link.NavigateUri = new Uri("http://www.vendor.example");
                    break;
                case Global.CompanyVersion.CallaZo:
                    this.img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/CallaZo.ico"));
                    break;
                case Global.CompanyVersion.WELLERA:
                    this.img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/zjsm.ico"));
                    break;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
   
            string strUri = e.Uri.ToString();
             
            Global.StartWBrowser(strUri);
            // Setting Handled stops the page's own navigation, so the address opens only through
            // Global.StartWBrowser.
            e.Handled = true;

            Global.log.OperationInfo(1, "256015", 0, "/Setting/About", "/Setting/About", null);
        }
    }
}
