/*
 * Keeps settings in an XML file under the roaming application data folder and mirrors them in two
 * in-memory dictionaries. The constructor loads the file once. Leaf children of the root become
 * general parameters. Children that have sub-elements become per-user groups, named by the element
 * name minus its first four characters. Each setter reloads the file, adds or updates the element,
 * saves, and only then updates the dictionaries. The getters read only the dictionaries and return
 * null when a key is absent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

namespace renrovia
{
    public class MyConfig
    {
        //普通参数配置
        private Dictionary<string, string> Params = new Dictionary<string, string>();
        //用户配置
        private Dictionary<string, Dictionary<string, string>> UserParams = new Dictionary<string, Dictionary<string, string>>();

        public MyConfig()
        {
            // Loading happens only here, so changes made to the file later by anything other than
            // this instance's setters are not seen.
            this.InitParams();
        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        public void InitParams()
        {
            try
            {
                XElement el = null;
                // The path is built with backslash separators, so it follows Windows path
                // conventions.
                string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Quadatec\\QuadatecConfig.xml";
                if (File.Exists(ConfigPath))
                {
                    el = XElement.Load(ConfigPath, LoadOptions.None);
                }
                // With no file, both dictionaries stay empty and every getter returns null.
                if (el == null) return;
                foreach (XNode item in el.Nodes())
                {
                    XElement tmp = item as XElement;
                    if (tmp.HasElements)
                    {
                        // This strips the prefix that SetSubValue writes, so an element named
                        // "UserA1" becomes user "A1". A name shorter than four characters throws,
                        // and the catch below handles it.
                        string username = tmp.Name.LocalName.Remove(0, 4);
                        if (!UserParams.ContainsKey(username))
                        {
                            UserParams.Add(username, new Dictionary<string, string>());
                        }
                        foreach (XNode node in tmp.Nodes()) {
                            XElement element = node as XElement;
                            // A repeated key inside one user element makes Add throw. The catch
                            // then ends the whole load, and the entries read before that point are
                            // kept.
                            UserParams[username].Add(element.Name.LocalName, element.Value);
                        }
                    }
                    else
                    {
                        // A repeated top-level name also throws here and stops loading the
                        // remaining nodes.
                        Params.Add(tmp.Name.LocalName, tmp.Value);
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is only logged, so the instance stays usable with whatever was
                // loaded before the exception.
                Global.log.Error("read root config failed,the reason is:" + e.Message);
            }
        }
        
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            string value = null;
            if (Params.ContainsKey(key))
            {
                value = Params[key];
            }
            return value;
        }
        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="value"></param>
        public bool SetValue(string key, string value)
        {
            // The file is reloaded from disk rather than rebuilt from the dictionaries, so the
            // user groups and other elements in it survive the save.
            XElement el = null;
            string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Quadatec\\QuadatecConfig.xml";
            try
            {
                if (File.Exists(ConfigPath))
                {
                    el = XElement.Load(ConfigPath, LoadOptions.None);
                }
                if (el == null)
                {
                    // When the file is missing, a new root is created. Save still throws if the
                    // containing folder does not exist, and the method then returns false.
                    el = new XElement("Config");
                }
                XElement element = null;
                // Element(key) matches only a direct child of the root. A key that is not a valid
                // XML name throws, which makes the method return false.
                if (el.Element(key) != null)
                {
                    element = el.Element(key);
                    element.SetValue(value);
                }
                else
                {
                    element = new XElement(key, value);
                    el.Add(element);
                }
                el.Save(ConfigPath);
                // The cache is touched only after a successful save, so a failed write leaves
                // memory matching the file as it was before.
                if (Params.ContainsKey(key))
                {
                    Params[key] = value;
                }
                else
                {
                    Params.Add(key, value);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("save config failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }

        public string GetSubValue(string username, string key)
        {
            string val = null;
            // Both the user and the key must exist, otherwise the method returns null.
            if (UserParams.ContainsKey(username) && UserParams[username].ContainsKey(key)) {
                val = UserParams[username][key];
            }            
            return val;
        }

        public bool SetSubValue(string username, string key, string value)
        {
            XElement el = null;
            string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Quadatec\\QuadatecConfig.xml";
            try
            {
                if (File.Exists(ConfigPath))
                {
                    el = XElement.Load(ConfigPath, LoadOptions.None);
                }
                if (el == null)
                {
                    el = new XElement("Config");
                }
                XElement element = null;
                // The group is stored as "User" plus the username, which is the four-character
                // prefix InitParams removes on load.
                if (el.Element("User" + username) != null)
                {
                    element = el.Element("User" + username);
                    if (element.Element(key) != null)
                    {
                        XElement el2 = element.Element(key);
                        el2.SetValue(value);
                    }
                    else
                    {
                        XElement el2 = new XElement(key, value);
                        element.Add(el2);
                    }
                }
                else
                {
                    element = new XElement("User" + username);
                    XElement el2 = new XElement(key, value);
                    element.Add(el2);
                    el.Add(element);
                }
                el.Save(ConfigPath);
                // The user's dictionary is created if needed, so a group first added here is
                // readable through GetSubValue without a reload.
                if (!UserParams.ContainsKey(username))
                {
                    UserParams.Add(username, new Dictionary<string, string>());
                }
                if (UserParams[username].ContainsKey(key))
                {
                    UserParams[username][key] = value;
                }
                else
                {
                    UserParams[username].Add(key, value);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("save config failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
    }
}
