/*
 * Shows the signed-in user's profile and lets them edit and save it. Page_Loaded fetches the
 * profile and the education list through Global.HttpClient and fills the read-only view.
 * editBtn_Click copies the shown values into the edit grid and loads the direction and country
 * pickers. The country, province, city and area combo boxes cascade: each choice looks up the area
 * code of the chosen name under the parent code held in a field, refills the next level, and sets
 * WorkAddress to the deepest code and addressText to a comma-joined name path. saveBtn_Click sends
 * WorkAddress with the form values and, on success, displays addressText as the address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using renrovia.BaseClass;
using renrovia.Direction;

namespace renrovia.ConfigControl
{
    /// <summary>
    /// PersonInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class PersonInfoPage : Page
    {
        /// <summary>
        /// One dictionary of sub-directions per top-level direction. drectionCB_SelectionChanged
        /// indexes it by drectionCB's selected position, so the order of Global.childDic's values
        /// must match the order of Global.parendDic's values.
        /// </summary>
        private List<Dictionary<int, string>> list;
        /// <summary>
        /// Readable address built by the cascade handlers, for example "P,C,A". It is only used to
        /// refresh the displayed address after a successful save.
        /// </summary>
        private string addressText;

        public PersonInfoPage()
        {
            InitializeComponent();
            // The event is static, so every constructed page receives deletions raised by any
            // EduExpControl.
            renrovia.MyUserControl.EduExpControl.DeleteEvent += EduExpControl_DeleteEvent;
        }

        /// <summary>
        /// Removes every entry with a matching Eduid from the bound list in place. It does nothing
        /// if ItemsSource is not a List&lt;Edu&gt;.
        /// </summary>
        private void EduExpControl_DeleteEvent(string eduid)
        {
            List<Edu> edus = eduList.ItemsSource as List<Edu>;
            if (edus != null)
            {
                edus.RemoveAll(x => x.Eduid == eduid);
                // A plain List raises no change notifications, so ItemsSource is cleared and
                // reassigned to make the list redraw without the removed items.
                eduList.ItemsSource = null;
                eduList.ItemsSource = edus;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Queues the loading to run on the UI thread after this handler returns. The HTTP
            // calls still run on that thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // This call is outside the try, so the catch below does not handle its exceptions.
                PersonInfo personInfo = Global.HttpClient.GetPerInfo(Global.CurrentUserName);
                mobile.Text = Global.CurrentUserName;
                try
                {
                    avater.ImageSource = Global.AvaterManager.GetAvaterImage(Global.CurrentUserName);
                    if (personInfo != null)
                    {
                        name.Text = personInfo.Name;
                        sex.Text = personInfo.Sex;
                        company.Text = personInfo.Company;
                        direction.Text = personInfo.Direction;
                        jobTitle.Text = personInfo.JobTitle;
                        qq.Text = personInfo.QQ;
                        wechat.Text = personInfo.WeChat;
                        email.Text = personInfo.Email;
                        email.ToolTip = personInfo.Email;
                        if (!string.IsNullOrEmpty(personInfo.WorkAddress))
                        {
                            // Only the part before the first '|' is shown, for example "A,B|X"
                            // shows "A,B". Text with no '|' is shown whole.
                            int separator = personInfo.WorkAddress.IndexOf('|');
                            workaddress.Text = separator >= 0 ? personInfo.WorkAddress.Substring(0, separator) : personInfo.WorkAddress;
                        }
                    }
                    // If an exception is thrown before this line, list stays null, and the failure
                    // in editBtn_Click is logged by that method's catch.
                    list = Global.childDic.Values.ToList();
                    AccountBackground background = Global.HttpClient.GetAccountBackground();
                    if (background != null)
                    {
                        // If no background is returned, eduList keeps its earlier items.
                        eduList.ItemsSource = background.Edulist;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here leaves the remaining fields unchanged and is only logged.
                    Global.log.Error("加载个人信息异常：" + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Codes of the current choice at each level. Each handler reads its parent's code to tell
        /// apart names that repeat under different parents.
        /// </summary>
        private string countryAreacode = string.Empty;
        private string provinceAreacode = string.Empty;
        private string cityPAreacode = string.Empty;
        private string areaCode = string.Empty;

        private string provinceName = string.Empty;
        private string cityPName = string.Empty;

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                infoGrid.Visibility = Visibility.Collapsed;
                setGrid.Visibility = Visibility.Visible;
                this.txtName.Text = this.name.Text;
                this.txtMobile.Text = this.mobile.Text;
                // Sex is displayed as localized text. Only text equal to the Chk_Woman resource
                // selects the woman button, and any other text, including empty, selects man.
                var sexItem = this.sex.Text == Application.Current.FindResource("Chk_Woman").ToString() ? "2" : "1";
                if (sexItem == "1")
                {
                    this.manRb.IsChecked = true;
                }
                else
                {
                    this.womanRb.IsChecked = true;
                }
                this.txtJobTitle.Text = this.jobTitle.Text;
                this.txtCompany.Text = this.company.Text;
                // Both direction pickers start at their first entries, not at the saved direction.
                // orientCB is filled from list[0] to match index 0.
                this.drectionCB.ItemsSource = Global.parendDic.Values;
                this.drectionCB.SelectedIndex = 0;
                this.orientCB.ItemsSource = list[0].Values;
                this.orientCB.SelectedIndex = 0;
                this.txtQQ.Text = this.qq.Text;
                this.txtWeChat.Text = this.wechat.Text;
                this.txtEmail.Text = this.email.Text;
                List<string> countryList = Global.countrylist.Select(country => country.Name_zh_cn).ToList();
                if (countryList.Count > 0)
                {
                    // Selecting index 0 raises countryCB_SelectionChanged, which runs the whole
                    // cascade down to the first entry of each level and sets WorkAddress.
                    countryCB.ItemsSource = countryList;
                    countryCB.SelectedIndex = 0;
                }
                else
                {
                    // With no countries the address picker is hidden, and WorkAddress keeps
                    // whatever value it already had.
                    addressPanel.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("编辑异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Area code of the deepest level chosen in the cascade. It is sent as the work address on
        /// save.
        /// </summary>
        public string WorkAddress { get; set; }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            PersonInfo modifyinfo = new PersonInfo();
            modifyinfo.Name = this.txtName.Text;
            // The server gets the code "1" for man and "2" for woman, while the view shows
            // localized text.
            modifyinfo.Sex = this.manRb.IsChecked == true ? "1" : "2";
            modifyinfo.Direction = this.drectionCB.SelectedValue + "," + this.orientCB.SelectedValue;
            modifyinfo.Company = this.txtCompany.Text;
            modifyinfo.JobTitle = this.txtJobTitle.Text;
            modifyinfo.WorkAddress = WorkAddress;
            modifyinfo.QQ = this.txtQQ.Text;
            modifyinfo.WeChat = this.txtWeChat.Text;
            modifyinfo.Email = this.txtEmail.Text;
            // If saving fails, nothing changes and the edit grid stays open.
            if(Global.HttpClient.SetPerInfo(modifyinfo))
            {
                infoGrid.Visibility = Visibility.Visible;
                setGrid.Visibility = Visibility.Collapsed; 
                this.name.Text = this.txtName.Text;
                this.sex.Text = this.manRb.IsChecked == true 
                    ? Application.Current.FindResource("Chk_Man").ToString() 
                    : Application.Current.FindResource("Chk_Woman").ToString();
                this.jobTitle.Text = this.txtJobTitle.Text;
                this.company.Text = this.txtCompany.Text;
                this.direction.Text = modifyinfo.Direction;
                this.qq.Text = modifyinfo.QQ;
                this.wechat.Text = modifyinfo.WeChat;
                this.email.Text=modifyinfo.Email;
                // Shows the name path rather than the code. When the chosen country has no
                // provinces, the cascade never sets addressText, so the earlier text stays.
                this.workaddress.Text = addressText;
            }
            
        }

        /// <summary>
        /// 手机号码只能输入数字和小数点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtMobile_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marks as handled, and so blocks, every key other than digits and the decimal point.
            // Because OemPeriod is rejected first, a point can only come from the numpad Decimal
            // key, and only while the text has none.
            System.Windows.Controls.TextBox tx = sender as System.Windows.Controls.TextBox;
            if (e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = true;
                return;
            }
            if ((e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9) || (e.Key == System.Windows.Input.Key.Decimal))
            {
                if (tx.Text.Contains(".") && e.Key == System.Windows.Input.Key.Decimal)
                {
                    e.Handled = true;
                    return;
                }
                e.Handled = false;
            }
            else
            {
                if ((e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9) || (e.Key == System.Windows.Input.Key.OemPeriod))
                {
                    // Shift with a top-row digit key types a symbol, not a digit, so it is
                    // rejected.
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                    {
                        e.Handled = true;
                        return;
                    }
                    if (tx.Text.Contains(".") && e.Key == System.Windows.Input.Key.OemPeriod)
                    {
                        e.Handled = true;
                        return;
                    }
                    e.Handled = false;
                    return;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// 手机号码只能输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtMobile_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Reverts an insertion that leaves text which does not parse as a double. For example,
            // "12" plus "a" at offset 2 gives "12a", which fails, so one character at offset 2 is
            // removed and the caret returns to 2. Only the first change is checked, and deletions
            // are never reverted.
            System.Windows.Controls.TextBox tx = sender as System.Windows.Controls.TextBox;
            //得到相关的改动属性
            System.Windows.Controls.TextChange[] changes = new System.Windows.Controls.TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);
            int offset = changes[0].Offset;
            if (changes[0].AddedLength > 0)
            {
                double tmp = 0;
                if (!double.TryParse(tx.Text, out tmp))
                {
                    tx.Text = tx.Text.Remove(offset, changes[0].AddedLength);
                    tx.Select(offset, 0);
                }
            }
        }

        /// <summary>
        /// Returns to the view without reverting anything. The edit fields are refilled on the next
        /// editBtn_Click.
        /// </summary>
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            infoGrid.Visibility = Visibility.Visible;
            setGrid.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// 选择所属业务方向事件（联动）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void drectionCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The position in drectionCB picks the matching sub-direction dictionary in list.
            int dicnum = this.drectionCB.SelectedIndex;
            this.orientCB.ItemsSource = list[dicnum].Values;
            this.orientCB.SelectedIndex = 0;
        }


        //选择国家事件
        private void countryCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string countryName = this.countryCB.SelectedValue as string;
                // Countries are matched by Chinese name. If there is no match, FirstOrDefault
                // returns null, .Areacode throws, and the catch logs it.
                this.countryAreacode = Global.countrylist.FirstOrDefault(x => x.Name_zh_cn == countryName).Areacode;
                List<string> provinceList = Global.provincelist.Where(province => province.Parent_code == countryAreacode).Select(province => province.Name_zh_cn).ToList();
                if (provinceList.Count > 0)
                {
                    this.provinceCB.Visibility = Visibility.Visible;
                    this.provinceCB.ItemsSource = provinceList;
                    this.provinceCB.SelectedIndex = 0;
                    // Also called directly, so the lower levels are filled for the first province
                    // whether or not setting SelectedIndex raised province_SelectionChanged.
                    ProvinceChanged();
                }
                else
                {
                    // A country with no provinces is itself the chosen address.
                    WorkAddress = countryAreacode;
                    // Levels hidden here are shown again when a later choice has deeper levels.
                    this.provinceCB.Visibility = Visibility.Collapsed;
                    this.cityPCB.Visibility = Visibility.Collapsed;
                    this.cityCB.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("绑定省份异常:" + ex.Message);
            }

        }


        //选择省份事件
        private void province_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProvinceChanged();
            }
            catch (Exception ex)
            {
                Global.log.Error("绑定市级异常:" + ex.Message);
            }
        }

        private void ProvinceChanged()
        {
            this.provinceName = this.provinceCB.SelectedValue as string;
            // Matching on both name and parent code avoids picking a province with the same name
            // under another country.
            this.provinceAreacode = Global.provincelist.FirstOrDefault(x => x.Name_zh_cn == provinceName && x.Parent_code == countryAreacode).Areacode;
            List<string> cityPList = Global.citylist.Where(city => city.Parent_code == provinceAreacode).Select(city => city.Name_zh_cn).ToList();
           // addressText restarts from the province, so the country name is never part of it.
           addressText=string.Empty;
           addressText = provinceName;
            if (cityPList.Count > 0)
            {
                this.cityPCB.Visibility = Visibility.Visible;
                this.cityPCB.ItemsSource = cityPList;
                this.cityPCB.SelectedIndex = 0;
                CityPChanged();
            }
            else
            {
                // A province with no cities is the deepest level, so its code becomes the address.
                WorkAddress = provinceAreacode;
                this.cityPCB.Visibility = Visibility.Collapsed;
                this.cityCB.Visibility = Visibility.Collapsed;
            }
        }

        //选择市级目录事件
        private void cityPCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CityPChanged();
            }
            catch (Exception ex)
            {
                Global.log.Error("绑定市二级异常:" + ex.Message);
            }
        }

        private void CityPChanged()
        {
            this.cityPName = this.cityPCB.SelectedValue as string;
            this.cityPAreacode = Global.citylist.FirstOrDefault(x => x.Name_zh_cn == cityPName && x.Parent_code == provinceAreacode).Areacode;
            List<string> cityList = Global.arealist.Where(city => city.Parent_code == cityPAreacode).Select(city => city.Name_zh_cn).ToList();
            // Holds "P,C" when the city has no areas. Otherwise it is extended with the first
            // area, which is the one selected below.
            addressText = provinceName+","+cityPName;
            if (cityList.Count > 0)
            {
                this.cityCB.Visibility = Visibility.Visible;
                this.cityCB.ItemsSource = cityList;
                // When areas exist, WorkAddress is not set here but by cityCB_SelectionChanged,
                // which this selection raises.
                this.cityCB.SelectedIndex = 0;
                addressText = provinceName + "," + cityPName + "," + cityList[0];
            }
            else
            {
                // A city with no areas is the deepest level, so its code becomes the address.
                WorkAddress = cityPAreacode;
                this.cityCB.Visibility = Visibility.Collapsed;
            }
        }

        //选择地区信息
        private void cityCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string areaName = this.cityCB.SelectedValue as string;
                // The area is matched by name under the current city code, and its code becomes
                // the address.
                this.areaCode = Global.arealist.FirstOrDefault(x => x.Name_zh_cn == areaName && x.Parent_code==cityPAreacode).Areacode;               
                WorkAddress = areaCode;
                addressText = provinceName + "," + cityPName + "," + areaName;
            }
            catch (Exception ex)
            {
                Global.log.Error("绑定地区异常:" + ex.Message);
            }
        }
    }
}
