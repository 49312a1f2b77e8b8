/*
 * Holds the user's labels as a list of Personlabel and keeps it in step with the server, which
 * receives the full set on each change. On load, a newline-separated string from GetPersonLabels
 * fills the list. Saving sends every current label plus the new one, and a chip's delete sends the
 * list without that label. Loaded subscribes to the static LabelControl.DeleteEvent and Unloaded
 * leaves it. The add and edit grids toggle for entering a new label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using renrovia.BaseClass;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// LabellistControl.xaml 的交互逻辑
    /// </summary>
    public partial class LabellistControl : UserControl
    {
        /// <summary>
        /// This stays null until Loaded runs, which is why saveBtn_Click tests it for null.
        /// </summary>
        private List<Personlabel>  list=null;
        public LabellistControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The static event is left while the control is out of the tree, so a closed page is not
        /// kept alive by it. Loaded subscribes again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LabelControl.DeleteEvent -= LabelControl_DeleteEvent;
        }

        private void LabelControl_DeleteEvent(string id)
        {
            // BeginInvoke queues the work on the UI dispatcher, so it runs after the delete click
            // handler has returned.
            Dispatcher.BeginInvoke(new Action(() => {
            // The match is by text alone, so with duplicate labels only the first one is removed.
            int index=    list.FindIndex(x => x.LabelContent == id);
            // The event is static: a chip of another list is not in this one.
            if (index < 0)
            {
                return;
            }
            Personlabel removed = list[index];
            list.RemoveAt(index);
            // Labels are joined with '\n' and no trailing separator. For example, removing "b"
            // from a, b, c sends "a\nc". Removing the last label sends an empty string.
            string labalids = "";
            if (list.Count > 0)
            {
                StringBuilder sblabel = new StringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    sblabel.Append(list[i].LabelContent);
                    if (i != list.Count - 1)
                    {
                        sblabel.Append('\n');
                    }
                }
                labalids = sblabel.ToString();
            }

            // The local list is shortened before the server answers; a refused delete puts the
            // label back, so the next save still sends it.
            if (Global.HttpClient.SetPersonLabel(labalids))
            {
                // A List raises no change notifications, so ItemsSource is cleared and then
                // reassigned to make the ListBox redraw.
                labelist.ItemsSource = null;
                labelist.ItemsSource =list;
            }
            else
            {
                list.Insert(index, removed);
            }
            }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
             // A new list is built on each Loaded, so reloading the page does not duplicate
             // labels.
             list = new List<Personlabel>();
            LabelControl.DeleteEvent += LabelControl_DeleteEvent;
            Dispatcher.BeginInvoke(new Action(()=> {
            string labels = Global.HttpClient.GetPersonLabels();
            // GetPersonLabels gives "" for no labels or a failed query: the list stays empty.
            if (!string.IsNullOrEmpty(labels))
            {
                // "a\nb" becomes two labels. A string with no '\n' is added whole as a single
                // label.
                if (labels.Contains('\n'))
                {
                    string[]labelid = labels.Split('\n');
                    for (int i = 0; i < labelid.Length; i++)
                    {
                        Personlabel item = new Personlabel();
                        item.LabelContent = labelid[i];
                        list.Add(item);
                    }
                    labelist.ItemsSource = list;
                }
                else
                {
                    Personlabel item = new Personlabel();
                    item.LabelContent = labels;
                    list.Add(item);
                    labelist.ItemsSource = list;
                }
            }
            }));
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Used to log the elapsed milliseconds of the save call in either outcome.
            DateTime startTime = DateTime.Now;
            string newLabel = labelContent.Text;
            
            // Only an empty box is ignored; whitespace-only text is still sent as a label.
            if (string.IsNullOrEmpty(newLabel))
            {
                return;
            }
            string labels = string.Empty;
                if (list != null)
                {
                    StringBuilder sblabel = new StringBuilder();
                    for (int i = 0; i < list.Count; i++)
                    {
                        sblabel.Append(list[i].LabelContent);
                        // Each existing label is followed by '\n', and the new label ends the
                        // string. For example, a, b plus "c" gives "a\nb\nc".
                        sblabel.Append('\n');
                    }
                    sblabel.Append(newLabel);
                    labels = sblabel.ToString();
                }
                else
                {
                   labels = newLabel;
                }


           
            // The local list and view change only after the server accepts the new set.
            if (Global.HttpClient.SetPersonLabel(labels))
            {
                editGrid.Visibility = Visibility.Collapsed;
                addGrid.Visibility = Visibility.Visible;
                Personlabel item = new Personlabel();
                item.LabelContent = newLabel;
                list.Add(item);
                labelist.ItemsSource = null;
                labelist.ItemsSource = list;
                labelContent.Text = "";
                // The third argument is 0 here and 1 on failure, and otherwise the two log calls
                // match.
                Global.log.OperationInfo(1, "256004", 0, "/Setting/Personal", "/Setting/Personal", (int)DateTime.Now.Subtract(startTime).TotalMilliseconds);
                
            }
            else
            {
                Global.log.OperationInfo(1, "256004", 1, "/Setting/Personal", "/Setting/Personal", (int)DateTime.Now.Subtract(startTime).TotalMilliseconds);
                // On failure the edit grid stays open with the typed text kept, so the user can
                // retry.
                MyMessageBox.Show(Application.Current.FindResource("Label_AddFail").ToString(), "", "");
            }
        }

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {
            editGrid.Visibility = Visibility.Visible;
            addGrid.Visibility = Visibility.Collapsed;
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            editGrid.Visibility = Visibility.Collapsed;
            addGrid.Visibility = Visibility.Visible;
            // Cancel clears the typed text so the next add starts empty.
            labelContent.Text = "";
        }
    }
}
