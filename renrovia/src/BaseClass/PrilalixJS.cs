/*
 * Exposes a COM-visible object to a hosted web page so script can call native features by name.
 * The constructor registers handlers in a name-to-delegate dictionary, and runWindowJs looks up
 * the requested name and returns that handler's string. Handlers return JSON text: getPhoto and
 * getPhotoFile let the user pick an image through a file dialog, the first returning the bytes as
 * base64 and the second uploading them and returning a server path. selectContacts opens a contact
 * picker on the main window's dispatcher, and getLocalItem answers with an empty value.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace renrovia.BaseClass
{
    /// <summary>
    /// 窗体里的JS接口，这样前端可以调用原生接口
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PrilalixJS
    {
        /// <summary>
        /// Every registered handler must match this signature; runWindowJs passes para through
        /// unchanged, and none of the shown handlers read it.
        /// </summary>
        public delegate string JsMethodHandler(object para);
        public delegate void funhandler(object obj);

        /// <summary>
        /// Keys are the names script passes to runWindowJs; Dictionary.Add throws on a duplicate
        /// key, so each name can be registered only once.
        /// </summary>
        private Dictionary<string, JsMethodHandler> methods = new Dictionary<string, JsMethodHandler>();
        public PrilalixJS()
        {
            methods.Add("getPhoto", this.getPhoto);
            methods.Add("selectContacts", this.selectContacts);
            methods.Add("getPhotoFile", this.getPhotoFile);
            methods.Add("getLocalItem", this.getLocalItem);
        }

        public string runWindowJs(string methodName, object data)
        {
            string result = string.Empty;
            // An empty, null or unregistered name skips the lookup and yields an empty string
            // instead of throwing KeyNotFoundException.
            if (!string.IsNullOrEmpty(methodName) && methods.ContainsKey(methodName))
            {
                // The handler's value passes straight back, so callers can also receive null when
                // getPhoto or getPhotoFile is cancelled or produces no upload result.
                result = methods[methodName](data);
            }
            return result;
        }

        public string getPhoto(object para)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = false;
            openFileDialog.Title = "选择图片";
            openFileDialog.Filter = "image files|*.jpg;*.jpeg;*.png;*.bmp";
            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel, which ends in the null return.
            if (openFileDialog.ShowDialog() == true)
            {
                // 选择的文件
                string file = openFileDialog.FileName;
                // The whole file goes into one buffer sized from the stream length, and the int
                // cast limits this to files under 2 GB.
                FileStream stream = new FileStream(file, FileMode.Open);
                int length = (int)stream.Length;
                byte[] buffer = new byte[length];
                stream.Read(buffer, 0, length);
                stream.Close();
                // 图片base64
                string strbaser64 = Convert.ToBase64String(buffer);
                // 图片类型
                string[] strs = file.Split(new char[] { '.' });
                // The type is the text after the last dot, e.g. "C:\pics\a.b.png" gives "png"; a
                // path with no dot yields the whole path.
                string imgType = strs[strs.Length - 1];
                JObject json = new JObject();
                json.Add("image", strbaser64);
                json.Add("imageType", imgType);
                return json.ToString();
            }
            return null;
        }

        /// <summary>
        /// 调用易信的选择人跨企业组件
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public string selectContacts(object para)
        {
            string ret = string.Empty;
            // Invoke runs the delegate synchronously on the UI thread; because ShowDialog blocks
            // until the window closes, ret already holds the built JSON when Invoke returns.
            Global.MainWindow.Dispatcher.Invoke(new Action(delegate
            {
                InviteChatroomWindow window = new InviteChatroomWindow();
                window.IsChatroom = false;
                // If the window closes without raising SelectedResult, ret stays empty. Two
                // contacts give {"data":[{...},{...}]} once the trailing comma is cut; an empty
                // list leaves no comma and gives an empty data array.
                window.SelectedResult += delegate(System.Collections.ObjectModel.ObservableCollection<ContactData> list)
                {
                    ret = "{ \"data\":[";
                    foreach (ContactData data in list)
                    {
                        ret += "{\"mobile\":\"";
                        ret += data.Mobile;
                        ret += "\",\"name\":\"";
                        ret += data.Name;
                        ret += "\",\"enterid\":\"";
                        ret += data.EnterId;
                        ret += "\",\"deptname\":\"";
                        ret += data.DeptName;
                        ret += "\",\"position\":\"";
                        ret += data.Position;
                        ret += "\",\"email\":\"";
                        ret += data.Email;
                        ret += "\",\"enter_code\":\"";
                        ret += data.EnterCode;
                        ret += "\"},";
                    }
                    if (ret.EndsWith(","))
                    {
                        ret = ret.Substring(0, ret.Length - 1);
                    }
                    ret += "]}";
                };
                window.ShowDialog();
            }));
            return ret;
        }

        /// <summary>
        /// 获取会议截图
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public string getPhotoFile(object para)
        {
            string result = null;
            // result stays null when the dialog is cancelled or the upload returns an empty
            // string.
            Global.MainWindow.Dispatcher.Invoke(new Action(delegate
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.RestoreDirectory = false;
                openFileDialog.Title = "选择图片";
                openFileDialog.Filter = "image files|*.jpg;*.jpeg;*.png;*.bmp";
                if (openFileDialog.ShowDialog() == true)
                {
                    // 选择的文件
                    string file = openFileDialog.FileName;
                    string request = string.Empty;
                    // FileShare.ReadWrite lets the image open even while another process holds it
                    // open for writing.
                    using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] readByte = Global.GetBytes(stream);
                        // The upload name is the text after the last backslash, e.g.
                        // "C:\shots\m1.png" gives "m1.png"; with no backslash LastIndexOf is -1
                        // and the whole path is kept.
                        string name = file.Substring(file.LastIndexOf("\\") + 1);
                        request = Global.HttpClient.UploadFile(name, readByte);
                    }

                    if (!string.IsNullOrEmpty(request))
                    {
                        // The "group1" prefix of the returned path is swapped for a fixed server
                        // base address, so the page receives a full address.
                        request = request.Replace("group1", "http://im.example:8090");

                        string[] strs = file.Split(new char[] { '.' });
                        string imgType = strs[strs.Length - 1];
                        JObject json = new JObject();
                        // status 1 is written only on success; every failure returns null rather
                        // than a status.
                        json.Add("status", 1);
                        json.Add("imagePath", request);
                        json.Add("imageType", imgType);

                        result = json.ToString();
                    }
                }
            }));
            return result;
        }

        /// <summary>
        /// 调用本地缓存接口，就是获取头像等信息
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public string getLocalItem(object para)
        {
            // Always answers {"value":""}, whatever para holds.
            JObject json = new JObject();
            json.Add("value", string.Empty);
            return json.ToString();
        }
    }
}
