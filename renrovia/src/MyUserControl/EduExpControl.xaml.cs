/*
 * Shows and edits one education entry held in the Edus dependency property, switching between the
 * show panel and the edit panel. Clicking edit splits Etime into start and end years, fills the
 * combo boxes and keeps a clone of Edus as a backup. Saving checks the fields, sends an EduExp
 * with the degree code to UpdateEduExp, and on success replaces Edus with a new Edu that holds the
 * degree text. Cancelling restores the backup. Deleting raises the static DeleteEvent only after
 * DeleteEduExp succeeds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 编辑公开教育经历的控件
    /// </summary>
    public partial class EduExpControl : UserControl
    {
        public renrovia.BaseClass.Edu Edus
        {
            get { return (renrovia.BaseClass.Edu)GetValue(EdusProperty); }
            set { SetValue(EdusProperty, value); }
        }

        public static readonly DependencyProperty EdusProperty =
            DependencyProperty.Register("Edus", typeof(renrovia.BaseClass.Edu), typeof(EduExpControl));

        /// <summary>
        /// The event is static, so subscribers hear deletions from every instance and receive only
        /// the Eduid.
        /// </summary>
        public static event DeleteEventHandler DeleteEvent;

        /// <summary>
        /// Assigned only in showDeit_Click, so it stays null until the edit button has been
        /// clicked.
        /// </summary>
        private renrovia.BaseClass.Edu edu = null;//编辑前的备份，取消时用来恢复

        public EduExpControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击保存
        /// </summary>
        private void editSave_Click(object sender, RoutedEventArgs e)
        {
            string Ename = this.school.Text;
            string Emajor = this.major.Text;

            // Maps the displayed degree text back to its key. First throws when no value matches.
            string degree_code = Global.GetDegree().First(x => this.degree.Text == (x.Value)).Key;

            // Blank years still give "-", so the time field always passes the check below. The
            // description is optional.
            string Etime = this.start.Text + "-" + this.end.Text;//时间

            string Edesc = this.directTB.Text;//描述

            if (string.IsNullOrEmpty(Ename) || string.IsNullOrEmpty(Emajor) || string.IsNullOrEmpty(degree_code) || string.IsNullOrEmpty(Etime))
            {
                MyMessageBox.Show(Application.Current.FindResource("Tip_Mandatory").ToString(), "", "");
                return;
            }

            renrovia.BaseClass.Edu edu1=new renrovia.BaseClass.Edu();
            edu1.Etime = Etime;
            edu1.Eduid = this.Edus.Eduid;
            edu1.Emajor = Emajor;
            edu1.Ename = Ename;
            // Edu keeps the degree display text, while the EduExp sent to the server gets the
            // code.
            edu1.Edegree = this.degree.Text;
            edu1.Edesc = Edesc;

            renrovia.BaseClass.EduExp eduEx = new renrovia.BaseClass.EduExp();
            eduEx.School = Ename;
            eduEx.Major = Emajor;
            eduEx.Degree = degree_code;
            eduEx.Time = Etime;
            eduEx.Desc = Edesc;
            eduEx.Id = this.Edus.Eduid;

            if (Global.HttpClient.UpdateEduExp(eduEx))
            {
                this.show.Visibility = Visibility.Visible;
                this.edit.Visibility = Visibility.Collapsed;

                // The degree key is used directly as the combo index, matching how showDeit_Click
                // selects it.
                this.degree.SelectedIndex = int.Parse(degree_code);
                this.timeSpan.Text = Etime;
                this.Edus=edu1;
            }
            else
            {
                MyMessageBox.Show(Application.Current.FindResource("Tip_SysError").ToString(), "", "");
            }
        }

        /// <summary>
        /// 点击取消
        /// </summary>
        private void editCancel_Click(object sender, RoutedEventArgs e)
        {
            this.show.Visibility = Visibility.Visible;
            this.edit.Visibility = Visibility.Collapsed;

            // Relies on the backup taken in showDeit_Click.
            this.timeSpan.Text = edu.Etime;
            this.schoolShow.Text = edu.Ename;
            this.majorShow.Text = edu.Emajor;
            this.content.Text = edu.Edesc;
            this.Edus = edu;

            this.school.Text = this.Edus.Ename;
            this.major.Text = this.Edus.Emajor;
            this.directTB.Text = this.Edus.Edesc;
        }

        //点击编辑按钮
        private void showDeit_Click(object sender, RoutedEventArgs e)
        {
            this.show.Visibility = System.Windows.Visibility.Collapsed;
            this.edit.Visibility = System.Windows.Visibility.Visible;

            // For "2010-2014" the hyphen is at index 4, so startYear is Substring(0,4) = "2010"
            // and endYear is Substring(5,4) = "2014". Without a hyphen, IndexOf returns -1 and
            // Substring throws.
            string startYear = this.Edus.Etime.Substring(0, this.Edus.Etime.IndexOf('-'));
            string endYear = this.Edus.Etime.Substring(this.Edus.Etime.IndexOf('-') + 1, this.Edus.Etime.Length - this.Edus.Etime.IndexOf('-') - 1);

            this.start.ItemsSource = Global.yearstart;
            // A year that is not in the list gives index -1, which leaves nothing selected.
            this.start.SelectedIndex = Global.yearstart.IndexOf(startYear);

            this.end.ItemsSource = Global.GetYearEnd();
            this.end.SelectedIndex = Global.GetYearEnd().IndexOf(endYear);

            this.degree.ItemsSource = Global.GetDegree().Values;

            int index = int.Parse(Global.GetDegree().First(x => this.Edus.Edegree == (x.Value)).Key);
            this.degree.SelectedIndex = index;

            // Clone keeps the pre-edit values separate from the edits; editCancel_Click restores
            // from it.
            this.edu = this.Edus.Clone() as renrovia.BaseClass.Edu;
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void showDel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when the server call fails.
            if (Global.HttpClient.DeleteEduExp(this.Edus.Eduid))
            {
                if(DeleteEvent!=null)
                {
                    EduExpControl.DeleteEvent(this.Edus.Eduid);
                }
            }
        }
    }
}
